/*
 * Builds the admin "Manage" overview, showing each link only when the current user holds the
 * matching policy. Group headings are visible when at least one of their links is, so a user with
 * ManageForms alone sees the forms link but no extensions heading. The import links also need
 * Windows authentication turned on in the configuration, and the workflow link also needs the
 * workflow plugin to be enabled. All of this is set in OnInit, after the check for the general
 * Manage policy.
 */
using System;
using Sysazo.Core.Configuration;
using Sysazo.Lemoon.Modules.WorkflowModule;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Lemoon.Model;

namespace Sysazo.Lemoon.Admin.Manage
{
    public partial class Default : PageBase
    {
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            CheckPolicy(Policy.Manage, true);

            MainMenu.Selected = "manage";
            Heading = Properties.Resources.Manage;
            BreadCrumb.Items.Add(new MenuItem { Text = Properties.Resources.Manage, HRef = "~/admin/manage/" });

            TabStrip.Items.Add(new MenuItem { Text = Properties.Resources.Overview });

            manageusers.Visible = PolicyService.HasPolicy(User, Policy.ManageUsers);
            // Importing needs both the user policy and Windows authentication, so with Windows
            // authentication off only the manage link can show.
            importusers.Visible = PolicyService.HasPolicy(User, Policy.ManageUsers)
                                  && SysazoConfiguration.Current.WindowsAuthentication;

            manageroles.Visible = PolicyService.HasPolicy(User, Policy.ManageRoles);
            importroles.Visible = PolicyService.HasPolicy(User, Policy.ManageRoles)
                                  && SysazoConfiguration.Current.WindowsAuthentication;

            // The user section heading depends only on the two manage links, since an import link
            // can never show without its manage link.
            user.Visible = manageusers.Visible || manageroles.Visible;

            // The workflow link needs both the policy and an enabled workflow plugin.
            workflow.Visible = PolicyService.HasPolicy(User, Policy.ManageWorkflow) &&
                               PluginService.Get<WorkflowPlugin>().IsEnabled;

            managesite.Visible = PolicyService.HasPolicy(User, Policy.ManageSite);
            sitepermissions.Visible = PolicyService.HasPolicy(User, Policy.ManageGlobalPermissionsSite);
            site.Visible = managesite.Visible || sitepermissions.Visible;
            recyclebin.Visible = PolicyService.HasPolicy(User, Policy.ManageRecycleBin);
            contentpermissions.Visible = PolicyService.HasPolicy(User, Policy.ManageGlobalPermissionsContent);
            content.Visible = recyclebin.Visible || contentpermissions.Visible;

            forms.Visible = PolicyService.HasPolicy(User, Policy.ManageForms);
            contenttypes.Visible = PolicyService.HasPolicy(User, Policy.ManageContentTypes);
            daemons.Visible = PolicyService.HasPolicy(User, Policy.ManageDaemons);
            plugins.Visible = PolicyService.HasPolicy(User, Policy.ManagePlugins);
            // The forms link does not count toward the extensions heading; only content types,
            // daemons and plugins do.
            extensions.Visible = contenttypes.Visible || daemons.Visible || plugins.Visible;

            settings.Visible = PolicyService.HasPolicy(User, Policy.ManageSettings);
            sysinformation.Visible = PolicyService.HasPolicy(User, Policy.ManageSysInformation);
            systemsettings.Visible = settings.Visible || sysinformation.Visible;
        }
    }
}
