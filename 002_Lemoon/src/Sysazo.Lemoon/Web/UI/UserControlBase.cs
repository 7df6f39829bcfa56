using System.Web.UI;
using Sysazo.Core;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Services;

namespace Sysazo.Lemoon.Web.UI
{
    public class UserControlBase<TContent> : UserControl, IContextComponent<TContent>, IServiceComponent
        where TContent : Content
    {
        #region Services
        /// <summary>
        /// Backing fields for the lazily resolved services below; each stays null until its
        /// property is first read.
        /// </summary>
        private CommentService _commentService;
        private ContentService _contentService;
        private SettingService _settingService;
        private SiteService _siteService;
        private UserService _userService;
        private ContentTypeService _contentTypeService;
        private TagService _tagService;
        private DashboardService _dashboardService;
        private DaemonService _daemonService;
        private PluginService _pluginService;
        private PermissionService _permissionService;
        private PolicyService _policyService;
        private MailService _mailService;

        /// <summary>
        /// Gets the current content.
        /// </summary>
        public TContent Content
        {
            // The "as" cast yields null instead of throwing when the current content is absent or
            // is not a TContent, so callers must null-check.
            get { return SysazoContext.Current.Content as TContent; }
        }

        /// <summary>
        /// Gets the current site.
        /// </summary>
        public Site Site
        {
            // Read from the current context on every access rather than cached, so it always
            // reflects the context at the time of the call.
            get { return SysazoContext.Current.Site; }
        }

        /// <summary>
        /// Gets the current user.
        /// </summary>
        public User User
        {
            get { return SysazoContext.Current.User; }
        }

        /// <summary>
        /// Gets the specified service.
        /// </summary>
        public CommentService CommentService
        {
            // Resolved on first access and then reused for the life of this control instance. If
            // the locator returns null, nothing is cached and the lookup repeats on every access.
            // The same pattern applies to every service property below.
            get { return _commentService ?? (_commentService = ServiceLocator.Get<CommentService>()); }
        }

        /// <summary>
        /// Gets the specified service.
        /// </summary>
        public ContentService ContentService
        {
            get { return _contentService ?? (_contentService = ServiceLocator.Get<ContentService>()); }
        }

        /// <summary>
        /// Gets the specified service.
        /// </summary>
        public SettingService SettingService
        {
            get { return _settingService ?? (_settingService = ServiceLocator.Get<SettingService>()); }
        }

        /// <summary>
        /// Gets the specified service.
        /// </summary>
        public SiteService SiteService
        {
            get { return _siteService ?? (_siteService = ServiceLocator.Get<SiteService>()); }
        }

        /// <summary>
        /// Gets the specified service.
        /// </summary>
        public UserService UserService
        {
            get { return _userService ?? (_userService = ServiceLocator.Get<UserService>()); }
        }

        /// <summary>
        /// Gets the specified service.
        /// </summary>
        public ContentTypeService ContentTypeService
        {
            get { return _contentTypeService ?? (_contentTypeService = ServiceLocator.Get<ContentTypeService>()); }
        }

        /// <summary>
        /// Gets the specified service.
        /// </summary>
        public TagService TagService
        {
            get { return _tagService ?? (_tagService = ServiceLocator.Get<TagService>()); }
        }

        /// <summary>
        /// Gets the specified service.
        /// </summary>
        public DashboardService DashboardService
        {
            get { return _dashboardService ?? (_dashboardService = ServiceLocator.Get<DashboardService>()); }
        }

        /// <summary>
        /// Gets the specified service.
        /// </summary>
        public DaemonService DaemonService
        {
            get { return _daemonService ?? (_daemonService = ServiceLocator.Get<DaemonService>()); }
        }

        /// <summary>
        /// Gets the specified service.
        /// </summary>
        public PluginService PluginService
        {
            get { return _pluginService ?? (_pluginService = ServiceLocator.Get<PluginService>()); }
        }

        /// <summary>
        /// Gets the specified service.
        /// </summary>
        public PermissionService PermissionService
        {
            get { return _permissionService ?? (_permissionService = ServiceLocator.Get<PermissionService>()); }
        }

        /// <summary>
        /// Gets the specified service.
        /// </summary>
        public PolicyService PolicyService
        {
            get { return _policyService ?? (_policyService = ServiceLocator.Get<PolicyService>()); }
        }

        /// <summary>
        /// Gets the specified service.
        /// </summary>
        public MailService MailService
        {
            get { return _mailService ?? (_mailService = ServiceLocator.Get<MailService>()); }
        }
        #endregion
    }

    /// <summary>
    /// Non-generic shorthand with TContent fixed to Content, so the Content cast only yields null
    /// when there is no current content.
    /// </summary>
    public class UserControlBase : UserControlBase<Content>
    {
    }
}
