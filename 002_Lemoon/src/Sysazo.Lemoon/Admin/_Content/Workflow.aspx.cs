/*
 * Lets the user attach one workflow to the current content item, or clear it, by storing the
 * chosen workflow's ID in the content's metadata under "_lemoon_workflow_id". OnInit checks policy
 * and edit access, requires the workflow plugin to be enabled, fills the dropdown, and preselects
 * the stored ID on first load. save_Click writes or removes the key, updates the content and
 * returns to the content's admin page.
 */
using Sysazo.Core.Model;
using Sysazo.Core.Security;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Modules.WorkflowModule;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Lemoon.Web.UI.WebControls;
using System;
using System.Linq;
using PageBase = Sysazo.Lemoon.Web.UI.Admin.PageBase;

namespace Sysazo.Lemoon.Admin._Content
{
    public class Workflow : PageBase
    {
        protected global::Sysazo.Lemoon.Web.UI.WebControls.SelectField workflow;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Button save;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Anchor cancel;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            CheckPolicy(Policy.ManageWorkflow, true);
            CheckAccess(Content, AccessMask.Edit);

            var plugin = PluginService.Get<WorkflowPlugin>();
            if (!plugin.IsEnabled)
            {
                // Throwing here stops the whole page, so the dropdown is never built while the
                // plugin is disabled.
                throw new Exception("Workflow is not enabled. Enable the WorkflowPlugin.");
            }

            Heading = Resources.Tools;
            MainMenu.Selected = "site";

            cancel.HRef = "~/admin/content/?id=" + Content.ID;

            BreadCrumbHelper.AddContentBreadCrumbItems(BreadCrumb);

            TabStrip.Items.Add(new MenuItem { Text = Resources.Workflows, IsSelected = true });

            var items = plugin.GetAll().Select(x => new ListItem<string>(x.Name, x.ID.ToString())).ToList();
            // The empty first entry stands for "no workflow"; save_Click treats its empty Value as
            // a request to remove the metadata key.
            items.Insert(0, new ListItem<string> { Value = string.Empty, Text = string.Empty });

            workflow.Items = items;

            // Preselection runs only on the first request, so a selection made before a postback
            // is not overwritten.
            if (!IsPostBack)
            {
                if (Content.MetaData.ContainsKey("_lemoon_workflow_id"))
                {
                    // The stored ID is preselected only if a workflow with that ID is still
                    // listed; a stored 7 with only workflows 3 and 5 leaves the value unset.
                    if (workflow.Items.Any(x => x.Value == Content.MetaData.Get<int>("_lemoon_workflow_id").ToString()))
                    {
                        workflow.Value = Content.MetaData.Get<int>("_lemoon_workflow_id").ToString();
                    }
                }
            }
        }

        protected void save_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(workflow.Value))
            {
                if (Content.MetaData.ContainsKey("_lemoon_workflow_id"))
                    Content.MetaData.Remove("_lemoon_workflow_id");
            }
            else
            {
                // List values are workflow IDs as text, so "12" is stored as the integer 12.
                Content.MetaData["_lemoon_workflow_id"] = int.Parse(workflow.Value);
            }

            ContentService.Update(Content, false);

            // Reuses the cancel link's URL built in OnInit to return to the content's admin page.
            Response.Redirect(cancel.HRef);
        }
    }
}
