/*
 * Builds the administration management menu for the current user. On load it fills five grouped
 * menus (sites, users and roles, content, extensions, system) with links, adding each link only
 * when the user holds the matching policy. The groups become children in a fixed order, and Render
 * writes them in that same order but skips any group that got no links, so a user with none of the
 * policies gets no output. Which user and role pages appear also depends on whether the
 * configuration uses Windows authentication.
 */
namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    using System;
    using System.Web;
    using System.Web.UI;
    using Core.Configuration;
    using Lemoon.Modules.WorkflowModule;
    using Lemoon.Web.UI.WebControls;
    using Lemoon.Properties;
    using Model;

    /// <summary>
    /// Renders the management menu in the administration
    /// </summary>
    public class ManageMenu : WebControlBase
    {
        /// <summary>
        /// Each group carries its heading text from resources and an icon name; the groups are
        /// created with the control and filled in OnLoad.
        /// </summary>
        private Menu _userMenu = new Menu { Text = Resources.UsersAndRoles, IconName = "role" };
        private Menu _siteMenu = new Menu { Text = Resources.ManageSites, IconName = "site" };
        private Menu _contentMenu = new Menu { Text = Resources.Content, IconName = "content" };
        private Menu _extensionMenu = new Menu { Text = Resources.Extensions, IconName = "plugin" };
        private Menu _systemMenu = new Menu { Text = Resources.System, IconName = "manage" };

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Load"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // User menu items
            if (PolicyService.HasPolicy(User, Policy.ManageUsers))
            {
                // Links in a group appear in the order they are added. With both ManageUsers and
                // ManageRoles and no Windows authentication, the user group reads: Manage users,
                // Manage roles, Add user, Add role.
                _userMenu.Controls.Add(
                    new MenuItem
                    {
                        Text = Resources.ManageUsers,
                        HRef = "~/admin/manage/user/default.aspx"
                    });
            }

            // Role links are checked apart from user links, so a user may see only the user half
            // or only the role half of this group.
            if (PolicyService.HasPolicy(User, Policy.ManageRoles))
            {
                _userMenu.Controls.Add(
                    new MenuItem
                    {
                        Text = Resources.ManageRoles,
                        HRef = "~/admin/manage/role/default.aspx"
                    });
            }

            if (PolicyService.HasPolicy(User, Policy.ManageUsers))
            {
                // With Windows authentication configured, the group links to the import page
                // rather than the edit page used to add a user; exactly one of the two appears.
                if (SysazoConfiguration.Current.WindowsAuthentication)
                {
                    _userMenu.Controls.Add(
                        new MenuItem
                        {
                            Text = Resources.ImportUsers,
                            HRef = "~/admin/manage/user/import.aspx"
                        });
                }
                else
                {
                    _userMenu.Controls.Add(
                        new MenuItem
                        {
                            Text = Resources.AddUser,
                            HRef = "~/admin/manage/user/edit.aspx"
                        });
                }
            }

            if (PolicyService.HasPolicy(User, Policy.ManageRoles))
            {
                // The same choice for roles: the import page under Windows authentication,
                // otherwise the role edit page.
                if (SysazoConfiguration.Current.WindowsAuthentication)
                {
                    _userMenu.Controls.Add(
                        new MenuItem
                        {
                            Text = Resources.ImportRoles,
                            HRef = "~/admin/manage/role/import.aspx"
                        }
                    );
                }
                else
                {
                    _userMenu.Controls.Add(
                        new MenuItem
                        {
                            Text = Resources.AddRole,
                            HRef = "~/admin/manage/role/edit.aspx"
                        }
                    );
                }
            }

            // Site menu items
            if (PolicyService.HasPolicy(User, Policy.ManageSite))
            {
                _siteMenu.Controls.Add(new MenuItem
                {
                    Text = Resources.Sites,
                    HRef = "~/admin/manage/site/default.aspx"
                });

                // Nested inside the ManageSite check, so the site permissions link needs both
                // policies; it sits between Sites and Add site.
                if (PolicyService.HasPolicy(User, Policy.ManageGlobalPermissionsSite))
                {
                    _siteMenu.Controls.Add(new MenuItem
                    {
                        Text = Resources.Permissions,
                        HRef = "~/admin/content/permissions.aspx?action=site"
                    });
                }

                _siteMenu.Controls.Add(new MenuItem
                {
                    Text = Resources.AddSite,
                    HRef = "~/admin/manage/site/edit.aspx"
                });
            }

            // Content menu items
            if (PolicyService.HasPolicy(User, Policy.ManageContentTypes))
            {
                // Content types and form templates share one page and are told apart by the action
                // query value.
                _contentMenu.Controls.Add(new MenuItem
                {
                    Text = Resources.ContentTypes,
                    HRef = "~/admin/manage/content/default.aspx?action=content"
                });
            }

            if (PolicyService.HasPolicy(User, Policy.ManageForms))
            {
                _contentMenu.Controls.Add(new MenuItem
                {
                    Text = Resources.FormTemplates,
                    HRef = "~/admin/manage/content/default.aspx?action=form"
                });
            }

            if (PolicyService.HasPolicy(User, Policy.ManageRecycleBin))
            {
                _contentMenu.Controls.Add(new MenuItem
                {
                    Text = Resources.RecycleBin,
                    HRef = "~/admin/manage/content/recyclebin.aspx"
                });
            }

            if (PolicyService.HasPolicy(User, Policy.ManageGlobalPermissionsContent))
            {
                // Uses the same permissions page as the site group's link, with action=content
                // instead of action=site.
                _contentMenu.Controls.Add(new MenuItem
                {
                    Text = Resources.Permissions,
                    HRef = "~/admin/content/permissions.aspx?action=content"
                });
            }

            // Workflows needs the policy and also an enabled workflow plugin; with the plugin
            // disabled, the link is hidden even from users holding ManageWorkflow.
            if (PolicyService.HasPolicy(User, Policy.ManageWorkflow) && PluginService.Get<WorkflowPlugin>().IsEnabled)
            {
                _contentMenu.Controls.Add(new MenuItem
                {
                    Text = Resources.Workflows,
                    HRef = "~/admin/manage/workflow/default.aspx"
                });
            }

            // Extension menu items
            if (PolicyService.HasPolicy(User, Policy.ManageDaemons))
            {
                _extensionMenu.Controls.Add(new MenuItem
                {
                    Text = Resources.Daemons,
                    HRef = "~/admin/manage/daemon/default.aspx"
                });
            }

            if (PolicyService.HasPolicy(User, Policy.ManagePlugins))
            {
                _extensionMenu.Controls.Add(new MenuItem
                {
                    Text = Resources.Plugins,
                    HRef = "~/admin/manage/plugin/default.aspx"
                });
            }

            // System menu items
            if (PolicyService.HasPolicy(User, Policy.ManageSysInformation))
            {
                _systemMenu.Controls.Add(new MenuItem
                {
                    Text = Resources.SystemInformation,
                    HRef = "~/admin/manage/system/default.aspx"
                });
            }

            if (PolicyService.HasPolicy(User, Policy.ManageSettings))
            {
                _systemMenu.Controls.Add(new MenuItem
                {
                    Text = Resources.SystemSettings,
                    HRef = "~/admin/manage/system/settings.aspx"
                });
            }

            // Adding the groups to Controls puts them in the control tree for the page lifecycle;
            // the order here matches the order Render writes them.
            Controls.Add(_siteMenu);
            Controls.Add(_userMenu);
            Controls.Add(_contentMenu);
            Controls.Add(_extensionMenu);
            Controls.Add(_systemMenu);
        }

        /// <summary>
        /// Provides rendering of the control.
        /// </summary>
        /// <param name="writer">The writer instance to use.</param>
        protected override void Render(HtmlTextWriter writer)
        {
            // Render writes the groups itself instead of calling the base, so it can leave out
            // empty ones; a new group must be added both in OnLoad and here.
            if (_siteMenu.HasControls())
            {
                _siteMenu.RenderControl(writer);
            }

            if (_userMenu.HasControls())
            {
                _userMenu.RenderControl(writer);
            }

            if (_contentMenu.HasControls())
            {
                _contentMenu.RenderControl(writer);
            }

            if (_extensionMenu.HasControls())
            {
                _extensionMenu.RenderControl(writer);
            }

            if (_systemMenu.HasControls())
            {
                _systemMenu.RenderControl(writer);
            }
        }
    }
}
