/*
 * Search-based list view of the Files section. OnInit reads the phrase (q), content type (ct),
 * status filter (s) and view mode from the query string, remembering the tab and view through
 * PageHelper. It runs a paged ContentQuery sized by the page number and page size controls, then
 * builds filter links, view toggles and the content-type dropdown. The protected helpers give
 * per-item edit and delete rights, URL, and class and title attribute strings for rendering.
 */
using System;
using System.Linq;
using Sysazo.Core;
using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Search;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Core.Security;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Content = Sysazo.Core.Model.Content;


namespace Sysazo.Lemoon.Admin._File
{
	public class List : Web.UI.Admin.PageBase
	{

		/// <summary>
		/// Raw query values, null when absent; the links built below carry them forward.
		/// </summary>
		string _query;
		string _contentType;
		string _searchMode;

		protected string _viewMode;
		protected string _moveUrl;

		protected HtmlAnchor g;
		protected HtmlAnchor p;
		protected HtmlAnchor u;
		protected DropDownList ctList;
		protected TextBox phrase;
		protected HtmlGenericControl detailedView;
		protected BulkLink move;
		protected BulkButton delete;
		protected HtmlGenericControl thumbnailView;
		protected PageNumbers pagenumbers;
		protected PageSizer pagesizer;

		/// <summary>
		/// The current page of hits recast to Document; Cast throws if any hit is not a Document.
		/// </summary>
		protected PagedList<Document> Result { get; set; }
				
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			CheckPolicy(Policy.Files);
			
			// Remembers the list tab; the upload and move pages read it back to choose their
			// return URL.
			if (Request.QueryString["tab"] == "list")
				PageHelper.SetFilesTab("list");
			_query = Request.QueryString["q"];
			_contentType = Request.QueryString["ct"];
			_searchMode = Request.QueryString["s"];
			_moveUrl = this.ResolveUrl("~/admin/file/move.aspx?action=file");

			if (!string.IsNullOrEmpty(_query))
				phrase.Text = _query;

			// A view given in the query is saved for later requests; otherwise the saved view is
			// used.
			_viewMode = Request.QueryString["view"];
			if (!string.IsNullOrEmpty(_viewMode))
				PageHelper.SetFilesView(_viewMode);
			else
				_viewMode = PageHelper.GetFilesView();

			// Pressing Enter in the phrase box navigates to the list with the encoded phrase while
			// keeping s and ct; returning false stops the form submit.
			phrase.Attributes["onkeydown"] = string.Format("if (event.keyCode == 13) {{ window.location.href = '{0}?q=' + encodeURIComponent($('#{1}').val()) + '&s={2}&ct={3}'; return false; }}",
				ResolveUrl("~/admin/file/list.aspx"),
				phrase.ClientID,
				Server.UrlEncode(_searchMode),
				Server.UrlEncode(_contentType));

			MainMenu.Selected = "file";			
			Heading = Properties.Resources.Files;

			Web.UI.Admin.WebControls.BreadCrumbHelper.AddFileBreadCrumbItems(BreadCrumb);

			TabStrip.Items.Add(new Web.UI.Admin.WebControls.MenuItem { Text = Properties.Resources.TreeView, HRef = "~/admin/file/default.aspx?tab=tree&id=" + Request.QueryString["id"], IsSelected = false });
			TabStrip.Items.Add(new Web.UI.Admin.WebControls.MenuItem { Text = Properties.Resources.ListView, HRef = "~/admin/file/list.aspx?tab=list", IsSelected = true });			
			
			this.TabAction = new Web.UI.Admin.WebControls.MenuItem { Text = Properties.Resources.UploadFile,  IconName = "add", HRef = "~/admin/file/upload.aspx"};

			
			// Becomes SearchUnPublished: s=p sets false, s=u sets true, and any other value leaves
			// it null and marks the "g" link as selected.
			bool? status = null;
			
			switch (_searchMode)
			{
				case "p":
					p.Attributes.Add("class", "selected");
					status = false;
					break;

				case "u":
					u.Attributes.Add("class", "selected");
					status = true;
					break;

				default:
					g.Attributes.Add("class", "selected");
					break;
			}
			
			ContentQuery query = new ContentQuery();
			query.LanguageID = Site.LanguageID;
			query.Text = _query;
			query.PageIndex = this.pagenumbers.PageIndex;
			query.PageSize = this.pagesizer.PageSize;
			query.SearchNonSearchable = null;
			query.SearchUnPublished = status;
			query.LanguageMode = LanguageMode.Fallback;
			query.ContentSection = ContentSection.Files;
			
			// An empty or missing ct applies no content-type filter.
			if (!string.IsNullOrEmpty(_contentType))
				query.ContentTypes.Add(_contentType);

			var items = ContentService.Search(query);
			// Rewrapped with the original page index, page size and total count, so paging stays
			// correct after the cast.
			Result = new PagedList<Document>(items.Cast<Document>().ToList(), items.PageIndex, items.PageSize, items.TotalItemCount);

			this.pagenumbers.List = Result;
			// The page-size control is hidden when the search finds nothing.
			this.pagesizer.Visible = Result.TotalItemCount > 0;

