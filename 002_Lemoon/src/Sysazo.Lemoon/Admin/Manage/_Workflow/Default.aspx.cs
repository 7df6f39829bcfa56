/*
 * Lists the workflows of the workflow plugin and deletes them one at a time or in bulk. OnInit
 * requires the plugin to be enabled and the workflow policy to pass, then binds all workflows or
 * shows the empty row. Row binding sets each edit link, the delete confirm and the joined role
 * names. Both delete handlers parse integer IDs, remove the matching workflows and redirect back
 * to the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Modules.WorkflowModule;
using ListItemType = System.Web.UI.WebControls.ListItemType;

namespace Sysazo.Lemoon.Admin.Manage._Workflow
{
    public partial class Default : Lemoon.Web.UI.Admin.PageBase
    {
        /// <summary>
        /// Set in OnInit and reused by the delete handlers, which run after it.
        /// </summary>
        private WorkflowPlugin _plugin;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            _plugin = PluginService.Get<WorkflowPlugin>();

            // Check state
            if (!_plugin.IsEnabled)
            {
                // A disabled plugin stops the page with an exception before the policy check.
                throw new Exception("Workflow is not enabled. Enable the WorkflowPlugin.");
            }

            // Check policies
            CheckPolicy(Policy.ManageWorkflow, true);

            // Set menu to manage
            MainMenu.Selected = "manage";

            // Breadcrumb
            BreadCrumb.Items.Add(new Lemoon.Web.UI.Admin.WebControls.MenuItem { Text = Lemoon.Properties.Resources.Manage, HRef = "~/admin/manage/" });
            BreadCrumb.Items.Add(new Lemoon.Web.UI.Admin.WebControls.MenuItem { Text = Lemoon.Properties.Resources.Workflows });

            Heading = Lemoon.Properties.Resources.Workflows;

            // Get workflows
            var list = _plugin.GetAll();

            // Disable bulk delete button by default
            delete.Attributes.Add("disabled", "disabled");
            // The bulk button starts disabled and asks for confirmation before posting.
            delete.OnClientClick = string.Format("return confirm('{0}');", Lemoon.Properties.Resources.ConfirmDeleteWorkflow);

            // An empty list skips binding and shows the "no items" row instead.
            if (list.Count > 0)
            {
                // Bind workflows
                workflows.DataSource = list;
                workflows.DataBind();
            }
            else
            {
                dnoitems.Visible = true;
            }
        }

        /// <summary>
        /// The row button's command argument carries the workflow ID. A non-numeric argument
        /// removes nothing, but the redirect still happens.
        /// </summary>
        protected void delete_Command(object sender, CommandEventArgs e)
        {
            // Get workflow ID
            int wid;
            if (int.TryParse(e.CommandArgument.ToString(), out wid))
            {
                // Delete workflow
               _plugin.Remove(wid);
            }
            
            Response.Redirect("~/admin/manage/workflow/default.aspx");
        }

        /// <summary>
        /// Removes every posted "wfitem" value that parses as an integer and skips the rest. The
        /// page always redirects back to the list.
        /// </summary>
        protected void delete_Click(object sender, EventArgs e)
        {
            if (Request.Form.GetValues("wfitem") != null)
            {
                foreach (var value in Request.Form.GetValues("wfitem"))
                {
                    // Get workflow ID
                    int wid;
                    if (int.TryParse(value, out wid))
                    {
                        // Delete workflow
                        _plugin.Remove(wid);
                    }
                }
            }

            Response.Redirect("~/admin/manage/workflow/default.aspx");
        }

        /// <summary>
        /// Roles whose Value is null are left out, so roles A, null, B display as "A, B". With no
        /// roles the literal is left unset.
        /// </summary>
        protected void workflows_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.Item)
            {
                var workflow = (Workflow)e.Item.DataItem;

                ((HtmlAnchor)e.Item.FindControl("edit")).HRef = "~/admin/manage/workflow/edit.aspx?wid=" + workflow.ID;

                // Wire javascript confirm for deleting workflow
                ((Lemoon.Web.UI.Admin.WebControls.BulkButton)e.Item.FindControl("delete")).OnClientClick = string.Format("return confirm('{0}');", Lemoon.Properties.Resources.ConfirmDeleteWorkflow);

                // Show groups
                if (workflow.Roles.Count > 0)
                {
                    ((Literal)e.Item.FindControl("groups")).Text = string.Join(", ", workflow.Roles
                        .Where(x => x.Value != null)
                        .Select(x => x.Value.Name));
                }
            }
        }
    }
}
