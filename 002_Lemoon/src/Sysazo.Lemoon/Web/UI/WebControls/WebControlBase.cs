/*
 * Base for web controls that gives each control the current content, site and user, plus access to
 * the core services. The Content, Site and User properties read SysazoContext.Current on every
 * access, so they reflect whatever the context holds at that moment. Each service property fetches
 * its service from the ServiceLocator on first use and keeps it in a private field. As long as the
 * returned value is not null, one control instance asks the locator only once per service.
 */
namespace Sysazo.Lemoon.Web.UI.WebControls
{
    using System.Web.UI.WebControls;

    using Sysazo.Core;
    using Sysazo.Core.Model;
    using Sysazo.Core.Services;
    using Sysazo.Lemoon.Model;
    using Sysazo.Lemoon.Services;
    using Content = Sysazo.Core.Model.Content;

    public class WebControlBase : WebControl, IContextComponent, IContextComponent<Content>, IServiceComponent
    {
        #region Fields

        /// <summary>
        /// These fields start null and are filled lazily by the matching properties below; nothing
        /// else in this class assigns them.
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

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the <see cref="Content"/> object from the current context.
        /// </summary>
        public Content Content
        {
            get
            {
                // Nothing is cached here, so two reads during one request can differ if the
                // context's content changes in between.
                return SysazoContext.Current.Content;
            }
        }

        /// <summary>
        /// Gets the <see cref="Site"/> object from the current context.
        /// </summary>
        public Site Site
        {
            get
            {
                // Site is read the same way; the breadcrumb helpers use its SystemName,
                // LanguageCode and LanguageID for the root item.
                return SysazoContext.Current.Site;
            }
        }

        /// <summary>
        /// Gets the <see cref="User"/> object from the current context.
        /// </summary>
        public User User
        {
            get
            {
                return SysazoContext.Current.User;
            }
        }

        public CommentService CommentService
        {
            get
            {
                // The ?? assignment returns the cached service or, when the field is still null,
                // stores the located one and returns it; every service property below follows this
                // pattern.
                return _commentService ?? (_commentService = ServiceLocator.Get<CommentService>());
            }
        }

        public ContentService ContentService
        {
            get
            {
                // BreadCrumbHelper uses this property to fetch the ancestors of the current
                // content.
                return _contentService ?? (_contentService = ServiceLocator.Get<ContentService>());
            }
        }

        public SettingService SettingService
        {
            get
            {
                return _settingService ?? (_settingService = ServiceLocator.Get<SettingService>());
            }
        }

        public SiteService SiteService
        {
            get
            {
                return _siteService ?? (_siteService = ServiceLocator.Get<SiteService>());
            }
        }

        public UserService UserService
        {
            get
            {
                return _userService ?? (_userService = ServiceLocator.Get<UserService>());
            }
        }

        public ContentTypeService ContentTypeService
        {
            get
            {
                return _contentTypeService ?? (_contentTypeService = ServiceLocator.Get<ContentTypeService>());
            }
        }

        public TagService TagService
        {
            get
            {
                return _tagService ?? (_tagService = ServiceLocator.Get<TagService>());
            }
        }

        public DashboardService DashboardService
        {
            get
            {
                return _dashboardService ?? (_dashboardService = ServiceLocator.Get<DashboardService>());
            }
        }

        public DaemonService DaemonService
        {
            get
            {
                return _daemonService ?? (_daemonService = ServiceLocator.Get<DaemonService>());
            }
        }

        public PluginService PluginService
        {
            get
            {
                return _pluginService ?? (_pluginService = ServiceLocator.Get<PluginService>());
            }
        }

        public PermissionService PermissionService
        {
            get
            {
                return _permissionService ?? (_permissionService = ServiceLocator.Get<PermissionService>());
            }
        }

        public PolicyService PolicyService
        {
            get
            {
                return _policyService ?? (_policyService = ServiceLocator.Get<PolicyService>());
            }
        }

        public MailService MailService
        {
            get
            {
                return _mailService ?? (_mailService = ServiceLocator.Get<MailService>());
            }
        }

        #endregion Properties
    }
}
