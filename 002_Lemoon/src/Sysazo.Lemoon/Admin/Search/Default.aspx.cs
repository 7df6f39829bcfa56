/*
 * Runs the admin search page and shows content and file hits in two repeaters. OnInit reads three
 * query values: q is the phrase, s is the scope (l or missing means the site's language, anything
 * else means all languages) and f is the filter (a or missing means both sections, p means pages,
 * f means files). From these it sets the private fields, marks the chosen links, rebuilds every
 * link and then searches. Each section runs through the three-argument Search, which handles the
 * id:, slug: and ct: prefixes and otherwise does a text search. The totals are stored before data
 * binding, because the header and footer handlers read them while the repeaters bind.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Search;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Web.UI;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Content = Sysazo.Core.Model.Content;
using PageBase = Sysazo.Lemoon.Web.UI.Admin.PageBase;


namespace Sysazo.Lemoon.Admin.Search
{
	public class Default : PageBase
	{
		/// <summary>
		/// In "all" mode each section shows at most this many rows. A single-section filter
		/// replaces the value with the pager's size.
		/// </summary>
		private int _pageSize = 5;
		private bool _pages;
		private bool _files;
		private string _filter;
		private bool _globalSearch;
		private string _query;
		/// <summary>
		/// These totals are set in Search before DataBind, because the ItemDataBound handlers read
		/// them for header counts and the "more" link.
		/// </summary>
		private int _pageCount;
		private int _fileCount;

		protected HtmlAnchor a;
		protected HtmlAnchor p;
		protected HtmlAnchor f;
		protected HtmlAnchor g;
		protected HtmlAnchor l;
		protected TextBox s;
		protected Repeater pages;
		protected Repeater files;
		protected PageNumbers pagenumbers;
		protected PageSizer pagesizer;

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			BreadCrumbHelper.AddContentBreadCrumbItems(BreadCrumb);
			Heading = Properties.Resources.SearchResult;

			// An empty phrase still renders the page and its links, but the search below is
			// skipped.
			_query = Server.UrlDecode(Request.QueryString["q"]);
			if (!string.IsNullOrEmpty(_query))
				s.Text = _query;

			// Only a missing value or "l" limits the search to Site.LanguageID, so any other s
			// value, not just "g", turns on global search.
			if (string.IsNullOrEmpty(Request.QueryString["s"]) ||
				Request.QueryString["s"] == "l")
			{
				_globalSearch = false;
				l.Attributes.Add("class", "selected");
			}
			else
			{
				_globalSearch = true;
				g.Attributes.Add("class", "selected");
			}

			// "All" mode searches both sections, keeps the default page size of 5 and never binds
			// the pager.
			if (string.IsNullOrEmpty(Request.QueryString["f"]) ||
				Request.QueryString["f"] == "a")
			{
				_pages = true;
				_files = true;
				_filter = "a";
				a.Attributes.Add("class", "selected");
			}
			else
			{
				_pageSize = pagesizer.PageSize;
				// The escaped value is matched against "p" and "f". Any other value leaves both
				// _pages and _files false, so Search binds neither repeater.
				_filter = Uri.EscapeDataString(Request.QueryString["f"]);
				switch (_filter)
				{
					case "p":
						_pages = true;
						p.Attributes.Add("class", "selected");
						break;
					case "f":
						_files = true;
						f.Attributes.Add("class", "selected");
						break;
				}
			}

			// This runs after the fields are set, because every link is built from _query, _filter
			// and _globalSearch.
			RenderFilterLinks();

			// Perform search only when there's a searchphrase
			if (!string.IsNullOrEmpty(_query))
				Search(pagenumbers.PageIndex, _query);
		}

		private void RenderFilterLinks()
		{
			// The a, p and f links keep the phrase and scope and change only the filter. The g and
			// l links further down keep the filter and change only the scope.
			a.HRef = StringHelper.NamedFormat("~/admin/search/?q={phrase}&f=a&s={global}",
												new
												{
													phrase = Server.UrlEncode(_query),
													global = (_globalSearch) ? "g" : "l"
												});

			p.HRef = StringHelper.NamedFormat("~/admin/search/?q={phrase}&f=p&s={global}",
												new
												{
													phrase = Server.UrlEncode(_query),
													global = (_globalSearch) ? "g" : "l"
												});

			f.HRef = StringHelper.NamedFormat("~/admin/search/?q={phrase}&f=f&s={global}",
												new
												{
													phrase = Server.UrlEncode(_query),
													global = (_globalSearch) ? "g" : "l"
												});

			g.HRef = StringHelper.NamedFormat("~/admin/search/?q={phrase}&f={filter}&s=g",
												new
												{
													phrase = Server.UrlEncode(_query),
													filter = _filter
												});

			l.HRef = StringHelper.NamedFormat("~/admin/search/?q={phrase}&f={filter}&s=l",
												new
												{
													phrase = Server.UrlEncode(_query),
													filter = _filter
												});

			// Pressing Enter sends the browser to the search URL with the typed text, the current
			// filter and the current scope. Returning false stops the keypress from posting the
			// form.
			s.Attributes["onkeydown"] = $"if (event.keyCode == 13) {{ window.location.href = '{ResolveUrl("~/admin/search/")}?q=' + encodeURIComponent($('#{s.ClientID}').val()) + '&f={_filter}&s={(_globalSearch ? "g" : "l")}'; return false; }}";
		}

		/// <summary>
		/// Both sections use the same page index from pagenumbers. Only one section is searched
		/// unless the filter is "all".
		/// </summary>
		private void Search(int pageIndex, string searchPhrase)
		{
			var query = new ContentQuery();
			PagedList<Content> searchResult;

			if (_pages)
			{
				searchResult = Search(pageIndex, searchPhrase, false);

				// This is stored before pages.DataBind() because the header template shows this
				// count, and the footer compares it with _pageSize.
				_pageCount = searchResult.TotalItemCount;

				// The pager and page sizer are attached only when one section is shown. In "all"
				// mode the footer's "more" link takes their place.
				if (_filter != "a")
				{
					pagenumbers.List = searchResult;
					pagesizer.Visible = (searchResult.TotalItemCount > 0);
				}

				pages.DataSource = searchResult;
				pages.DataBind();
			}

			if (_files)
			{
				searchResult = Search(pageIndex, searchPhrase, true);
				_fileCount = searchResult.TotalItemCount;
				if (_filter != "a")
				{
					pagenumbers.List = searchResult;
					pagesizer.Visible = (searchResult.TotalItemCount > 0);
				}
				files.DataSource = searchResult;
				files.DataBind();
			}
		}

		/// <summary>
		/// Prefixes are matched without regard to case. Split(':')[1] takes the text between the
		/// first and second colon, so "slug:a:b" looks up "a". The id: and slug: branches return at
		/// most one item, wrapped as a single page.
		/// </summary>
		private PagedList<Content> Search(int pageIndex, string searchPhrase, bool searchFiles)
		{
			var results = new List<Content>();
			Content content = null;

			if (string.IsNullOrEmpty(searchPhrase))
				return new PagedList<Content>(results, 0, 0, results.Count); // no results

			// #1 Search for content with specific ID
			if (searchPhrase.ToLower().StartsWith("id:"))
			{
				int contentID;
				// "id:42" loads content 42. A non-numeric value such as "id:x" falls through to an
				// empty result and never reaches the text search.
				if (Int32.TryParse(searchPhrase.Split(':')[1], out contentID))
				{
					content = ContentService.Get(contentID);

					if (content != null)
					{
						// A hit is kept only if its section matches the list being filled, so a
						// file found by ID appears only under files, and other content only under
						// pages.
						if ((searchFiles && content.ContentType.Section == ContentSection.Files) || (!searchFiles && content.ContentType.Section != ContentSection.Files))
							results.Add(content);
					}
				}
				return new PagedList<Content>(results, 0, 0, results.Count);
			}

			// #2 Search for content with specific slug
			if (searchPhrase.ToLower().StartsWith("slug:"))
			{
				var phrase = searchPhrase.Split(':')[1];

				if (!string.IsNullOrEmpty(phrase))
				{
					// Global scope looks the slug up in any language. Otherwise the lookup is
					// limited to the current site language.
					if (_globalSearch)
						content = ContentService.GetBySlug(phrase);
					else
						content = ContentService.GetBySlug(phrase, Site.LanguageID);


					if (content != null)
					{
						if ((searchFiles && content.ContentType.Section == ContentSection.Files) || (!searchFiles && content.ContentType.Section != ContentSection.Files))
							results.Add(content);
					}
				}
				return new PagedList<Content>(results, 0, 0, results.Count);
			}


			// #3 Search for content types
			if (searchPhrase.ToLower().StartsWith("ct:"))
			{
				var phrase = searchPhrase.Split(':')[1];
				var query = new ContentQuery();
				// A ct: search ignores the scope setting and always passes LanguageID as null. It
				// is paged with the same page index and page size as a text search.
				query.ContentSection = searchFiles ? ContentSection.Files : ContentSection.Content;
				query.ContentTypes.Add(phrase);
				query.LanguageID = null;
				query.PageIndex = pageIndex;
				query.PageSize = _pageSize;
				query.SearchNonSearchable = null;
				query.SearchUnPublished = null;

				return ContentService.Search(query);
			}

			var query1 = new ContentQuery();
			// Local scope passes the site's language ID, and global scope passes null.
			query1.LanguageID = (!_globalSearch ? (int?)Site.LanguageID : null);
			query1.ContentSection = (searchFiles ? ContentSection.Files : ContentSection.Content);
			query1.Text = searchPhrase;
			query1.PageIndex = pageIndex;
			query1.PageSize = _pageSize;
			query1.SearchNonSearchable = null;
			query1.SearchUnPublished = null;

			return ContentService.Search(query1);
		}

		/// <summary>
		/// The header writes the site label with _pageCount and shows the "nohits" row when the
		/// count is zero. Each data row goes to AddRow. The footer shows the "more" row only in
		/// "all" mode when there are more hits than rows shown. For example, 12 hits with a page
		/// size of 5 shows 5 rows plus the link.
		/// </summary>
		protected void Page_ItemDataBound(object sender, RepeaterItemEventArgs e)
		{
			if (e.Item.ItemType == ListItemType.Header)
			{
				((Localize)e.Item.FindControl("more")).Text = string.Format("{0} ({1})", Properties.Resources.Site, _pageCount);

				if (_pageCount == 0)
					((HtmlTableRow)e.Item.FindControl("nohits")).Visible = true;
				return;
			}

			if (e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.Item)
			{
				AddRow(e.Item.DataItem, (HtmlTableRow)e.Item.FindControl("row"));
				return;
			}
			if (e.Item.ItemType == ListItemType.Footer)
			{
				if (_pageCount > _pageSize && _filter == "a")
				{
					((HtmlTableRow)e.Item.FindControl("m")).Visible = true;
					((HtmlAnchor)e.Item.FindControl("l")).HRef = StringHelper.NamedFormat("~/admin/search/default.aspx?q={phrase}&f=p",
														new
														{
															phrase = Server.UrlEncode(_query)
														});
				}
			}
		}

		/// <summary>
		/// This mirrors Page_ItemDataBound, but uses _fileCount and links the "more" row to the
		/// files filter.
		/// </summary>
		protected void File_ItemDataBound(object sender, RepeaterItemEventArgs e)
		{
			if (e.Item.ItemType == ListItemType.Header)
			{
				((Localize)e.Item.FindControl("more")).Text = string.Format("{0} ({1})", Properties.Resources.Files, _fileCount);

				if (_fileCount == 0)
					((HtmlTableRow)e.Item.FindControl("nohits")).Visible = true;
				return;
			}

			if (e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.Item)
			{
				AddRow(e.Item.DataItem, (HtmlTableRow)e.Item.FindControl("row"));
				return;
			}
			if (e.Item.ItemType == ListItemType.Footer)
			{
				if (_fileCount > _pageSize && _filter == "a")
				{
					((HtmlTableRow)e.Item.FindControl("m")).Visible = true;
					((HtmlAnchor)e.Item.FindControl("l")).HRef = StringHelper.NamedFormat("~/admin/search/default.aspx?q={phrase}&f=f",
														new
														{
															phrase = Server.UrlEncode(_query)
														});
				}
			}
		}

		/// <summary>
		/// Items that are not Content add no cells. Each Content item gets four cells: its own link
		/// plus its teaser, its parent link, its creator's name, and the creation date as relative
		/// text with the full date in the tooltip.
		/// </summary>
		private void AddRow(object item, HtmlTableRow row)
		{
			if (item is Content)
			{
				HtmlTableCell cell;

				var content = (Content)item;

				cell = new HtmlTableCell();
				cell.InnerHtml = GetLink(content, false);
				if (content.Teaser != null)
					cell.InnerHtml += string.Format("<div>{0}</div>", content.Teaser);
				row.Cells.Add(cell);

				cell = new HtmlTableCell();
				cell.InnerHtml = GetLink(content, true);
				row.Cells.Add(cell);

				cell = new HtmlTableCell();
				cell.InnerHtml = content.CreatedBy.Name;
				row.Cells.Add(cell);

				cell = new HtmlTableCell();
				cell.InnerHtml = DateHelper.ToText(content.Created);
				cell.Attributes.Add("title", content.Created.ToString("g"));
				row.Cells.Add(cell);
			}
		}
		/// <summary>
		/// With parent false, the link goes to the content under its own menu title. With parent
		/// true, it goes to the parent's title, or, for top-level content that is not a Document,
		/// to the site's admin page under the site's system name.
		/// </summary>
		private string GetLink(Content content, bool parent)
		{
			if (parent && content.Parent == null && !(content is Document))
				return string.Format("<a href=\"{0}\">{1}</a>", ContentHelper.AdminUrl(content.Site), content.Site.SystemName);

			return string.Format("<a href=\"{0}\">{1}</a>",
									ContentHelper.AdminUrl(content),
									(parent && content.Parent != null) ? ContentHelper.MenuTitle(content.Parent) : ContentHelper.MenuTitle(content));
		}
	}
}
