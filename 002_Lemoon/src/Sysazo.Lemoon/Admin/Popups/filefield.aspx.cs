/*
 * A popup page where an editor browses, searches or uploads a file and sends the chosen file back
 * to the window that opened it. OnInit checks the query string and redirects until site, language,
 * folder id and tab agree. It then builds the tabs, the site menu and the view links, and may jump
 * to the folder kept in a cookie. OnLoad fills Files from a ContentService search that depends on
 * the tab, then rewrites the cookie. Upload_Click inserts the new document and registers
 * GetSelectScript's script, which hands the document's key to window.opener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Web;
using Sysazo.Core;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Core.Search;
using Sysazo.Core.Collections;
using Sysazo.Core.Validation;
using Sysazo.Core.Helpers;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Lemoon.Web.UI.WebControls;
using Sysazo.Lemoon.Properties;

namespace Sysazo.Lemoon.Admin.Popups
{
	public class FileField : PageBase
	{
		/// <summary>
		/// Cookie that holds the last opened folder, either as a ContentRef key or as "/" followed
		/// by the lid value.
		/// </summary>
		private const string RememberFolderCookie = "Sysazo.Lemoon.Admin.Popups.FileField";

		/// <summary>
		/// Cache for SelectedSite; while it stays null it is looked up again on each access.
		/// </summary>
		private Site _selectedSite;

		protected Menu sitemenu;
		protected PageNumbers pagenumbers;
        protected PageSizer pagesizer;
		protected TreeView tree;
		protected PageNumbers pagenumbers2;
		protected PageSizer pagesizer2;
		protected FolderField destination;
		protected UploadField file;
		protected TextField description;
		protected Button upload;

		protected string Tab
		{
			get
			{
				// A non-empty q forces the result tab whatever tab says; with neither q nor tab
				// the tree tab is used.
				if (!string.IsNullOrEmpty(Query)) return "result";
				return Request.QueryString["tab"] ?? "tree";
			}
		}

		protected string View
		{
			// An explicit view parameter wins; otherwise the stored preference is used, and the
			// setter stores a new preference.
			get { return Request.QueryString["view"] ?? PageHelper.GetFilesView(); }
			set { PageHelper.SetFilesView(value); }
		}

		protected string Query
		{
			get { return Request.QueryString["q"]; }
		}

		protected Site SelectedSite
		{
			get
			{
				if (_selectedSite == null && Request.QueryString["site"] != null)
				{
					int id = 0;
					// A missing or unparsable site value, or the shared id, leaves this null,
					// which makes OnInit redirect.
					if (int.TryParse(Request.QueryString["site"], out id) && id != SiteService.SharedID)
						_selectedSite = SiteService.Get(id);
				}
				return _selectedSite;
			}
		}

		protected int LanguageID
		{
			get
			{
				int lid = 0;
				// A missing or invalid lid gives 0.
				int.TryParse(Request.QueryString["lid"], out lid);
				return lid;
			}
		}

		protected bool IsShared
		{
			get { return LanguageID == SiteService.SharedID; }
		}

		protected bool IsMultiPicker
		{
			get { return Request.QueryString["ismulti"] == "1"; }
		}

		protected bool IsSitePicker
		{
			get { return Request.QueryString["issite"] == "1"; }
		}

		protected IEnumerable<KeyValuePair<string, string>> Params
		{
			get
			{
				var parameters = new List<KeyValuePair<string, string>>();
				// Drops q, p and ps so that generated links start at the first page with no
				// search, e.g. ?tab=tree&q=logo&p=2 gives only tab=tree.
				foreach (var key in Request.QueryString.AllKeys)
					if (key != "q" && key != "p" && key != "ps") parameters.Add(new KeyValuePair<string, string>(key, Request.QueryString[key]));
				return parameters;
			}
		}

		protected PagedList<Document> Files { get; set; }

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			// Check access and set language
			if (SelectedSite == null || (Content == null && Request.QueryString["id"] != null) || (Content != null && Content.Site.ID != SiteService.SharedID && Content.Site.ID != SelectedSite.ID) || ((Content != null && Content.ContentType.Section != ContentSection.Content) && Tab == "site") ||
			    ((Content != null && Content.ContentType.Section == ContentSection.Content) && Tab == "files") || (LanguageID > 0 && SelectedSite.LanguageID != LanguageID))
			{
				// The condition catches a missing site, an id that resolves to no content, content
				// from another non-shared site, a tab that does not fit the content's section, and
				// a lid unlike the site's language. Every redirect here passes true, which ends
				// the request, so later steps only run for a consistent query.
				var site = SelectedSite ?? this.Site;
				// Shared was asked for as the site: a real site goes into site, and with no folder
				// lid is set to the shared id so that IsShared holds. With a folder, only site is
				// replaced.
				if (Request.QueryString["site"] == SiteService.SharedID.ToString())
				{
					if(Content == null)
						Response.Redirect("filefield.aspx?" + ToQueryString(Params.Where(x => !(x.Key == "site" || x.Key == "lid" || x.Key == "id")), "site", site.LanguageID, "lid", SiteService.SharedID), true);
					else
						Response.Redirect("filefield.aspx?" + ToQueryString(Params.Where(x => !(x.Key == "site")), "site", site.LanguageID), true);
				}
				else
				{
					// Otherwise site and lid both take the fallback site's language and id is
					// dropped, which lands on that language's root.
					Response.Redirect("filefield.aspx?" + ToQueryString(Params.Where(x => !(x.Key == "site" || x.Key == "lid" || x.Key == "id")), "site", site.LanguageID, "lid", site.LanguageID), true);
				}
			}

			// Get content
			if (Content != null && Content is Document)
			{
				// A document passed as id is replaced by its folder, or by its language root when
				// it has no parent.
				if (Content.Parent == null)
					Response.Redirect("filefield.aspx?" + ToQueryString(Params.Where(x => !(x.Key == "site" || x.Key == "lid" || x.Key == "id")), "site", SelectedSite.LanguageID, "lid", Content.LanguageID), true);
				else
					Response.Redirect("filefield.aspx?" + ToQueryString(Params.Where(x => !(x.Key == "site" || x.Key == "lid" || x.Key == "id")), "site", SelectedSite.LanguageID, "id", Content.Parent.ID), true);
			}

			// Create tabs
			this.Heading = Resources.SelectFile;
			// Tab links replace tab and keep the open folder by id, or point at the site's
			// language root via lid.
			this.TabStrip.Items.Add(new MenuItem() { Text = Resources.TreeView, HRef = Content != null ? "filefield.aspx?" + ToQueryString(Params.Where(x => !(x.Key == "tab" || x.Key == "id" || x.Key == "lid")), "tab", "tree", "id", Content.ID) : "filefield.aspx?" + ToQueryString(Params.Where(x => !(x.Key == "tab" || x.Key == "id" || x.Key == "lid")), "tab", "tree", "lid", SelectedSite.LanguageID), IsSelected = (Tab == "tree") });
			this.TabStrip.Items.Add(new MenuItem() { Text = Resources.Upload, HRef = Content != null ? "filefield.aspx?" + ToQueryString(Params.Where(x => !(x.Key == "tab" || x.Key == "id" || x.Key == "lid")), "tab", "upload", "id", Content.ID) : "filefield.aspx?" + ToQueryString(Params.Where(x => !(x.Key == "tab" || x.Key == "id" || x.Key == "lid")), "tab", "upload", "lid", SelectedSite.LanguageID), IsSelected = (Tab == "upload") });
			// The search result tab gets no link and only shows while q is set.
			if (Tab == "result") this.TabStrip.Items.Add(new MenuItem() { Text = Resources.SearchResult, IsSelected = true });

			// Create site menu
			sitemenu.Text = string.Format("{0} [{1}]", SelectedSite.SystemName.Ellipsis(15), SelectedSite.LanguageCode);
			// Lists the other non-shared sites; picking one replaces only site, so OnInit
			// redirects if id or lid no longer fit.
			foreach (Site site in SiteService.GetAll())
				if (site.LanguageID != SelectedSite.LanguageID && site.ID != SiteService.SharedID)
					sitemenu.Controls.Add(new MenuItem() { Text = string.Format("{0} [{1}]", site.SystemName.Ellipsis(20), site.LanguageCode), HRef = "filefield.aspx?" + ToQueryString(Params.Where(x => !(x.Key == "site")), "site", site.LanguageID) });

			// Add view links
			if (Tab == "tree" || Tab == "result")
			{
				// Storing the explicit view makes it the default when the popup is opened later.
				if (!string.IsNullOrEmpty(Request.QueryString["view"])) View = Request.QueryString["view"];
				// The icon for the active view is grey; q is added back by hand because Params
				// removes it.
				this.TabStrip.Items.Add(new MenuItem() { Text = string.Format("<span class=\"icon-24 {0} view-detail\"></span>", View == "details" ? "grey" : "lightblue"), Description = Resources.DetailsView, HRef = Query != null ? "filefield.aspx?" + ToQueryString(Params.Where(x => !(x.Key == "view")), "view", "details", "q", Query) : "filefield.aspx?" + ToQueryString(Params.Where(x => !(x.Key == "view")), "view", "details"), CssClass = "view" });
				this.TabStrip.Items.Add(new MenuItem() { Text = string.Format("<span class=\"icon-24 {0} view-thumbs\"></span>", View != "details" ? "grey" : "lightblue"), Description = Resources.ThumbnailView, HRef = Query != null ? "filefield.aspx?" + ToQueryString(Params.Where(x => !(x.Key == "view")), "view", "thumbs", "q", Query) : "filefield.aspx?" + ToQueryString(Params.Where(x => !(x.Key == "view")), "view", "thumbs"), CssClass = "view" });
			}


			// If folder not set, redirect to cookie if set
            if (Content == null)
            {
                // The redirected flag stops the remembered folder from being applied again after
                // the first jump.
                if (Request.QueryString["redirected"] == null && Request.Cookies[RememberFolderCookie] != null)
                {
                    ContentRef r = new ContentRef() { Key = Request.Cookies[RememberFolderCookie].Value };
                    // Missing parts of the stored key become 0 in the redirect.
                    if (r.ID != null || r.LanguageID != null)
                    {
                        Response.Redirect("filefield.aspx?" + ToQueryString(Params.Where(x => !(x.Key == "site" || x.Key == "lid" || x.Key == "id")), "site", r.LanguageID ?? 0, "id", r.ID ?? 0, "redirected", 1), true);
                    }
                }
            }

		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Initialize content queries
			ContentQuery query = new ContentQuery();
			// A shared listing searches the shared site's language instead of the selected site's.
			Site languageSite = this.IsShared ? SiteService.GetShared() : SelectedSite;
			query.LanguageID = languageSite.LanguageID;
			query.LanguageMode = LanguageMode.Always;
			query.SearchNonSearchable = null;
			query.SearchUnPublished = null;
			query.PageIndex = pagenumbers.PageIndex;
			query.PageSize = pagesizer.PageSize;
			query.ContentSection = ContentSection.Files;

			// Initialize upload
			if (Tab == "upload")
			{
				// Get default folder
				if (!this.Page.IsPostBack)
				{
					if (SelectedSite != null)
					{
						// Only on the first load of the upload tab, so a folder chosen before a
						// postback is kept.
						var defaultSite = SelectedSite.MetaData.Get<ContentRef>("_lemoon_defaultuploadfolder");
						if (defaultSite != null && defaultSite.Value != null) destination.Value = defaultSite;
					}
				}
			}

			else if (Tab == "result")
			{
				// Search content
				query.Text = Query;
				var files = ContentService.Search(query);
				// query.Count supplies the total for paging; a null count gives 0.
				this.Files = new PagedList<Document>(files.Cast<Document>().ToList(), query.PageIndex, query.PageSize, query.Count ?? 0);
				pagenumbers2.List = this.Files;
				pagesizer2.Visible = Files.TotalItemCount > 0;
			}

			else
			{
				// Initialize tree
				tree.LanguageID = SelectedSite.LanguageID;
				// {id} stays a literal placeholder in the URL; ToQueryString is not applied to it,
				// so it is not encoded.
				tree.RootPath = "filefield.aspx?" + ToQueryString(Params.Where(x => !(x.Key == "site" || x.Key == "id" || x.Key == "lid")), "site", SelectedSite.LanguageID) + "&id={id}";
				tree.RootPathForSite = "filefield.aspx?" + ToQueryString(Params.Where(x => !(x.Key == "site" || x.Key == "lid" || x.Key == "id")), "site", SelectedSite.LanguageID) + "&lid={languageid}";
                tree.IsFileArchive = true;
                if (Content != null)
                    tree.SelectedID = Content.ID;

				// Get content
				if (Content == null)
				{
					// With no folder open, only top-level items (depth 0) of the language are
					// listed, in the site's order.
					query.MaxDepth = 0;
					query.LanguageID = languageSite.LanguageID;
					query.OrderBy.Add(languageSite.OrderBy);
				}
				else
				{
					query.ParentID = Content.ID;
                    // Content in the shared language is listed in that language even while a
                    // normal site is selected.
                    query.LanguageID = this.Content.LanguageID == SiteService.SharedID ? this.Content.LanguageID : languageSite.LanguageID;
					// MinDepth and MaxDepth of 1 limit the search to direct children of the
					// folder.
					query.MinDepth = 1;
					query.MaxDepth = 1;
					query.OrderBy.Add(Content.OrderBy);
				}
				var files = ContentService.Search(query);
				this.Files = new PagedList<Document>(files.Cast<Document>().ToList(), query.PageIndex, query.PageSize, query.Count ?? 0);
				pagenumbers.List = this.Files;
				pagesizer.Visible = Files.TotalItemCount > 0;
			}


			// Remember folder for later when opening the filebrowser
			HttpCookie cookie = new HttpCookie(RememberFolderCookie);
			// The cookie is rewritten on every load, so its one-year expiry restarts each time.
			cookie.Expires = DateTime.Now.AddYears(1);
			if (Content != null)
			{
                // Uses the same ContentRef key format that OnInit reads back from the cookie.
                ContentRef crf = new ContentRef{ID = Content.ID, LanguageID = Content.LanguageID};
                cookie.Value = crf.Key;
			}
			else if (Request.QueryString["lid"] != null)
			{
				cookie.Value = "/" + Request.QueryString["lid"];
			}
			// Set replaces an existing cookie of this name in the response; Add is used the first
			// time.
			if (Request.Cookies[RememberFolderCookie] == null)
				Response.Cookies.Add(cookie);
			else
				Response.Cookies.Set(cookie);

		}

		public void Upload_Click(object sender, EventArgs e)
		{
			// Invalid forms and empty uploads are ignored without a message.
			if (Page.IsValid && file.PostedFile != null && file.PostedFile.ContentLength != 0)
			{
				HttpPostedFile uploadfile = file.PostedFile;
				// Keeps only the file name, since some browsers send the full client path.
				string filename = Path.GetFileName(uploadfile.FileName);
				// The content type of the new document is picked from the file extension.
				Document newfile = ContentService.ResolveBinaryContent(FileHelper.GetExtension(filename));
				newfile.Title = filename;
				newfile.Description = this.description.Value;
				newfile.Stream = uploadfile.InputStream;
				// A site root as target sets only the language with no parent; otherwise the
				// chosen folder gives both language and parent.
				if (destination.SiteValue != null && destination.SiteValue.LanguageID != null)
				{
					newfile.ParentID = null;
					newfile.LanguageID = destination.SiteValue.LanguageID.Value;
				}
				else
				{
					Content r = destination.Value.Value;
                    if (r != null)
                    {
                        newfile.LanguageID = r.LanguageID;
                        newfile.ParentID = r.ID;
                    }
				}
				ContentService.Insert(newfile);
				// Selects the new file in the opener, just as picking it from the list would.
				this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "selectfile", GetSelectScript(newfile), true);
			}
		}

		protected string GetLink(Document item)
		{
			// The last argument is true when the document's language differs from the current
			// site's.
			return ContentHelper.Url(item, false, false, item.LanguageID != this.Site.LanguageID);
		}

		protected string ToQueryString(IEnumerable<KeyValuePair<string, string>> parameters, params object[] extra)
		{
			var list = parameters.ToList();
			// extra is read as key, value pairs, e.g. ("tab", "tree", "id", 5) adds tab=tree&id=5;
			// an odd count throws on the missing value.
			for (int i = 0; i < extra.Length; i += 2) list.Add(new KeyValuePair<string, string>(extra[i].ToString(), extra[i + 1].ToString()));
			return list.Join("&", x => Server.UrlEncode(x.Key) + "=" + Server.UrlEncode(x.Value));
		}

		protected string GetSelectScript(Document item)
		{
            ContentRef r = new ContentRef{ID = item.ID, LanguageID = item.LanguageID};
            string key = r.Key;
			string title = ContentHelper.MenuTitle(item);
			// Multi-pick adds the value, keeps the popup open and shows a message for 1000 ms;
			// single pick sets the value and closes the popup. Only the title is escaped with
			// JsSafe.
			if (IsMultiPicker) return string.Format("window.opener.LemoonPicker.AddValue('{0}', '{1}', '{2}'); Lemoon.ShowMessage('{0} {3}', 'info', 1000);", title.JsSafe(), key, item.ThumbUrl(100), Resources.Selected);
			else return string.Format("window.opener.LemoonPicker.SetValue('{0}', '{1}', '{2}'); window.close();", title.JsSafe(), key, item.ThumbUrl(100));
		}

    }
}
