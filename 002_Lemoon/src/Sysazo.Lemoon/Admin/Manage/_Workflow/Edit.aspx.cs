/*
 * Creates a new workflow or edits an existing one, depending on whether wid in the query string
 * resolves to a workflow. OnInit loads that workflow, requires the plugin to be enabled and the
 * workflow policy to pass, and sets the heading and tab for edit or create mode. On first load in
 * edit mode it also fills the name and role fields. save_Click updates the loaded workflow or
 * inserts a new one, then returns to the list.
 */
using System;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Modules.WorkflowModule;

namespace Sysazo.Lemoon.Admin.Manage._Workflow
{
    public partial class _Edit : Lemoon.Web.UI.Admin.PageBase
    {
        /// <summary>
        /// Set in OnInit. It is needed both to load the workflow and to save it.
        /// </summary>
        private WorkflowPlugin _plugin;
        /// <summary>
        /// Null means create mode. It stays null when wid is missing, not an integer, or Get finds
        /// nothing.
        /// </summary>
        private Workflow _workflow;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            _plugin = PluginService.Get<WorkflowPlugin>();

            // Get workflow
            int wid;
            // The workflow is loaded before the enabled check, so a disabled plugin still throws
            // afterwards.
            if (int.TryParse(Request.QueryString["wid"], out wid))
            {
                _workflow = _plugin.Get(wid);
            }

            // Check state
            if (!_plugin.IsEnabled)
            {
                throw new Exception("Workflow is not enabled. Enable the WorkflowPlugin.");
            }
            
            // Check policies
            CheckPolicy(Policy.ManageWorkflow, true);

            // Set menu to manage
            MainMenu.Selected = "manage";

            // Breadcrumb
            BreadCrumb.Items.Add(new Lemoon.Web.UI.Admin.WebControls.MenuItem { Text = Lemoon.Properties.Resources.Manage, HRef = "~/admin/manage/" });
            BreadCrumb.Items.Add(new Lemoon.Web.UI.Admin.WebControls.MenuItem { Text = Lemoon.Properties.Resources.Workflows, HRef = "~/admin/manage/workflow/default.aspx" });

            // Format cancel link
            cancel.HRef = "~/admin/manage/workflow/default.aspx";

            if (_workflow != null)
            {
                // Edit workflow
                BreadCrumb.Items.Add(new Lemoon.Web.UI.Admin.WebControls.MenuItem { Text = Lemoon.Properties.Resources.EditWorkflow });
                Heading = Lemoon.Properties.Resources.EditWorkflow;
                TabStrip.Items.Add(new Lemoon.Web.UI.Admin.WebControls.MenuItem { Text = Lemoon.Properties.Resources.Edit });

                // Fields are filled only on first load, so on postback the posted name and roles
                // are what save_Click reads.
                if (!Page.IsPostBack)
                {
                    name.Text = _workflow.Name;
                    roles.Value = _workflow.Roles;
                }
            }
            else
            {
                // Create workflow
                BreadCrumb.Items.Add(new Lemoon.Web.UI.Admin.WebControls.MenuItem { Text = Lemoon.Properties.Resources.CreateWorkflow });
                Heading = Lemoon.Properties.Resources.CreateWorkflow;
                TabStrip.Items.Add(new Lemoon.Web.UI.Admin.WebControls.MenuItem { Text = Lemoon.Properties.Resources.Create });
            }
        }

        /// <summary>
        /// When validation fails there is no save and no redirect, and the page renders again. In
        /// create mode the new workflow is built from the fields and inserted.
        /// </summary>
        protected void save_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                if (_workflow != null)
                {
                    // Update workflow
                    _workflow.Name = name.Text;
                    _workflow.Roles = roles.Value;
                    _plugin.Update(_workflow);
                }
                else
                {
                    // Create workflow
                    _workflow = new Workflow
                    {
                        Name = name.Text,
                        Roles = roles.Value
                    };
                    _plugin.Insert(_workflow);
                }

                Response.Redirect("~/admin/manage/workflow/default.aspx");
            }
        }
    }
}
