/*
 * Base for the admin master pages. Content, Site and User read the current SysazoContext on every
 * access. Each service property resolves its service from ServiceLocator on first use and caches
 * it in the matching field for the life of this master page instance. Main relies on these
 * directly, for example SiteService and User while building its menus.
 */
using System.Web.UI;
using Sysazo.Core;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Services;

namespace Sysazo.Lemoon.Web.UI {
	public class MasterPageBase : MasterPage, IContextComponent, IContextComponent<Content>, IServiceComponent {
		/// <summary>
		/// Each field stays null until its property is first read; because of the ?? form, later
		/// reads resolve again if the locator returned null.
		/// </summary>
		private CommentService _commentService = null;
		private ContentService _contentService = null;
		private SettingService _settingService = null;
		private SiteService _siteService = null;
		private UserService _userService = null;
		private ContentTypeService _contentTypeService = null;
		private TagService _tagService = null;
		private DashboardService _dashboardService = null;
		private DaemonService _daemonService = null;
		private PluginService _pluginService = null;
		private PermissionService _permissionService = null;
		private PolicyService _policyService = null;
		private MailService _mailService = null;

		/// <summary>
		/// Not cached, so a change to the context shows up on the next read.
		/// </summary>
		public Content Content {
			get { return SysazoContext.Current.Content; }
		}

		public Site Site {
			get { return SysazoContext.Current.Site; }
		}

		public User User {
			get { return SysazoContext.Current.User; }
		}

		public CommentService CommentService {
			get { return _commentService ?? (_commentService = ServiceLocator.Get<CommentService>()); }
		}

		public ContentService ContentService {
			get { return _contentService ?? (_contentService = ServiceLocator.Get<ContentService>()); }
		}

		public SettingService SettingService {
			get { return _settingService ?? (_settingService = ServiceLocator.Get<SettingService>()); }
		}

		public SiteService SiteService {
			get { return _siteService ?? (_siteService = ServiceLocator.Get<SiteService>()); }
		}

		public UserService UserService {
			get { return _userService ?? (_userService = ServiceLocator.Get<UserService>()); }
		}

		public ContentTypeService ContentTypeService {
			get { return _contentTypeService ?? (_contentTypeService = ServiceLocator.Get<ContentTypeService>()); }
		}

		public TagService TagService {
			get { return _tagService ?? (_tagService = ServiceLocator.Get<TagService>()); }
		}

		public DashboardService DashboardService {
			get { return _dashboardService ?? (_dashboardService = ServiceLocator.Get<DashboardService>()); }
		}

		public DaemonService DaemonService {
			get { return _daemonService ?? (_daemonService = ServiceLocator.Get<DaemonService>()); }
		}

		public PluginService PluginService {
			get { return _pluginService ?? (_pluginService = ServiceLocator.Get<PluginService>()); }
		}

		public PermissionService PermissionService {
			get { return _permissionService ?? (_permissionService = ServiceLocator.Get<PermissionService>()); }
		}

		public PolicyService PolicyService {
			get { return _policyService ?? (_policyService = ServiceLocator.Get<PolicyService>()); }
		}

		public MailService MailService {
			get { return _mailService ?? (_mailService = ServiceLocator.Get<MailService>()); }
		}
	}
}