			g.HRef = StringHelper.NamedFormat("~/admin/file/list.aspx?q={phrase}&s=g&ct={contentType}", new { phrase = Server.UrlEncode(_query), contentType = _contentType });
			p.HRef = StringHelper.NamedFormat("~/admin/file/list.aspx?q={phrase}&s=p&ct={contentType}", new { phrase = Server.UrlEncode(_query), contentType = _contentType });
			u.HRef = StringHelper.NamedFormat("~/admin/file/list.aspx?q={phrase}&s=u&ct={contentType}", new { phrase = Server.UrlEncode(_query), contentType = _contentType });

			// Changing the dropdown reloads with the chosen type while keeping the phrase and
			// status filter; the value "" from the first item clears the type filter.
			this.ctList.Attributes["onchange"] = "location.href = '?q=" + Server.UrlEncode(query.Text) + "&s=" + Server.UrlEncode(_searchMode) + "&ct=' + this.options[this.selectedIndex].value";

			// Each toggle link is the current query string with only "view" replaced.
			Web.UI.Admin.WebControls.MenuItem d = new Web.UI.Admin.WebControls.MenuItem
			{
				Text = "<span class=\"icon-24 view-detail\"></span>",
				Description = Properties.Resources.DetailsView,
				CssClass = "view",
				HRef = "~/admin/file/list.aspx?" + Core.Helpers.CollectionHelper.AsQueryString(Core.Helpers.CollectionHelper.Rebuild(Request.QueryString, "view", "details"))
			};
			
			Web.UI.Admin.WebControls.MenuItem t = new Web.UI.Admin.WebControls.MenuItem
			{
				Text = "<span class=\"icon-24 view-thumbs\"></span>",
				Description = Properties.Resources.ThumbnailView,
				CssClass = "view",
				HRef = "~/admin/file/list.aspx?" + Core.Helpers.CollectionHelper.AsQueryString(Core.Helpers.CollectionHelper.Rebuild(Request.QueryString, "view", "thumbs"))
			};

			// The inactive view's icon gets the lightblue class. Any view value other than
			// "details", including an unknown one, shows thumbnails.
			if (_viewMode == "details")
			{
				d.Text = "<span class=\"icon-24 view-detail\"></span>";
				t.Text = "<span class=\"icon-24 lightblue view-thumbs\"></span>";

				detailedView.Visible = true;
				thumbnailView.Visible = false;
			}
			else
			{
				d.Text = "<span class=\"icon-24 lightblue view-detail\"></span>";
				t.Text = "<span class=\"icon-24 view-thumbs\"></span>";

				detailedView.Visible = false;
				thumbnailView.Visible = true;
			}

			this.TabStrip.Items.Add(d);
			this.TabStrip.Items.Add(t);

			this.ctList.Items.Add(new System.Web.UI.WebControls.ListItem(Properties.Resources.AllContentTypes, ""));

			foreach (var ct in ContentTypeService.Get(ContentSection.Files))
			{
				var li = new System.Web.UI.WebControls.ListItem(ct.DisplayName, ct.ID);
				if (_contentType == ct.ID)
					li.Selected = true;

				this.ctList.Items.Add(li);
			}

			// Bulk move and delete start disabled.
			this.delete.Attributes.Add("disabled", "disabled");
			this.move.Attributes.Add("disabled", "disabled");
		}

		protected string GetStatusClass(Content item)
		{
			return string.Empty;
		}

		protected string GetUrl(Content item)
		{
			return ContentHelper.Url(item);
		}

		/// <summary>
		/// Edit rights need the Edit permission. A locked item stays editable only by the user who
		/// locked it or an admin: locked by user 7, viewed by non-admin user 9, gives false.
		/// </summary>
		protected bool HasEdit(Content item)
		{
			if (this.PermissionService.HasPermission(EntityType.Content, item.ID, Sysazo.Core.Security.AccessMask.Edit))
            {
                if (item.IsLocked)
                {
                    int? userid = item.LockedByID;
                    return (userid.HasValue && userid.Value == this.User.ID) || User.IsAdmin;
                }
                return true;
            }
            else
            {
                return false;
            }
		}

		protected bool HasDelete(Content item)
		{
			return PermissionService.HasPermission(EntityType.Content, item.ID, AccessMask.Delete);
		}

		/// <summary>
		/// Builds a ready attribute string from the first status attribute, adding "selected" for
		/// the current content. With status "x" on the current item the result is ` class="x
		/// selected"`; with neither, the result is empty.
		/// </summary>
		protected string GetCss(Content item)
		{
			string css = ContentHelper.GetStatusAttributes(item, this.Site.LanguageID)[0];

			if (this.Content != null && this.Content.ID == item.ID)
			{
				if (!string.IsNullOrEmpty(css)) css += " ";
				css += "selected";
			}

			if (!string.IsNullOrEmpty(css))
				return " class=\"" + css + "\"";
			else
				return string.Empty;
		}

		/// <summary>
		/// Same pattern using the second status attribute, producing ` title="..."` or an empty
		/// string.
		/// </summary>
		protected string GetTitle(Content item)
		{
			string title = ContentHelper.GetStatusAttributes(item, this.Site.LanguageID)[1];

			if (!string.IsNullOrEmpty(title))
				return " title=\"" + title + "\"";
			else
				return string.Empty;
		}
	}
}
