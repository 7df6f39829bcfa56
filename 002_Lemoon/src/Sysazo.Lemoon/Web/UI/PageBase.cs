/*
 * Base page classes that give every page the current request context and its services. The
 * non-generic PageBase reads Site and User from SysazoContext.Current on each access. It resolves
 * each service from ServiceLocator when its property is first read and keeps it in a field for the
 * life of the page instance. PageBase<TContent> adds a Content property cast to the requested
 * content class.
 */
using System;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Lemoon.Services;
using Sysazo.Core;

namespace Sysazo.Lemoon.Web.UI
{
    public class PageBase : System.Web.UI.Page
    {
        public Site Site
        {
            // Read from the context on every access, not cached on the page.
            get { return SysazoContext.Current.Site; }
        }

        public User User
        {
            get { return SysazoContext.Current.User; }
        }

        /// <summary>
        /// Null until CommentService is first read; the later fields follow the same pattern.
        /// </summary>
        private CommentService _commentService;
        public CommentService CommentService
        {
            get
            {
                // The first read resolves and stores the service, and later reads return the
                // stored one. A null result from ServiceLocator would be looked up again on the
                // next read.
                return _commentService ?? (_commentService = ServiceLocator.Get<CommentService>());
            }
        }

        private ContentService _contentService;
        public ContentService ContentService
        {
            get
            {
                // Same lazy lookup, cached per page instance.
                return _contentService ?? (_contentService = ServiceLocator.Get<ContentService>());
            }
        }

        private SettingService _settingService;
        public SettingService SettingService
        {
            get
            {
                return _settingService ?? (_settingService = ServiceLocator.Get<SettingService>());
            }
        }

        private ContentTypeService _contentTypeService;
        public ContentTypeService ContentTypeService
        {
            get
            {
                // Cached per page instance like the others; admin pages use it to list content
                // types.
                return _contentTypeService ?? (_contentTypeService = ServiceLocator.Get<ContentTypeService>());
            }
        }

        private SiteService _siteService;
        public SiteService SiteService
        {
            get
            {
                return _siteService ?? (_siteService = ServiceLocator.Get<SiteService>());
            }
        }

        private UserService _userService;
        public UserService UserService
        {
            get
            {
                return _userService ?? (_userService = ServiceLocator.Get<UserService>());
            }
        }

        private TagService _tagService;
        public TagService TagService
        {
            get
            {
                return _tagService ?? (_tagService = ServiceLocator.Get<TagService>());
            }
        }

        private DashboardService _dashboardService;
        public DashboardService DashboardService
        {
            get
            {
                return _dashboardService ?? (_dashboardService = ServiceLocator.Get<DashboardService>());
            }
        }

        private DaemonService _daemonService;
        public DaemonService DaemonService
        {
            get
            {
                return _daemonService ?? (_daemonService = ServiceLocator.Get<DaemonService>());
            }
        }

        private PluginService _pluginService;
        public PluginService PluginService
        {
            get
            {
                // Admin pages use it to reach plugins such as AllowedChildrenPlugin.
                return _pluginService ?? (_pluginService = ServiceLocator.Get<PluginService>());
            }
        }

        private PermissionService _permissionService;
        public PermissionService PermissionService
        {
            get
            {
                // Backs the admin CheckAccess methods.
                return _permissionService ?? (_permissionService = ServiceLocator.Get<PermissionService>());
            }
        }

        private PolicyService _policyService;
        public PolicyService PolicyService
        {
            get
            {
                // Backs the admin CheckPolicy methods.
                return _policyService ?? (_policyService = ServiceLocator.Get<PolicyService>());
            }
        }

        private MailService _mailService;
        public MailService MailService
        {
            get
            {
                return _mailService ?? (_mailService = ServiceLocator.Get<MailService>());
            }
        }
    }

    /// <summary>
    /// The constraint limits TContent to Content or a subclass of it.
    /// </summary>
    public class PageBase<TContent> : PageBase, IContextComponent<TContent>, IServiceComponent where TContent : Content
    {
        public TContent Content
        {
            // The as cast yields null when there is no current content or it is not a TContent;
            // with TContent set to Content, any current item is returned.
            get { return SysazoContext.Current.Content as TContent; }
        }

        /// <summary>
        /// Adds nothing beyond the base Page behavior.
        /// </summary>
        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);
        }
    }
}
