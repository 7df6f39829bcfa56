/*
 * Lists content types, or form templates when the query string has action=form, and lets an
 * administrator enable, disable or delete them. OnInit sets the mode, checks the content-type
 * policy, builds the heading, breadcrumb and add tab for that mode, then filters and binds the
 * types repeater. Types_ItemDataBound fills in each row and wires the row's link buttons with the
 * type ID. Extra_OnCommand and Delete_OnCommand handle those buttons and redirect back to the list
 * with the same action, so the mode is kept.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Sysazo.Lemoon.Admin.Master;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Modules.FormModule;
using Page = System.Web.UI.Page;

namespace Sysazo.Lemoon.Admin.Manage._Content
{
    public partial class Default : Lemoon.Web.UI.Admin.PageBase
    {
        /// <summary>
        /// Logger for this page type, used when removing a content type or its generated file
        /// fails.
        /// </summary>
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// True when the page lists form templates. It is set in OnInit and read later during row
        /// binding and deletion, so OnInit must run first.
        /// </summary>
        private bool _isForm;

        /// <summary>
        /// Binds the list here on every request, postbacks included, so the repeater rows and their
        /// link buttons are rebuilt each time.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Only the exact value "form" selects form mode. Any other value, or none, gives the
            // content-type list with help suffix "ct".
            if (Request.QueryString["action"] == "form")
            {
                _isForm = true;
            }
            else
            {
                ((Main) Master).HelpIDSuffix = "ct";
            }

            // Check policies
            CheckPolicy(Policy.ManageContentTypes, true);

            // Set menu to manage
            MainMenu.Selected = "manage";
            BreadCrumb.Items.Add(new Lemoon.Web.UI.Admin.WebControls.MenuItem { Text = Lemoon.Properties.Resources.Manage, HRef = "~/admin/manage/" });

            // Both branches add a second, unlinked breadcrumb entry after the linked Manage entry.
            if (_isForm)
            {
                Heading = Lemoon.Properties.Resources.FormTemplates;
                BreadCrumb.Items.Add(new Lemoon.Web.UI.Admin.WebControls.MenuItem { Text = Lemoon.Properties.Resources.FormTemplates });
            }
            else
            {
                Heading = Lemoon.Properties.Resources.ContentTypes;
                BreadCrumb.Items.Add(new Lemoon.Web.UI.Admin.WebControls.MenuItem { Text = Lemoon.Properties.Resources.ContentTypes });
            }

            TabStrip.Items.Add(new Lemoon.Web.UI.Admin.WebControls.MenuItem { Text = Lemoon.Properties.Resources.List });
            // The add action's text and target are set per mode below. The form variant passes
            // action=form on to the designer.
            TabAction = new Lemoon.Web.UI.Admin.WebControls.MenuItem { IconName = "add" };

            if (_isForm)
            {
                TabAction.Text = Lemoon.Properties.Resources.AddForm;
                TabAction.HRef = "~/admin/manage/content/design.aspx?action=form";

                // Keeps types whose runtime Type derives from FormContent. OrderByDescending on a
                // bool puts enabled types (true) before disabled ones, and each group is then
                // sorted by display name: enabled B, disabled A, enabled A comes out as enabled A,
                // enabled B, disabled A.
                types.DataSource = ContentTypeService.GetAll()
                    .Where(x => typeof(FormContent).IsAssignableFrom(x.Type))
                    .OrderByDescending(x => x.IsEnabled)
                    .ThenBy(x => x.DisplayName);
            }
            else
            {
                TabAction.Text = Lemoon.Properties.Resources.AddContentType;
                TabAction.HRef = "~/admin/manage/content/design.aspx";

                // The exact complement of the form filter, so each type appears in exactly one of
                // the two modes.
                types.DataSource = ContentTypeService.GetAll()
                    .Where(x => !typeof(FormContent).IsAssignableFrom(x.Type))
                    .OrderByDescending(x => x.IsEnabled)
                    .ThenBy(x => x.DisplayName);
            }

            types.DataBind();
        }

        /// <summary>
        /// Runs once per repeater row. Header and footer rows are skipped because they have no
        /// ContentType data item.
        /// </summary>
        protected void Types_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                var item = (ContentType) e.Item.DataItem;
                var row = (HtmlTableRow) e.Item.FindControl("row");

                // Alternating 
                var css = (e.Item.ItemIndex%2 == 0 ? string.Empty : "alt");

                // Find extra control
                var extra = (LinkButton) e.Item.FindControl("extra");
                // The type ID becomes the command argument read back by Extra_OnCommand and
                // Delete_OnCommand.
                extra.CommandArgument = item.ID;

                // Find delete control
                var delete = (LinkButton) e.Item.FindControl("delete");
                delete.CommandArgument = item.ID;

                // The template cell is filled only for content types. In form mode it is left as
                // the markup defines it.
                if (!_isForm)
                {
                    // Set template text
                    ((HtmlTableCell) e.Item.FindControl("template")).InnerHtml = item.Template;
                }

                // Format edit link
                ((HtmlAnchor) e.Item.FindControl("edit")).HRef =
                    string.Format(
                        "~/admin/manage/content/edit.aspx?ctid={0}&action={1}",
                        item.ID, Request.QueryString["action"]);

                // Only generated types get the design link and the bracketed designer link, and
                // both point to the same designer URL. For other types both links are hidden.
                if (item.IsGenerated)
                {
                    // Format link to designer
                    ((HtmlAnchor) e.Item.FindControl("design")).HRef =
                        string.Format(
                            "~/admin/manage/content/design.aspx?ctid={0}&action={1}",
                            item.ID, Request.QueryString["action"]);

                    ((HtmlAnchor) e.Item.FindControl("designer")).InnerHtml = "[" + Lemoon.Properties.Resources.Design + "]";
                    ((HtmlAnchor) e.Item.FindControl("designer")).HRef = ((HtmlAnchor) e.Item.FindControl("design")).HRef;
                }
                else
                {
                    // Hide designer
                    ((HtmlAnchor) e.Item.FindControl("design")).Visible = false;
                    ((HtmlAnchor) e.Item.FindControl("designer")).Visible = false;
                }

                // Format icon
                var icon = string.Format("<span class=\"icon-12 {0}\"></span>", item.Icon ?? "content");

                // Format edit link
                ((HtmlAnchor) e.Item.FindControl("name")).HRef = ((HtmlAnchor) e.Item.FindControl("edit")).HRef;
                ((HtmlAnchor) e.Item.FindControl("name")).InnerHtml = icon + (string.IsNullOrEmpty(item.DisplayName) ? item.Name : item.DisplayName);

                // The checks run in order: unloaded beats disabled. Row 0 gives css "" + " error"
                // = " error", and a disabled type in row 3 gives "alt disabled". The extra button
                // becomes an enable or disable toggle whose CommandName picks the branch in
                // Extra_OnCommand.
                if (!item.IsLoaded)
                {
                    // Error
                    css = css + " error";
                }
                else if (!item.IsEnabled)
                {
                    // Wire up button as an enable button
                    css = css + " disabled";
                    extra.CommandName = "enable";
                    extra.Text = "<span class=\"icon-12 red disable\"></span>";
                    extra.ToolTip = Lemoon.Properties.Resources.Enable;
                }
                else
                {
                    // Wire up button as a disable button
                    extra.CommandName = "disable";
                    extra.Text = "<span class=\"icon-12 green enable\"></span>";
                    extra.ToolTip = Lemoon.Properties.Resources.Disable;
                }

                // The delete button gets text, a command and a confirm only for unloaded or
                // generated types. Loaded non-generated types leave it as the markup defines it.
                if (!item.IsLoaded || item.IsGenerated)
                {
                    // Wire up delete button
                    delete.Text = "<span class=\"icon-12 delete\"></span>";
                    delete.CommandName = "delete";
                    delete.ToolTip = Lemoon.Properties.Resources.Delete;

                    // When the confirm dialog is cancelled it returns false, and no postback
                    // happens. The message follows the current mode.
                    delete.OnClientClick = string.Format("return confirm('{0}');", _isForm ? Lemoon.Properties.Resources.ConfirmDeleteForm : Lemoon.Properties.Resources.ConfirmDeleteContentType);
                }

                // Unloaded types cannot be toggled, so only the delete button stays available for
                // them.
                if (!item.IsLoaded)
                {
                    // Hide extra
                    extra.Visible = false;
                }

                // Check for css
                if (!string.IsNullOrEmpty(css))
                {
                    // The class attribute is added only when some state produced text, so plain
                    // even rows carry none.
                    row.Attributes.Add("class", css);
                }
            }
        }

        /// <summary>
        /// Handles the enable/disable toggle. Unknown command names and IDs that are no longer
        /// found change nothing. Every path ends in a redirect that keeps the current action.
        /// </summary>
        protected void Extra_OnCommand(object sender, CommandEventArgs e)
        {
            var ctid = e.CommandArgument.ToString();

            switch (e.CommandName.ToString())
            {
                case "enable":

                    // Get content type
                    var enable = ContentTypeService.Get(ctid);
                    if (enable != null)
                    {
                        enable.IsEnabled = true;
                        ContentTypeService.Update(enable);
                    }

                    break;
                case "disable":
                    
                    // Get content type
                    var disable = ContentTypeService.Get(ctid);
                    if (disable != null)
                    {
                        disable.IsEnabled = false;
                        ContentTypeService.Update(disable);
                    }

                    break;
            }

            Response.Redirect("~/admin/manage/content/default.aspx?action=" + Request.QueryString["action"]);
        }

        /// <summary>
        /// Removes the type first. If that throws, the error is logged and a message with a search
        /// link for "ct:" plus the ID is shown, and the method returns without redirecting so the
        /// message can render.
        /// </summary>
        protected void Delete_OnCommand(object sender, CommandEventArgs e)
        {
            var ctid = e.CommandArgument.ToString();

            try
            {
                ContentTypeService.Remove(ctid);
            }
            catch (Exception ex)
            {
                _log.Error("Could not delete content type " + ctid, ex);

                SetMessage(string.Format(Lemoon.Properties.Resources.CouldNotDeleteContentType, 
                    ResolveUrl("~/admin/search/default.aspx") + "?q=ct:" + ctid), "alert", 0);
                return;
            }


            // Check if file exists
            if (System.IO.File.Exists(Server.MapPath("~/App_Code/ContentTypes/" + ctid + ".generated.cs")))
            {
                // The type was already removed at this point, so a failure to delete its generated
                // source file is only logged and the redirect still happens.
                try
                {
                    // Delete file
                    System.IO.File.Delete(Server.MapPath("~/App_Code/ContentTypes/" + ctid + ".generated.cs"));
                }
                catch (Exception ex)
                {
                    _log.Error(string.Format("An error occurred when trying to delete the generated content type file {0}", Server.MapPath("~/App_Code/ContentTypes/" + ctid + ".generated.cs")), ex);
                }
            }

            Response.Redirect("~/admin/manage/content/default.aspx?action=" + Request.QueryString["action"]);
        }
    }
}
