/*
 * Shows the tree view of the file manager: the files of a whole language archive when "lid" is
 * given, or the direct files of one content item when "id" is given. OnInit checks policy, then
 * redirects to the list page, to the last visited URL or to the default archive as needed. It then
 * works out create, edit and delete rights and builds the tabs and view links, and finally calls
 * GetViewMode, LoadTree and LoadFiles in that order. GetViewMode must run before LoadFiles because
 * LoadFiles reads _viewMode to decide which view to bind. At the end, the current URL is stored in
 * session per site language, so that a later visit without parameters returns here.
 * files_ItemDataBound then fills each details row with per-file links and rights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Search;
using Sysazo.Core.Security;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Services;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Content = Sysazo.Core.Model.Content;
using MenuItem = Sysazo.Lemoon.Web.UI.Admin.WebControls.MenuItem;
using TreeView = Sysazo.Lemoon.Web.UI.Admin.WebControls.TreeView;

namespace Sysazo.Lemoon.Admin._File
{
    /// <summary>
    /// Lemoon file page.
    /// </summary>
    public class Default : PageBase
    {
        #region Private Fields

        /// <summary>
        /// Raw search text from "q"; LoadFiles may append a trailing asterisk before searching.
        /// </summary>
        private string _query;
        /// <summary>
        /// Either "details" or anything else, which is treated as thumbnails; GetViewMode replaces
        /// this default.
        /// </summary>
        private string _viewMode = "thumbs";
        /// <summary>
        /// Stays 0 when "lid" is absent or not an integer, and 0 switches permission checks and
        /// loading to the content-item mode.
        /// </summary>
        private int _languageID;
        /// <summary>
        /// Page-level rights used for the upload action and the bulk move and delete controls; rows
        /// check their own document rights separately.
        /// </summary>
        private bool _createAccess;
        private bool _editAccess;
        private bool _deleteAccess;

        /// <summary>
        /// URL of this listing, passed to each row's delete script so the user comes back here
        /// after trashing a file.
        /// </summary>
        protected string _returnUrl;
        /// <summary>
        /// Target for moving files, built for the archive or the content item in the same way as
        /// _returnUrl.
        /// </summary>
        protected string _moveUrl; // use from thumb menu
        
        #endregion

        #region Controls

        protected MenuItem viewdet;
        protected MenuItem viewthu;
        protected HtmlGenericControl detailedView;
        protected HtmlGenericControl head;
        protected BulkLink move;
        protected BulkButton delete;
        protected Repeater files;
        protected HtmlGenericControl thumbnailView;
        protected PageNumbers pagenumbers;
        protected PageSizer pagesizer;
        protected TreeView tree;

        #endregion

        #region Protected Properties

        /// <summary>
        /// Gets files in the selected content item and language.
        /// </summary>
        protected PagedList<Content> Files { get; private set; }

        /// <summary>
        /// Gets the current page number.
        /// </summary>
        protected int PageNumber
        {
            get
            {
                // Reads the page number straight from the pager control, so it reflects whatever
                // that control parsed.
                return pagenumbers.PageNumber;
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Raises the System.Web.UI.Control.Init event.
        /// </summary>
        /// <param name="e">An System.EventArgs object that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            CheckPolicy(Policy.Files);

            // tab=tree stores the tree tab as the preference; without it, a stored list preference
            // sends the user to list.aspx, and Redirect with true ends the response there.
            if (Request.QueryString["tab"] == "tree")
                PageHelper.SetFilesTab("tree");
            else if (PageHelper.GetFilesTab() == "list")
            {
                Response.Redirect("list.aspx", true);
                return;
            }

            // With no id, lid or action, the last listing URL stored in session for this site
            // language is reopened. Comparing it with the current URL prevents redirecting to the
            // same page. Without a stored URL, the default language archive is opened.
            if (String.IsNullOrEmpty(Request.QueryString["id"]) && String.IsNullOrEmpty(Request.QueryString["lid"]) && String.IsNullOrEmpty(Request.QueryString["action"]))
            {
                if (Session["files_" + Site.LanguageID] != null && Session["files_" + Site.LanguageID].ToString() != Request.Url.ToString())
                    Response.Redirect(Session["files_" + Site.LanguageID].ToString(), true);
                else
                    Response.Redirect(ResolveUrl("~/admin/file/default.aspx?lid={languageid}".NamedFormat(new { languageid = Site.LanguageID })), true);
            }
            else if (!String.IsNullOrEmpty(Request.QueryString["id"]) && Content == null)
            {
                // An id that does not resolve to a Content item falls back to the language archive
                // rather than failing later on Content.ID.
                Response.Redirect(ResolveUrl("~/admin/file/default.aspx?lid={languageid}".NamedFormat(new { languageid = Site.LanguageID })), true);
            }

            // TryParse writes 0 on failure, so for example lid=abc behaves like a missing lid in
            // the checks below.
            Int32.TryParse(Request.QueryString["lid"], out _languageID);

            // if lid is specified use it, else use Content.ID
            if (_languageID != 0)
            {
                // Archive mode checks rights on the site-language entity; content mode checks them
                // on the current content item.
                _createAccess = PermissionService.HasPermission(EntityType.Site, _languageID, AccessMask.Create);
                _editAccess = PermissionService.HasPermission(EntityType.Site, _languageID, AccessMask.Edit);
                _deleteAccess = PermissionService.HasPermission(EntityType.Site, _languageID, AccessMask.Delete);
            }
            else
            {
                _createAccess = PermissionService.HasPermission(EntityType.Content, Content.ID, AccessMask.Create);
                _editAccess = PermissionService.HasPermission(EntityType.Content, Content.ID, AccessMask.Edit);
                _deleteAccess = PermissionService.HasPermission(EntityType.Content, Content.ID, AccessMask.Delete);
            }

            Lemoon.Web.UI.Admin.WebControls.BreadCrumbHelper.AddFileBreadCrumbItems(BreadCrumb);
            MainMenu.Selected = "file";
            Heading = Resources.Files;

            TabAction = new MenuItem {Text = Resources.UploadFile, IconName = "add"};
            // These view icons get their final Text in GetViewMode, which greys out the inactive
            // one.
            viewdet = new MenuItem {Text="<span class=\"icon-24 view-detail\"></span>", Description=Resources.DetailsView, CssClass="view",};
            viewthu = new MenuItem {Text="<span class=\"icon-24 view-thumbs\"></span>", Description=Resources.ThumbnailView, CssClass="view",};

            _query = Request.QueryString["q"];

            // if lid is defined then its the file archive, else its the files in the content item
            if (!String.IsNullOrEmpty(Request.QueryString["lid"]))
            {
                // Upload, return and move URLs all carry the same lid or id, so every follow-up
                // page stays in the same archive or item.
                TabAction.HRef = "~/admin/file/upload.aspx?lid=" + _languageID;
                _returnUrl = ResolveUrl("~/admin/file/default.aspx?lid=" + _languageID);
                _moveUrl = ResolveUrl("~/admin/file/move.aspx?action=file&lid=" + _languageID);
            }
            else
            {
                TabAction.HRef = "~/admin/file/upload.aspx?id=" + Content.ID;
                _returnUrl = ResolveUrl("~/admin/file/default.aspx?id=" + Content.ID);
                _moveUrl = ResolveUrl("~/admin/file/move.aspx?action=file&id=" + Content.ID);
            }

            // Both view links are built from the current query string plus a view pair, so the
            // search, page and id survive a change of view.
            viewdet.HRef = "~/admin/file/default.aspx?" + CollectionHelper.AsQueryString(CollectionHelper.Rebuild(Request.QueryString, "view", "details"));
            viewthu.HRef = "~/admin/file/default.aspx?" + CollectionHelper.AsQueryString(CollectionHelper.Rebuild(Request.QueryString, "view", "thumbs"));

            // disable/hide the bulk link and button by default
            delete.Attributes.Add("disabled", "disabled");
            // Both bulk controls start disabled, and move is shown only with delete rights, not
            // edit rights.
            move.Attributes.Add("disabled", "disabled");
            delete.Visible = _deleteAccess;
            move.Visible = _deleteAccess;
            TabAction.Visible = _createAccess;
            
            // Must run after viewdet and viewthu are created, because it sets their Text.
            GetViewMode();

            TabStrip.Items.Add(new MenuItem {Text=Resources.TreeView, IsSelected = true});
            TabStrip.Items.Add(new MenuItem {Text=Resources.ListView, HRef = "~/admin/file/list.aspx?tab=list", IsSelected=false });
            TabStrip.Items.Add(viewdet);
            TabStrip.Items.Add(viewthu);

            LoadTree();
            LoadFiles();

            // Stored last so that only a request that got this far becomes the URL restored by the
            // redirect near the top.
            Session["files_" + Site.LanguageID] = Request.Url.ToString();
        }

        /// <summary>
        /// Handles the ItemDataBound event of the files Repeater control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The System.Web.UI.WebControls.RepeaterItemEventArgs instance containing the event data.</param>
        protected void files_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Header, footer and separator rows carry no Document and are skipped.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                var document = (Document) e.Item.DataItem;
                // Rights are checked per document, so a row can deny editing even when the
                // page-level _editAccess is true.
                var deleteAccess = PermissionService.HasPermission(EntityType.Content, document.ID, AccessMask.Delete);
                var editAccess = PermissionService.HasPermission(EntityType.Content, document.ID, AccessMask.Edit);

                (e.Item.FindControl("dim") as HtmlTableCell).InnerHtml = Lemoon.Helpers.ContentHelper.Dimensions(document);
                (e.Item.FindControl("size") as HtmlTableCell).InnerHtml = FileHelper.FileSizeAsString(document.Size);
                ((HtmlTableCell)e.Item.FindControl("createddate")).InnerHtml = DateHelper.ToText(document.Created);
                ((HtmlTableCell)e.Item.FindControl("createddate")).Attributes.Add("title", document.Created.ToString("g"));
                (e.Item.FindControl("edit") as HtmlAnchor).HRef = editAccess ? ResolveUrl("~/admin/file/edit.aspx?id=" + document.ID) : "javascript:void(0);";
                (e.Item.FindControl("edit") as HtmlAnchor).Title = editAccess ? Resources.Edit : null;
                (e.Item.FindControl("edit") as HtmlAnchor).Disabled = !editAccess;
                
                // In developer mode the ID is appended to the title; with no edit access the Title
                // is null, and appending gives " (42)" for ID 42.
                if (Lemoon.Helpers.UserHelper.IsDeveloperMode(User))
                    (e.Item.FindControl("edit") as HtmlAnchor).Title += " (" + document.ID + ")";
                (e.Item.FindControl("editicon") as HtmlAnchor).HRef = String.Format("{0}admin/file/edit.aspx?id={1}", ResolveUrl("~/"), document.ID);
                (e.Item.FindControl("editicon") as HtmlAnchor).Title = Resources.Edit;
                (e.Item.FindControl("editicon") as HtmlAnchor).Visible = editAccess;
                (e.Item.FindControl("delete") as HtmlAnchor).HRef = "javascript:void(0);";
                (e.Item.FindControl("delete") as HtmlAnchor).Attributes["onclick"] =
                    "if (!window.confirm('{phrase}')) {{ return false; }} else {{ deleteContent({id}, '{returnUrl}') }}"
                        .NamedFormat(new { phrase = Resources.ConfirmTrashFile, id = document.ID, returnUrl = _returnUrl });
                (e.Item.FindControl("delete") as HtmlAnchor).Visible = deleteAccess;
                (e.Item.FindControl("delete") as HtmlAnchor).Title = Resources.Trash;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// A "view" query value is used and saved as the preference; otherwise the saved preference
        /// applies. Only "details" counts as the details view, and the inactive icon gets the
        /// lightblue class.
        /// </summary>
        private void GetViewMode()
        {
            // get the current view mode
            if (!String.IsNullOrEmpty(Request.QueryString["view"]))
            {
                _viewMode = Request.QueryString["view"];
                PageHelper.SetFilesView(_viewMode);
            }
            else
                _viewMode = PageHelper.GetFilesView();

            if (_viewMode == "details")
            {
                viewdet.Text = "<span class=\"icon-24 view-detail\"></span>";
                viewthu.Text = "<span class=\"icon-24 lightblue view-thumbs\"></span>";
            }
            else
            {
                viewdet.Text = "<span class=\"icon-24 lightblue view-detail\"></span>";
                viewthu.Text = "<span class=\"icon-24 view-thumbs\"></span>";
            }
        }

        /// <summary>
        /// Load files from archive
        /// </summary>
        private void LoadFiles()
        {
            // setup query
            var query = new ContentQuery
            {
                ContentSection = ContentSection.Files
            };

            // Archive mode searches the whole language with MaxDepth 0 and the site ordering.
            // Content mode searches the item's children with MaxDepth 1 and the item's own
            // ordering.
            if (_languageID != 0)
            {
                query.MaxDepth = 0;
                query.LanguageID = _languageID;
                query.OrderBy.Add(Site.OrderBy);
            }
            else{
                query.ParentID = Content.ID;
                query.LanguageID = Content.LanguageID;
                query.MaxDepth = 1;
                query.OrderBy.Add(Content.OrderBy);
            }

            // For example, "report" becomes "report*" and "rep*" stays as it is; an empty query is
            // left empty.
            if (!String.IsNullOrEmpty(_query) && !_query.EndsWith("*"))
                _query += "*";

            query.Text = _query;
            query.LanguageMode = LanguageMode.Always;
            // Paging comes from the pager controls, so the search returns only the current page
            // together with the total count.
            query.PageIndex = pagenumbers.PageIndex;
            query.PageSize = pagesizer.PageSize;
            query.SearchNonSearchable = null;
            query.SearchUnPublished = null;

            Files = ContentService.Search(query);

            // The pager receives the paged list to render its page links, and the page-size
            // selector is shown only when anything was found.
            pagenumbers.List = Files;
            pagesizer.Visible = Files.TotalItemCount > 0;

            // With no results, both views are hidden and no binding takes place.
            if (Files.TotalItemCount == 0) {
                detailedView.Visible = false;
                thumbnailView.Visible = false;
                return;
            }

            // data bind the controls
            if (_viewMode == "details")
            {
                thumbnailView.Visible = false;
                files.DataSource = Files;
                files.DataBind();
            }
            else
                detailedView.Visible = false;
        }

        /// <summary>
        /// Load the tree.
        /// </summary>
        private void LoadTree()
        {
            // setup the tree
            tree.LanguageID = Site.LanguageID;
            // The {id} token in the root path is filled per tree node, so every node links back to
            // this page for that item.
            tree.RootPath = "~/admin/file/default.aspx?id={id}";
            tree.IsFileArchive = true;

            // In archive mode no node is selected; otherwise the current item is selected, or the
            // site's default content when none is set.
            if (!String.IsNullOrEmpty(Request.QueryString["lid"]))
                return;
            if (Content == null)
                tree.SelectedID = Site.DefaultContentID;
            else
                tree.SelectedID = Content.ID;
        }

        /// <summary>
        /// Helpers for the page markup, which build item and thumbnail URLs through the content
        /// helper.
        /// </summary>
        protected string GetUrl(Content item) {
            return Lemoon.Helpers.ContentHelper.Url(item);
        }

        protected string GetThumb(Document item, int size) {
            return Lemoon.Helpers.ContentHelper.ThumbUrl(item, size);
        }

        #endregion
    }
}
