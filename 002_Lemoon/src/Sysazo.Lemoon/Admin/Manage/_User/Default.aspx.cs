/*
 * Lists users for administrators with a text query, a status filter (all, enabled, disabled,
 * deleted), paging, and per-row or bulk delete, restore, enable and disable. The query and filter
 * come from the q and action query-string values. The current filter is kept only as the
 * "selected" class on one of four anchor links, and EnableButton, ExecuteSearch and GetAction all
 * read that class rather than a separate field. EnableButton turns the chosen link into the
 * _searchApproved and _searchDeleted flags and calls Search, which binds the repeater, pager and
 * heading. Each command handler changes data first and then calls ExecuteSearch so the list shows
 * the result.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Collections;
using Sysazo.Core.Security;
using Sysazo.Lemoon.Services;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Core.Helpers;
using Sysazo.Core.Search;
using Sysazo.Core.Configuration;
using MenuItem = Sysazo.Lemoon.Web.UI.Admin.WebControls.MenuItem;

namespace Sysazo.Lemoon.Admin.Manage._User
{
    public partial class Default : PageBase
    {
        /// <summary>
        /// Current page as reported by pagenumbers in OnInit; the single-row handlers reuse it so
        /// they redisplay the same page.
        /// </summary>
        int _pageIndex;
        string _action;
        string _query;
        /// <summary>
        /// Tri-state approval filter passed to UserQuery: null matches both approved and unapproved
        /// users, true only enabled ones, false only disabled ones. Only EnableButton sets it.
        /// </summary>
        bool? _searchApproved = null;
        /// <summary>
        /// True only while the deleted filter link is selected.
        /// </summary>
        bool _searchDeleted;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            CheckPolicy(Policy.ManageUsers, true);
            MainMenu.Selected = "manage";
            BreadCrumb.Items.Add(new MenuItem { Text = Properties.Resources.Manage, HRef = "~/admin/manage/" });
            BreadCrumb.Items.Add(new MenuItem { Text = Properties.Resources.Users });
            Heading = Properties.Resources.Users;
            TabStrip.Items.Add(new MenuItem { Text = Properties.Resources.List });
            TabAction = new MenuItem { Text = Properties.Resources.AddUser, HRef = "~/admin/manage/user/edit.aspx", IconName = "add" };
            // Adding users is hidden under Windows authentication, matching the edit page, which
            // answers 403 to an add in that mode.
            TabAction.Visible = !SysazoConfiguration.Current.WindowsAuthentication;

            _pageIndex = pagenumbers.PageIndex;

            _action = Request.QueryString["action"];
            _query = Request.QueryString["q"];
            if (!string.IsNullOrEmpty(_query))
            {
                phrase.Text = _query;
            }
            delete.Attributes["onclick"] = String.Format("return window.confirm('{0}');", Properties.Resources.ConfirmDeleteUsers);

            // Every filter link carries the current text query, so switching filters keeps it; the
            // all link carries no action.
            searchAll.HRef = string.Format("?q={0}", _query);
            searchEnabled.HRef = string.Format("?q={0}&action=enabled", _query);
            searchDisabled.HRef = string.Format("?q={0}&action=disabled", _query);
            searchDeleted.HRef = string.Format("?q={0}&action=deleted", _query);

            // Only the first request searches here; on postbacks the handler that ran changes data
            // and then calls ExecuteSearch itself.
            if(Page.IsPostBack == false)
            {
                delete.Attributes.Add("disabled", "");
                // A missing or unknown action falls to ExecuteSearch, which searches only if one
                // of the four links already has the selected class; if none does, no search runs.
                // Example: ?q=ann&action=disabled selects searchDisabled and searches unapproved
                // users matching "ann".
                switch (_action)
                {
                    case "enabled":
                        EnableButton(searchEnabled, _pageIndex);
                        break;
                    case "disabled":
                        EnableButton(searchDisabled, _pageIndex);
                        break;
                    case "deleted":
                        EnableButton(searchDeleted, _pageIndex);
                        break;
                    default:
                        ExecuteSearch(_pageIndex);
                        break;
                }
            }

            // Add search script to textbox
            phrase.Attributes["onkeydown"] = String.Format("if (event.keyCode == 13) {{ window.location.href = '{0}?q=' + encodeURIComponent($('#{1}').val()) + '{2}'; return false; }}", ResolveUrl("~/admin/manage/user/"), phrase.ClientID, GetAction() != null ? "&action=" + GetAction() : string.Empty);
        }

        /// <summary>
        /// Builds the UserQuery from the filter fields and the pager size, sorted by name and then
        /// username, and binds the result to the repeater, the pager and the heading count.
        /// </summary>
        private void Search(int pageIndex)
        {
            var query = new UserQuery
            {
                PageIndex = pageIndex,
                PageSize = pagesizer.PageSize,
                Text = _query,
                SearchDeleted = _searchDeleted,
                SearchApproved = _searchApproved
            };
            query.OrderBy.Add(new SortItem("name", "asc"));
            query.OrderBy.Add(new SortItem("username", "asc"));

            PagedList<User> documents = UserService.Search(query);
            pagenumbers.List = documents;

            // The pager's links keep the current query-string values with action replaced by the
            // selected filter, so paging stays inside the same filter.
            pagenumbers.QueryString = CollectionHelper.Rebuild(Request.QueryString, 
                "action", GetAction());

            // The page-size chooser is hidden when there is nothing to page.
            pagesizer.Visible = documents.TotalItemCount > 0;

            users.DataSource = documents;
            users.DataBind();

            // On an empty result a single placeholder row spanning five columns is appended to the
            // repeater's controls after binding.
            if (documents.TotalItemCount == 0)
            {
                users.Controls.Add(new LiteralControl(string.Format("<tr><td colspan=\"5\">{0}</td></tr>", Properties.Resources.NoResults)));
            }

            // The heading shows the total across all pages, not the rows on this page; 42 users
            // with a page size of 20 still shows 42.
            name.Text = StringHelper.NamedFormat(Properties.Resources.NameWithItems,
                                             new { items = documents.TotalItemCount });
        }

        /// <summary>
        /// Runs for each repeater row: links the name to the edit page by ID, adds the disabled
        /// label for unapproved users, and points the row buttons at the user's ID with commands
        /// that depend on its state.
        /// </summary>
        protected void Users_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            User item = (User)e.Item.DataItem;
            BulkButton change = (BulkButton)e.Item.FindControl("changestate");
            BulkButton d = (BulkButton)e.Item.FindControl("delete");
            ((HtmlAnchor)e.Item.FindControl("item")).HRef = String.Format("{0}admin/manage/user/edit.aspx?uid={1}", ResolveUrl("~/"), item.ID);
            ((HtmlAnchor)e.Item.FindControl("item")).InnerHtml = HttpUtility.HtmlEncode(item.DisplayName);
            // The display name is HTML-encoded in both branches because InnerHtml is written as
            // markup.
            if (!item.IsApproved)
            {
                ((HtmlAnchor)e.Item.FindControl("item")).InnerHtml = string.Format("{0} ({1})", HttpUtility.HtmlEncode(item.DisplayName), Properties.Resources.Disabled);
            }
            d.CommandArgument = item.ID.ToString();
            // Deleted users get a restore button instead of delete; delete_Command treats any
            // command name other than delete as restore, and only delete asks for confirmation.
            if (item.IsDeleted)
            {
                d.CssClass = "restore";
                d.ToolTip = Properties.Resources.Restore;
                d.CommandName = "restore";
            }
            else
            {
                d.CssClass = "delete";
                d.ToolTip = Properties.Resources.Delete;
                d.CommandName = "delete";
                d.OnClientClick = String.Format("return confirm('{0}');", Properties.Resources.ConfirmDeleteUser);
            }

            // Enable and disable are hidden under Windows authentication, like the Add user
            // action.
            if (SysazoConfiguration.Current.WindowsAuthentication)
            {
                change.Visible = false;
            }
            else
            {
                // The command is the opposite of the current state: an approved user's button
                // sends disable, and changeState_Click sets IsApproved to true only for enable.
                if (item.IsApproved)
                {
                    change.CssClass = "green enable";
                    change.ToolTip = Properties.Resources.Disable;
                    change.CommandName = "disable";
                }
                else
                {
                    change.CssClass = "red disable";
                    change.ToolTip = Properties.Resources.Enable;
                    change.CommandName = "enable";
                }
                change.CommandArgument = item.ID.ToString();
            }
        }

        /// <summary>
        /// Bulk delete: deletes every posted useritem value that parses as an integer, except the
        /// current User's own ID, which gets a message, then reloads the list from page 0.
        /// </summary>
        protected void delete_Click(object sender, EventArgs e)
        {
            // GetValues returns null when no useritem was posted; nothing is deleted, but the list
            // is still refreshed.
            if(Request.Form.GetValues("useritem") != null)
            {
                int userID;
                foreach (string id in Request.Form.GetValues("useritem"))
                    if(int.TryParse(id, out userID))
                    {
                        // Comparing against the page's current User stops an administrator from
                        // deleting their own account; the other IDs are still processed.
                        if (User.ID != userID)
                            UserService.Delete(userID);
                        else
                            SetMessage(string.Format(Properties.Resources.CannotDeleteOwnAccount), "alert");
                    }
            }
            ExecuteSearch(0);
        }

        /// <summary>
        /// Row delete or restore: a non-integer argument does nothing, delete refuses the current
        /// user's own ID, and any other command name restores. The list is then reloaded on the
        /// same page.
        /// </summary>
        protected void delete_Command(object sender, CommandEventArgs e)
        {
            int userID;
            if(int.TryParse(e.CommandArgument.ToString(), out userID))
            {
                if (e.CommandName == "delete")
                {
                    if (User.ID != userID)
                        UserService.Delete(userID);
                    else
                        SetMessage(string.Format(Properties.Resources.CannotDeleteOwnAccount), "alert");
                }
                else
                    UserService.Restore(userID);
            }
            ExecuteSearch(_pageIndex);
        }
        /// <summary>
        /// Toggles approval for one row. The user is reloaded from the service so only IsApproved
        /// changes; a missing user or the current user gets a message instead.
        /// </summary>
        protected void changeState_Click(object sender, EventArgs e)
        {
            int userID = 0;
            BulkButton button = ((BulkButton)sender);
            User user = null;

            if (int.TryParse(button.CommandArgument.ToString(), out userID))
            {
                user = UserService.Get(userID);
                if (user == null)
                    SetMessage(Properties.Resources.UserCouldNotBeFound, "alert");
                else if (user.ID == User.ID)
                    SetMessage(Properties.Resources.CannotEnableDisable, "alert");
                else
                {
                    user.IsApproved = (button.CommandName == "enable");
                    UserService.Update(user);
                }
            }
            ExecuteSearch(_pageIndex);
        }

        /// <summary>
        /// Makes link the only selected filter, then derives the search flags from the classes just
        /// set. Example: searchDeleted gives _searchApproved null and _searchDeleted true;
        /// searchAll gives null and false. The same class is what ExecuteSearch and GetAction read
        /// later.
        /// </summary>
        void EnableButton(HtmlAnchor link, int pageIndex)
        {
            searchAll.Attributes["class"] = string.Empty;
            searchEnabled.Attributes["class"] = string.Empty;
            searchDisabled.Attributes["class"] = string.Empty;
            searchDeleted.Attributes["class"] = string.Empty;
            link.Attributes["class"] = "selected";

            _searchApproved = null;
            if (searchEnabled.Attributes["class"] == "selected")
                _searchApproved = true;
            else if (searchDisabled.Attributes["class"] == "selected")
                _searchApproved = false;

            _searchDeleted = (searchDeleted.Attributes["class"] == "selected");

            Search(pageIndex);
        }

        /// <summary>
        /// Repeats the search with whichever filter link is selected, checked in the order all,
        /// enabled, disabled, deleted; if none is selected, nothing is searched or bound.
        /// </summary>
        void ExecuteSearch(int pageIndex)
        {
            if (searchAll.Attributes["class"] == "selected")
                EnableButton(searchAll, pageIndex);
            else if (searchEnabled.Attributes["class"] == "selected")
                EnableButton(searchEnabled, pageIndex);
            else if (searchDisabled.Attributes["class"] == "selected")
                EnableButton(searchDisabled, pageIndex);
            else if (searchDeleted.Attributes["class"] == "selected")
                EnableButton(searchDeleted, pageIndex);
        }

        /// <summary>
        /// Maps the selected link back to its action query value; all or no selection gives null,
        /// which the search box script turns into no action parameter.
        /// </summary>
        private string GetAction()
        {
            if (searchEnabled.Attributes["class"] == "selected")
                return "enabled";
            else if (searchDisabled.Attributes["class"] == "selected")
                return "disabled";
            else if (searchDeleted.Attributes["class"] == "selected")
                return "deleted";

            return null;
        }
    }
}
