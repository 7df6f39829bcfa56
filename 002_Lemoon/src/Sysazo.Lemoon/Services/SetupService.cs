/*
 * Runs first-time configuration once the bootstrapper reports installation complete. It sets up an
 * administrator, a default site with home content, a shared dashboard and the license, all inside
 * one transaction scope. Setup returns true on success; on any failure it returns false with the
 * exception message in error, so callers read the out value instead of catching. The two check
 * methods let callers gate on installation and on whether a license has been stored.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Transactions;
using System.Web;
using System.Web.Security;
using Sysazo.Core;
using Sysazo.Core.Configuration;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Modules.CoreModule;
using Sysazo.Lemoon.Properties;
using log4net;

namespace Sysazo.Lemoon.Services
{
    class SetupService
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly LicenseService _licenseService;
        private readonly SettingService _settingService;
        private readonly UserService _userService;
        private readonly SiteService _siteService;
        private readonly ContentService _contentService;
        private readonly ContentTypeService _contentTypeService;
        private readonly PluginService _pluginService;
        private readonly PermissionService _permissionService;
        private readonly DashboardService _dashboardService;

        public SetupService(LicenseService licenseService, 
            SettingService settingService, 
            UserService userService, 
            SiteService siteService, 
            ContentService contentService, 
            ContentTypeService contentTypeService, 
            PluginService pluginService,
            DashboardService dashboardService)
        {
            _licenseService = licenseService;
            _settingService = settingService;
            _userService = userService;
            _siteService = siteService;
            _contentService = contentService;
            _contentTypeService = contentTypeService;
            _pluginService = pluginService;
            _dashboardService = dashboardService;
            // PermissionService comes from the service locator instead of the constructor; it is
            // used only to build the PolicyService for the Editors role.
            _permissionService = ServiceLocator.Get<PermissionService>();
        }

        internal bool IsInstalled()
        {
            return BootStrapper.InstallationState == InstallationState.Complete;
        }

        internal bool IsConfigured()
        {
            // Configured means installed and a license record exists, so a site installed without
            // registration reports false here.
            return IsInstalled() && _licenseService.Get() != null;
        }

        internal bool Setup(string siteName, string cultureCode, string adminUsername, string adminPassword, string licenseKey, out string error)
        {
            error = null;

            try
            {
                _log.Info("Setup started");
                // When installation is not complete, nothing runs and the method still returns
                // true with error left null.
                if (BootStrapper.InstallationState == InstallationState.Complete)
                {
                    // Everything below shares one TransactionScope, and only the Complete call at
                    // the end commits. Any throw before it leaves the enlisted work rolled back
                    // when the scope is disposed.
                    using (TransactionScope transaction = new TransactionScope())
                    {
                        // On this branch the adminUsername and adminPassword arguments go unused,
                        // and no Editors role or default policies are created.
                        if (SysazoConfiguration.Current.WindowsAuthentication)
                        {
                            // If Windows i only update information about user.
                            SysazoContext.Current.User.IsAdmin = true;
                            _userService.Update(SysazoContext.Current.User);
                        }
                        else
                        {
                            // A null or deleted result leads to a fresh account inserted with the
                            // given password; otherwise the existing account is restored as an
                            // approved administrator.
                            User admin = _userService.SynchronizeUser(adminUsername, Membership.Provider.Name);

                            if (admin == null || admin.IsDeleted)
                            {
                                admin = new User();
                                admin.Username = adminUsername;
                                admin.Name = StringHelper.ToTitleCase(adminUsername);
                                admin.IsAdmin = true;
                                admin.IsApproved = true;
                                admin.IsDeleted = false;
                                _userService.Insert(admin, adminPassword);
                            }
                            else
                            {
                                admin.IsAdmin = true;
                                admin.IsApproved = true;
                                admin.IsDeleted = false;
                                _userService.Update(admin);

                                // ChangePassword needs the current password, so a reset first
                                // produces one, which is then passed as the old value. A false
                                // result aborts the whole setup.
                                if (!_userService.ChangePassword(admin.ID, _userService.ResetPassword(admin.ID), adminPassword))
                                    throw new Exception("Failed to set password for '" + adminUsername + "'");
                            }

                            // The authenticated administrator becomes the context user before the
                            // role, site and content are written.
                            SysazoContext.Current.User = _userService.Authenticate(adminUsername, adminPassword);

                            DateTime created = DateTime.Now.ToUniversalTime();
                            Role roleEditors = new Role()
                            {
                                Created = created,
                                Modified = created,
                                Name = Resources.Role_Editors_Name,
                                Description = Resources.Role_Editors_Description
                            };
                            _userService.InsertRole(roleEditors);


                            PolicyService policyService = new PolicyService(_permissionService);
                            // The policy entries are keyed on roleEditors.ID, so they are granted
                            // only after the role is inserted.
                            policyService.SetDefaultPolicies(roleEditors);
                        }


                        // An existing default site is reused; failing that, the single site if
                        // there is one, and SingleOrDefault throws when there are several, which
                        // aborts setup. The shared site is never taken as root, so in that case a
                        // new site is inserted with the chosen name, culture and default template.
                        Site siteRoot = _siteService.GetDefault() ?? _siteService.GetAll().SingleOrDefault();
                        if (siteRoot == null || siteRoot.ID == SiteService.SharedID)
                        {
                            siteRoot = new Site()
                            {
                                IsEnabled = true,
                                LanguageCode = cultureCode,
                                SystemName = siteName,
                                Title = siteName,
                                Template = "~/Lemoon/Templates/DefaultTemplate.aspx"
                            };
                            _siteService.Insert(siteRoot);
                        }
                        else
                        {
                            siteRoot.IsEnabled = true;
                            siteRoot.LanguageCode = cultureCode;
                            siteRoot.Title = siteName;
                            _siteService.Update(siteRoot);
                        }

                        _siteService.SetDefault(siteRoot.ID);

                        // A missing DefaultContentID looks up ID 0. Titles are Swedish only for
                        // the exact code "sv", English otherwise. An existing home item is
                        // renamed, given the slug "home" and published, while a fresh site also
                        // gets an images folder.
                        Content homeUnit = _contentService.Get(siteRoot.DefaultContentID ?? 0);
                        string homeTitle = (siteRoot.LanguageCode == "sv" ? "Startsidan" : "Home");
                        string imagesTitle = (siteRoot.LanguageCode == "sv" ? "Bilder" : "Images");
                        if (homeUnit != null)
                        {
                            homeUnit.Title = homeTitle;
                            homeUnit.Slug = "home";
                            homeUnit.LanguageIDInternal = siteRoot.LanguageID;
                            homeUnit.DisplayInMenuInternal = (DisplayInMenu)7;
                            homeUnit.IsPublished = true;
                            _contentService.Update(homeUnit);
                        }
                        else
                        {
                            homeUnit = new Page()
                            {
                                Title = homeTitle,
                                Slug = "home",
                                LanguageID = siteRoot.LanguageID
                            };
                            _contentService.Insert(homeUnit);

                            Folder imagesFolder = new Folder()
                            {
                                Title = imagesTitle,
                                Slug = "images",
                                LanguageID = siteRoot.LanguageID
                            };
                            _contentService.Insert(imagesFolder);
                        }

                        // The site is saved a second time because the home item's ID is only known
                        // after its lookup or insert.
                        siteRoot.DefaultContentID = homeUnit.ID;
                        _siteService.Update(siteRoot);

                        // create initial shared dashboard for sysadministrator
                        Dashboard dashboardShared = new Dashboard()
                        {
                            Columns = 3,
                            Weight = 1,
                            Name =  "Shared",
                            UserID = null
                        };

                        // Widgets are attached through dashboardShared.ID, so they come after the
                        // dashboard insert. A null UserID marks the dashboard as not owned by any
                        // user, and the widgets fill columns 0 to 2 in one or two rows each.
                        _dashboardService.InsertDashboard(dashboardShared);
                        _dashboardService.InsertWidget(dashboardShared.ID, new Widget() { Name = "Locked", Column = 0, Row = 0 });
                        _dashboardService.InsertWidget(dashboardShared.ID, new Widget() { Name = "Recent", Column = 1, Row = 0 });
                        _dashboardService.InsertWidget(dashboardShared.ID, new Widget() { Name = "Comments", Column = 1, Row = 1 });
                        _dashboardService.InsertWidget(dashboardShared.ID, new Widget() { Name = "Statistics", Column = 2, Row = 0 });
                        _dashboardService.InsertWidget(dashboardShared.ID, new Widget() { Name = "Support", Column = 2, Row = 1 });


                        // Register the license
                        if (licenseKey != "99999-99999-99999-99999" && _licenseService.Register(licenseKey) == null)
                            throw new Exception("Failed to register lemoon.");

                        // Reaching this line means either the fixed key that skips registration
                        // was given or registration returned a result. A null result throws before
                        // the commit.
                        transaction.Complete();

                        _log.Info("Setup complete");
                    }
                }
            }
            catch (Exception exc)
            {
                // Every failure ends here, including the password and license checks above; it is
                // logged as fatal and only the message reaches the caller.
                _log.Fatal("Setup failed.", exc);
                error = exc.Message;
                return false;
            }

            return true;
        }
    }
}
