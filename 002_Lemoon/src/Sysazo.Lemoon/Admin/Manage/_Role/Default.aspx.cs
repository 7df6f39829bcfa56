/*
 * Admin list of roles with search, paging, and single or bulk delete. OnInit checks the
 * ManageRoles policy, builds navigation and, on the first request, runs Search using the "q" query
 * value and the paging controls. Roles_ItemDataBound then fills in each row's edit link and delete
 * button. Both delete handlers remove roles through UserService and redirect back to the list, so
 * the list is rebuilt by a fresh request.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Sysazo.Core.Configuration;
using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Search;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using MenuItem = Sysazo.Lemoon.Web.UI.Admin.WebControls.MenuItem;

namespace Sysazo.Lemoon.Admin.Manage._Role
{
    public class Default : PageBase
    {
        private string _query = null;

        protected TextBox phrase;
        protected Localize name;
        protected BulkButton delete;
        protected Repeater roles;
        protected PageNumbers pagenumbers;
        protected PageSizer pagesizer;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            CheckPolicy(Lemoon.Model.Policy.ManageRoles, true);

            MainMenu.Selected = "manage";

            BreadCrumb.Items.Add(new MenuItem { Text = Resources.Manage, HRef = "~/admin/manage/" });
            BreadCrumb.Items.Add(new MenuItem { Text = Resources.Roles });
            Heading = Resources.Roles;

            TabStrip.Items.Add(new MenuItem { Text = Resources.List });
            TabAction = new MenuItem { Text = Resources.AddRole, HRef = "~/admin/manage/role/edit.aspx", IconName = "add" };
            // Adding roles is hidden under Windows authentication, where the edit page refuses to
            // create roles.
            TabAction.Visible = !SysazoConfiguration.Current.WindowsAuthentication;

            // The search text comes from the query string rather than from the textbox, so the
            // textbox only echoes the current search.
            _query = Request.QueryString["q"];
            if (!String.IsNullOrEmpty(_query))
                phrase.Text = _query;

            delete.Attributes["onclick"] = String.Format("return window.confirm('{0}');", Resources.ConfirmDeleteRoles);

            if (!Page.IsPostBack)
            {
                // On the first load the bulk delete button is rendered disabled.
                delete.Attributes.Add("disabled", "");
                Search();
            }

            // Pressing Enter (key code 13) in the search box navigates to the role list with ?q=
            // set to the URI-encoded text instead of posting the form, so each search arrives
            // through the query string.
            phrase.Attributes["onkeydown"] = String.Format("if (event.keyCode == 13) {{ window.location.href = '{0}?q=' + encodeURIComponent($('#{1}').val()); return false; }}", ResolveUrl("~/admin/manage/role/"), phrase.ClientID);
        }

        private void Search()
        {
            // Results are sorted by name ascending, and the page index and size are taken from the
            // paging controls.
            RoleQuery query = new RoleQuery { PageIndex = pagenumbers.PageIndex, PageSize = pagesizer.PageSize, Text = _query };
            query.OrderBy.Add(new SortItem("name", "asc"));

            PagedList<Sysazo.Core.Model.Role> roleList = UserService.Search(query);
            pagenumbers.List = roleList;
            // The page-size selector is hidden only when no role matches on any page.
            pagesizer.Visible = (roleList.TotalItemCount > 0);
            roles.DataSource = roleList;
            roles.DataBind();
            // An empty page gets a single row spanning four columns that shows the no-results
            // text.
            if (roleList.Count == 0)
                roles.Controls.Add(new LiteralControl(String.Format(@"<tr><td colspan=""4"">{0}</td></tr>", Resources.NoResults)));

            name.Text = Resources.NameWithItems.NamedFormat(new { items = roleList.TotalItemCount });
        }

        protected void Roles_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            Role role = (Role)e.Item.DataItem;
            var deleteLink = (BulkButton)e.Item.FindControl("delete");
            // The role's ID becomes the command argument that delete_Command parses.
            deleteLink.CommandArgument = role.ID.ToString();
            deleteLink.OnClientClick = String.Format("return confirm('{0}')", Resources.ConfirmDeleteRole);
            deleteLink.ToolTip = Resources.Delete;
            ((HtmlAnchor)e.Item.FindControl("item")).HRef = String.Format("{0}admin/manage/role/edit.aspx?gid={1}", ResolveUrl("~/"), role.ID);
            ((HtmlAnchor)e.Item.FindControl("item")).InnerText = role.Name;
        }

        protected void delete_Command(object sender, CommandEventArgs e)
        {
            int removeID = 0;
            // A non-numeric argument deletes nothing, but the handler still redirects.
            if (Int32.TryParse(e.CommandArgument.ToString(), out removeID))
                UserService.RemoveRole(removeID);

            Response.Redirect("~/admin/manage/role/default.aspx");
        }

        protected void delete_Click(object sender, EventArgs e)
        {
            // GetValues returns null when no "roleitem" field was posted. Each posted value is
            // treated as a role ID, and values that do not parse are skipped.
            if (Request.Form.GetValues("roleitem") != null)
            {
                int removeID = 0;
                foreach (var item in Request.Form.GetValues("roleitem"))
                    if (Int32.TryParse(item, out removeID))
                        UserService.RemoveRole(removeID);
            }

            Response.Redirect("~/admin/manage/role/default.aspx");
        }
    }
}
