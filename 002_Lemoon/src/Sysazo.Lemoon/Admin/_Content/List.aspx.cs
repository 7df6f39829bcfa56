/*
 * Admin content list with search. OnInit reads the q, ct, s and view query parameters, builds a
 * ContentQuery from them and the paging controls, runs it through ContentService.Search, and
 * stores the page in Result for the markup. It also wires the filter links, the content-type
 * dropdown and the view tabs so that each navigation keeps the other parameters. The remaining
 * methods are per-row helpers the markup calls for each item to decide edit and delete links and
 * its class and title attributes.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Search;
using Sysazo.Core.Security;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Modules.FormModule;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Content = Sysazo.Core.Model.Content;
using MenuItem = Sysazo.Lemoon.Web.UI.Admin.WebControls.MenuItem;
using PageBase = Sysazo.Lemoon.Web.UI.Admin.PageBase;

namespace Sysazo.Lemoon.Admin._Content {
	public partial class List : PageBase {
		/// <summary>
		/// Raw query-string values; each is null when its parameter is absent.
		/// </summary>
		private string _query = null;
		private string _contentType = null;
		private string _searchMode = null;
		/// <summary>
		/// Protected so the markup can read it; holds the stored view when the URL gives none.
		/// </summary>
		protected string _viewMode = null;

		protected PagedList<Content> Result { get; set; }

		protected override void OnInit(EventArgs e) {
			base.OnInit(e);

			CheckPolicy(Policy.Content);

			_query = Request.QueryString["q"];
			_contentType = Request.QueryString["ct"];
			_searchMode = Request.QueryString["s"];
			_viewMode = Request.QueryString["view"];

			// A view named in the URL is saved via PageHelper; without one, the saved view is
			// used.
			if (!string.IsNullOrEmpty(_viewMode)) {
				PageHelper.SetContentView(_viewMode);
			} else {
				_viewMode = PageHelper.GetContentView();
			}

			if (!string.IsNullOrEmpty(_query)) {
				phrase.Text = _query;
			}

			// Pressing Enter in the search box navigates to the list with the typed text
			// URL-encoded on the client, keeping the current mode and type; returning false stops
			// the form submit. The mode and type are JavaScript-string-encoded because they come
			// straight from the URL.
			phrase.Attributes["onkeydown"] = string.Format(
				"if (event.keyCode == 13) {{ window.location.href = '{0}?q=' + encodeURIComponent($('#{1}').val()) + '&s={2}&ct={3}'; return false; }}",
				ResolveUrl("~/admin/content/list.aspx"), phrase.ClientID, HttpUtility.JavaScriptStringEncode(_searchMode), HttpUtility.JavaScriptStringEncode(_contentType)
			);

			MainMenu.Selected = "site";
			Heading = Resources.Site;

			BreadCrumbHelper.AddContentBreadCrumbItems(BreadCrumb);

			TabStrip.Items.Add(new MenuItem {
				Text = Resources.TreeView,
				HRef = "~/admin/content/default.aspx",
				IsSelected = false
			});

			TabStrip.Items.Add(new MenuItem {
				Text = Resources.ListView,
				HRef = "~/admin/content/list.aspx",
				IsSelected = true
			});

			MenuItem detailsView;
			MenuItem summaryView;
			LanguageMode languageMode = LanguageMode.AllTranslations;
			bool? searchUnpublished = null;

			// Maps the mode letter to query filters and highlights its link. p sets
			// SearchUnPublished to false, u sets it to true, t uses LanguageMode.Always and l uses
			// NotTranslated. Anything else, including no mode, falls to g with AllTranslations.
			switch (_searchMode) {
				case "p":
					p.Attributes.Add("class", "selected");
					searchUnpublished = false;
					break;
				case "u":
					u.Attributes.Add("class", "selected");
					searchUnpublished = true;
					break;
				case "t":
					t.Attributes.Add("class", "selected");
					languageMode = LanguageMode.Always;
					break;
				case "l":
					l.Attributes.Add("class", "selected");
					languageMode = LanguageMode.NotTranslated;
					break;
				default:
					g.Attributes.Add("class", "selected");
					languageMode = LanguageMode.AllTranslations;
					break;
			}

			// The two translation filters are hidden on single-language sites.
			if (!Site.IsMultiLanguage) {
				t.Visible = false;
				l.Visible = false;
			}

			// Page index and size are taken from the pager controls already during Init.
			var query = new ContentQuery {
				LanguageID = Site.LanguageID,
				Text = _query,
				PageIndex = pagenumbers.PageIndex,
				PageSize = pagesizer.PageSize,
				SearchNonSearchable = null,
				SearchUnPublished = searchUnpublished,
				LanguageMode = languageMode,
				ContentSection = ContentSection.Content
			};

			// With no type chosen, FormContent is added with Inherit mode and the type list is
			// inverted; otherwise only the requested type id is searched.
			if (string.IsNullOrEmpty(_contentType)) {
				query.ContentTypes.Add(typeof(FormContent).FullName);
				query.ContentTypeMode = ContentTypeMode.Inherit;
				query.InvertContentTypes = true;
			} else {
				query.ContentTypes.Add(_contentType);
			}

			Result = ContentService.Search(query);

			pagenumbers.List = Result;

			// The page-size selector is hidden when the search found nothing.
			pagesizer.Visible = Result.TotalItemCount > 0;

			// Each filter link keeps the phrase and type and changes only the s value.
			g.HRef = StringHelper.NamedFormat("~/admin/content/list.aspx?q={phrase}&s=g&ct={contentType}", new {phrase = Server.UrlEncode(_query), contentType = _contentType});
			p.HRef = StringHelper.NamedFormat("~/admin/content/list.aspx?q={phrase}&s=p&ct={contentType}", new {phrase = Server.UrlEncode(_query), contentType = _contentType});
			u.HRef = StringHelper.NamedFormat("~/admin/content/list.aspx?q={phrase}&s=u&ct={contentType}", new {phrase = Server.UrlEncode(_query), contentType = _contentType});
			t.HRef = StringHelper.NamedFormat("~/admin/content/list.aspx?q={phrase}&s=t&ct={contentType}", new {phrase = Server.UrlEncode(_query), contentType = _contentType});
			l.HRef = StringHelper.NamedFormat("~/admin/content/list.aspx?q={phrase}&s=l&ct={contentType}", new {phrase = Server.UrlEncode(_query), contentType = _contentType});

			// Picking a type reloads the page with the current phrase and mode, using the selected
			// option's value as ct.
			ctList.Attributes["onchange"] = "location.href = '?q=" + Server.UrlEncode(query.Text) + "&s=" + HttpUtility.JavaScriptStringEncode(_searchMode) + "&ct=' + this.options[this.selectedIndex].value";

			summaryView = new MenuItem {
				Text = "<span class=\"icon-24 view-summary\"></span>",
				Description = Resources.TeaserView,
				CssClass = "view",
				HRef = "~/admin/content/list.aspx?" + CollectionHelper.AsQueryString(CollectionHelper.Rebuild(Request.QueryString, "view", "teaser"))
			};

			detailsView = new MenuItem {
				Text = "<span class=\"icon-24 view-detail\"></span>",
				Description = Resources.DetailsView,
				CssClass = "view",
				HRef = "~/admin/content/list.aspx?" + CollectionHelper.AsQueryString(CollectionHelper.Rebuild(Request.QueryString, "view", "details"))
			};

			// The lightblue class goes on the icon of the view that is not active.
			if (_viewMode == "details") {
				detailsView.Text = "<span class=\"icon-24 view-detail\"></span>";
				summaryView.Text = "<span class=\"icon-24 lightblue view-summary\"></span>";
			} else {
				detailsView.Text = "<span class=\"icon-24 lightblue view-detail\"></span>";
				summaryView.Text = "<span class=\"icon-24 view-summary\"></span>";
			}

			TabStrip.Items.Add(detailsView);
			TabStrip.Items.Add(summaryView);

			// The first option has an empty value, so choosing it sends an empty ct and OnInit
			// takes the no-type branch.
			ctList.Items.Add(new ListItem(Resources.AllContentTypes, ""));

			// Form types and their subclasses are left out, matching the default exclusion in the
			// query above.
			foreach (ContentType ct in ContentTypeService.Get(ContentSection.Content).Where(x => !typeof(FormContent).IsAssignableFrom(x.Type))) {
				var i = new ListItem(ct.DisplayName, ct.ID);

				if (_contentType == ct.ID) {
					i.Selected = true;
				}

				ctList.Items.Add(i);
			}
		}

		protected string GetStatusClass(Content item) {
			return string.Empty;
		}

		protected string GetUrl(Content item) {
			return ContentHelper.Url(item, true, true, true, null);
		}

		/// <summary>
		/// Requires Edit permission. A locked item stays editable only by the user who locked it,
		/// with a non-null lock owner, or by an admin.
		/// </summary>
		protected bool HasEdit(Content item) {
			if (PermissionService.HasPermission(EntityType.Content, item.ID, AccessMask.Edit)) {
				if (item.IsLocked) {
					return (item.LockedByID == User.ID && item.LockedByID != null) || User.IsAdmin;
				}

				return true;
			}

			return false;
		}

		protected bool HasDelete(Content item) {
			return PermissionService.HasPermission(EntityType.Content, item.ID, AccessMask.Delete);
		}

		/// <summary>
		/// Uses the first status attribute as the class and adds "selected" when the item is the
		/// context content. A status "x" on the current item gives ` class="x selected"`; an empty
		/// result adds no attribute.
		/// </summary>
		protected string GetCss(Content item) {
			var css = ContentHelper.GetStatusAttributes(item, Site.LanguageID)[0];

			if (Content != null && Content.ID == item.ID) {
				if (!string.IsNullOrEmpty(css)) {
					css += " ";
				}

				css += "selected";
			}

			if (!string.IsNullOrEmpty(css)) {
				return " class=\"" + css + "\"";
			}

			return string.Empty;
		}

		/// <summary>
		/// Uses the second status attribute as a title attribute, or adds nothing when it is empty.
		/// </summary>
		protected string GetTitle(Content item) {
			var title = ContentHelper.GetStatusAttributes(item, Site.LanguageID)[1];

			if (!string.IsNullOrEmpty(title)) {
				return " title=\"" + title + "\"";
			}

			return string.Empty;
		}
	}
}
