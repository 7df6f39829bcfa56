/*
 * Lists deleted content in an admin recycle bin, filtered by type, by site and by an optional
 * search phrase, and lets the user permanently remove or restore items. OnInit reads the query
 * string into the private fields, marks the selected filter links, builds their URLs and calls
 * LoadItems on every request, postbacks included, so the repeater is bound before any click
 * handler runs. LoadItems asks ContentService for deleted items, keeps only those whose parent is
 * not itself deleted, slices out the requested page in memory and binds it. Each click handler
 * removes or restores by ID and then redirects to _returnUrl, which keeps the site and type
 * filters but not the phrase.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Sysazo.Core.Configuration;
using Sysazo.Core.Model;
using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Core.Search;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Helpers;
using Content = Sysazo.Core.Model.Content;
using WebFormUI = Sysazo.Lemoon.Web.UI;
using WebFormUIAdmin = Sysazo.Lemoon.Web.UI.Admin;
using WebFormUIAdminWebControls = Sysazo.Lemoon.Web.UI.Admin.WebControls;
using WebFormUIWebControls = Sysazo.Lemoon.Web.UI.WebControls;

namespace Sysazo.Lemoon.Admin.Manage._Content
{
    public partial class RecycleBin : WebFormUIAdmin.PageBase
    {
        /// <summary>
        /// The search phrase from the querystring.
        /// </summary>
        private string _query;

        /// <summary>
        /// A URL to return to when we are done, includes relavent search options.
        /// </summary>
        private string _returnUrl;

        /// <summary>
        /// The site option being requested.
        /// </summary>
        private string _searchSite;

        /// <summary>
        /// The type option being requested.
        /// </summary>
        private string _searchType;

        /// <summary>
        /// Whether to search files.
        /// </summary>
        private bool? _searchFiles;


        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            CheckPolicy(Policy.ManageRecycleBin, true);

            MainMenu.Selected = "manage";

            BreadCrumb.Items.Add(new WebFormUIAdminWebControls.MenuItem { Text = Properties.Resources.Manage, HRef = "~/admin/manage/default.aspx" });
            BreadCrumb.Items.Add(new WebFormUIAdminWebControls.MenuItem { Text = Properties.Resources.RecycleBin });

            Heading = Properties.Resources.RecycleBin;

            TabStrip.Items.Add(new WebFormUIAdminWebControls.MenuItem { Text = Properties.Resources.List });

            // Get request parameters.
            _query = Request.QueryString["q"];
            // Only the value "c" has meaning for either parameter. Any other value, including a
            // missing one, falls back to the "all" option below.
            _searchSite = Request.QueryString["s"];
            _searchType = Request.QueryString["t"];

            // Save the return URL.
            _returnUrl = this.ResolveUrl("~/admin/manage/content/recyclebin.aspx?s=" + _searchSite + "&t=" + _searchType);

            // Set search phrase.
            if (!string.IsNullOrEmpty(_query))
            {
                // The phrase box shows the raw query. LoadItems later appends a wildcard to
                // _query, but this text and the filter links below are set before that happens.
                phrase.Text = _query;
            }

            // Show related options for site and type.
            switch (_searchType)
            {
                // "c" limits the search to content, "f" to files, and anything else searches both.
                // _searchFiles keeps that choice as true, false or null for LoadItems.
                case "c":
                    searchContent.Attributes.Add("class", "selected");
                    _searchFiles = false;
                    break;
                case "f":
                    searchFiles.Attributes.Add("class", "selected");
                    _searchFiles = true;
                    break;
                default:
                    searchAllTypes.Attributes.Add("class", "selected");
                    _searchFiles = null;
                    break;
            }
            switch (_searchSite)
            {
                // "c" restricts both LoadItems and empty_Click to the current site's language. Any
                // other value searches every site.
                case "c":
                    searchCurrentSite.Attributes.Add("class", "selected");
                    break;
                default:
                    searchAllSites.Attributes.Add("class", "selected");
                    break;
            }

            // Create hyperlinks.
            searchAllTypes.HRef = StringHelper.NamedFormat("~/admin/manage/content/recyclebin.aspx?q={phrase}&s={searchsite}&t={searchtype}", new { phrase = Server.UrlEncode(_query), searchsite = _searchSite, searchtype = "" });
            // Each filter link keeps the current phrase and the other filter and replaces only its
            // own parameter. The current-type link, for example, keeps s and sets t=c.
            searchContent.HRef = StringHelper.NamedFormat("~/admin/manage/content/recyclebin.aspx?q={phrase}&s={searchsite}&t={searchtype}", new { phrase = Server.UrlEncode(_query), searchsite = _searchSite, searchtype = "c" });
            searchFiles.HRef = StringHelper.NamedFormat("~/admin/manage/content/recyclebin.aspx?q={phrase}&s={searchsite}&t={searchtype}", new { phrase = Server.UrlEncode(_query), searchsite = _searchSite, searchtype = "f" });
            searchAllSites.HRef = StringHelper.NamedFormat("~/admin/manage/content/recyclebin.aspx?q={phrase}&s={searchsite}&t={searchtype}", new { phrase = Server.UrlEncode(_query), searchsite = "", searchtype = _searchType });
            searchCurrentSite.HRef = StringHelper.NamedFormat("~/admin/manage/content/recyclebin.aspx?q={phrase}&s={searchsite}&t={searchtype}", new { phrase = Server.UrlEncode(_query), searchsite = "c", searchtype = _searchType });

            // Set onclick events of buttons.
            empty.OnClientClick = string.Format("return window.confirm('{0}');", Properties.Resources.ConfirmEmptyRecycleBin);
            // Because the script returns the result of window.confirm, choosing Cancel stops the
            // postback.
            delete.OnClientClick = string.Format("return window.confirm('{0}');", Properties.Resources.ConfirmDeleteSelectedRecycleBin);
            restore.OnClientClick = string.Format("return window.confirm('{0}');", Properties.Resources.ConfirmRestoreSelected);

            // Load items into repeater.
            LoadItems();

            // Set control states once.
            if (!this.Page.IsPostBack)
            {
                // The disabled attribute is added only on the first GET. A postback does not add
                // it again here.
                delete.Attributes.Add("disabled", "");
                restore.Attributes.Add("disabled", "");
            }

            // Attach search script to search phrase.
            phrase.Attributes["onkeydown"] = string.Format("if (event.keyCode == 13) {{ window.location.href = '{0}&q=' + encodeURIComponent($('#{1}').val()); return false; }}", HttpUtility.JavaScriptStringEncode(_returnUrl), phrase.ClientID);
        }


        /// <summary>
        /// ItemDataBound event handler, add additional controls.
        /// </summary>
        protected void content_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Only Item and AlternatingItem rows carry a Content data item; header, footer and
            // separator rows are skipped.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                // Get item data.
                Content data = (Content)e.Item.DataItem;

                // First cell.
                if (data.Deleted != null)
                {
                    ((HtmlTableCell)e.Item.FindControl("deleteddate")).InnerHtml = DateHelper.ToText(data.Deleted.Value);
                    ((HtmlTableCell)e.Item.FindControl("deleteddate")).Attributes.Add("title", data.Deleted.Value.ToString("g"));
                    ((HtmlTableCell)e.Item.FindControl("deletedby")).InnerHtml = HttpUtility.HtmlEncode(data.DeletedBy.DisplayName);
                }

                // Delete button.
                ((WebFormUIAdminWebControls.BulkButton)e.Item.FindControl("delete")).CommandArgument = data.ID.ToString();
                ((WebFormUIAdminWebControls.BulkButton)e.Item.FindControl("delete")).OnClientClick = string.Format("return window.confirm('{0}');", Properties.Resources.ConfirmDeleteSelectedRecycleBin);

                // Restore button.
                ((WebFormUIAdminWebControls.BulkButton)e.Item.FindControl("restore")).CommandArgument = data.ID.ToString();
                ((WebFormUIAdminWebControls.BulkButton)e.Item.FindControl("restore")).OnClientClick = string.Format("return window.confirm('{0}');", Properties.Resources.ConfirmRestoreSelected);
            }
        }


        /// <summary>
        /// Queries the database and binds the repeater.
        /// </summary>
        private void LoadItems()
        {
            // Append wildcard to query.
            if (!string.IsNullOrEmpty(_query) && !_query.EndsWith("*"))
            {
                // Turns the phrase into a prefix search: "report" becomes "report*", while
                // "report*" is left as it is.
                _query = _query + "*";
            }

            // Deal with searching type.
            ContentSection? search = null;
            if (_searchFiles != null)
            {
                // Maps the tri-state filter: true gives ContentSection.Files, false gives
                // ContentSection.Content, and null leaves the section unset so both are searched.
                search = _searchFiles.Value == true ? ContentSection.Files : ContentSection.Content;
            }

            // Perform query.
            PagedList<Content> items = ContentService.Search(new ContentQuery {
                SearchDeleted = true,
                LanguageID = _searchSite == "c" ? Site.LanguageID : (int?)null,
                SearchUnPublished = null,
                SearchNonSearchable = null,
                ContentSection = search,
                OrderBy = { new SortItem { Column = "Modified", Direction = "DESC" } },
                Text = _query
            });

            // Remove child items whose parent is already deleted.
            PagedList<Content> removedItems = new PagedList<Content>(null, items.PageIndex, items.PageSize, items.TotalItemCount);
            // removedItems collects the items that survive the parent filter, and filteredItems
            // will hold only the current page of them. Both start with the service's paging
            // values, and filteredItems gets its own values below.
            PagedList<Content> filteredItems = new PagedList<Content>(null, items.PageIndex, items.PageSize, items.TotalItemCount);
            foreach (Content item in items)
            {
                // An item is kept when it is top-level, or when its parent is loaded and not
                // deleted. An item with a ParentID but no loaded Parent is dropped.
                if (item.ParentID == null || (item.Parent != null && !item.Parent.IsDeleted)) // Parent not deleted.
                {
                    removedItems.Add(item);
                }
            }
            // The count in the heading is the number of items after the parent filter, not the
            // service's TotalItemCount.
            name.Text = StringHelper.NamedFormat(Properties.Resources.NameWithItems, new { items = removedItems.Count });

            // Set pager values.
            filteredItems.TotalItemCount = removedItems.Count;
            filteredItems.PageSize = pagesizer.PageSize;
            // Rounds up so a partial last page is counted. With 23 items and a page size of 10,
            // 2.3 becomes 3 pages.
            filteredItems.PageCount = (int)Math.Ceiling((double)removedItems.Count / (double)this.pagesizer.PageSize);
            filteredItems.PageIndex = pagenumbers.PageIndex;

            // get the request page.
            int i = 0;
            foreach (Content removedItem in removedItems)
            {
                // Keeps only the items whose position falls inside the requested page. With
                // PageIndex 2 and a page size of 10, items 20 to 29 are added.
                if (i >= (this.pagenumbers.PageIndex * pagesizer.PageSize) && i < (this.pagenumbers.PageIndex * pagesizer.PageSize) + pagesizer.PageSize)
                {
                    filteredItems.Add(removedItem);
                }

                i++;
            }

            // Bind files to the repeater control.
            pagenumbers.List = filteredItems;
            // The page-size control is hidden when there is nothing to page.
            pagesizer.Visible = (filteredItems.TotalItemCount == 0) ? false : true;
            // With no items the bulk and empty buttons are disabled, and the repeater has no data
            // source set here.
            if (removedItems.Count == 0)
            {
                delete.Enabled = false;
                restore.Enabled = false;
                empty.Enabled = false;
            }
            else
            {
                this.content.DataSource = filteredItems;
            }
            // DataBind is called in both cases. It raises content_ItemDataBound once for each item
            // on the current page.
            content.DataBind();
        }


        /// <summary>
        /// Click event handler, empty the recyclebin.
        /// </summary>
        protected void empty_Click(object sender, EventArgs e)
        {
            // Perform query.
            PagedList<Content> items = ContentService.Search(new ContentQuery
            {
                SearchDeleted = true,
                LanguageID = _searchSite == "c" ? Site.LanguageID : (int?)null,
                SearchUnPublished = null,
                SearchNonSearchable = null,
            });

            // Remove child items whose parent is already deleted.
            List<Content> removedItems = new List<Content>();
            // The query repeats LoadItems' search without the text and section filters. Emptying
            // therefore covers every deleted item in the chosen site scope, whatever phrase or
            // type is being shown.
            foreach (Content item in items)
            {
                if (item.ParentID == null || (item.Parent != null && !item.Parent.IsDeleted)) // Parent not deleted.
                {
                    removedItems.Add(item);
                }
            }

            // Remove all items.
            foreach (Content removedItem in removedItems)
            {
                // Each item is fetched again and its parent checked again just before removal. The
                // check then reflects the state left by earlier removals in this loop.
                Content item = ContentService.GetInternal(removedItem.ID, removedItem.LanguageID);
                // An item that can no longer be fetched is skipped.
                if (item != null)
                {
                    if (item.ParentID == null || (item.Parent != null && !item.Parent.IsDeleted)) // Parent not deleted.
                    {
                        ContentService.Remove(item.ID);
                    }
                }
            }

            // Return to filtered page.
            Response.Redirect(_returnUrl);
        }


        /// <summary>
        /// Click event handler, delete selected items.
        /// </summary>
        protected void delete_Click(object sender, EventArgs e)
        {
            int itemID;
            // Reads every posted value named "item", one for each selected row.
            foreach (string id in Request.Form.GetValues("item"))
            {
                // Values that do not parse as integers are ignored and the rest are still
                // processed.
                if (int.TryParse(id, out itemID))
                {
                    ContentService.Remove(itemID);
                }
            }

            // Return to filtered page.
            Response.Redirect(_returnUrl);
        }


        /// <summary>
        /// Click event handler, perminantly delete item.
        /// </summary>
        protected void deleteItem_Click(object sender, EventArgs e)
        {
            int itemID;
            // The CommandArgument holds the row's content ID, set in content_ItemDataBound when
            // the repeater was bound during OnInit.
            if (int.TryParse(((WebFormUIAdminWebControls.BulkButton)sender).CommandArgument, out itemID))
            {
                // The redirect after the action reloads the list with the site and type filters
                // still applied. A browser refresh then does not repeat the removal.
                ContentService.Remove(itemID);
            }

            // Return to filtered page.
            Response.Redirect(_returnUrl);
        }


        /// <summary>
        /// Click event handler, restore selected items.
        /// </summary>
        protected void restore_Click(object sender, EventArgs e)
        {
            int itemID;
            // Restores each selected ID in the order the browser posted them.
            foreach (string id in Request.Form.GetValues("item"))
            {
                // Entries that are not integers are skipped.
                if (int.TryParse(id, out itemID))
                {
                    ContentService.Restore(itemID);
                }
            }

            // Return to filtered page.
            Response.Redirect(_returnUrl);
        }


        /// <summary>
        /// Click event handler, restore item.
        /// </summary>
        protected void restoreItem_Click(object sender, EventArgs e)
        {
            int itemID;
            // Takes the ID from the clicked row's button in the same way as deleteItem_Click, but
            // restores the item instead of removing it.
            if (int.TryParse(((WebFormUIAdminWebControls.BulkButton)sender).CommandArgument, out itemID))
            {
                ContentService.Restore(itemID);
            }

            // Return to filtered page.
            Response.Redirect(_returnUrl);
        }
    }
}
