/*
 * Drives a popup in which an editor picks a page, a folder or a site root, and hands the choice
 * back to the opener window through script. OnInit first checks the query string. When the site,
 * language or content id is missing or does not fit together, it redirects to a corrected URL. It
 * then builds the tab strip and the site menu, and may redirect once to the position saved in a
 * cookie. OnLoad runs one ContentQuery, either a text search or a listing under the selected item,
 * feeds the paged result to both pager pairs and rewrites the cookie. Every link is built by
 * ToQueryString from Params, so the picker options carry over between requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Core.Search;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;

namespace Sysazo.Lemoon.Admin.Popups
{
    public class ContentField : PageBase
    {
        /// <summary>
        /// Each picker mode has its own cookie, so the page picker and the folder picker remember
        /// their last positions separately.
        /// </summary>
        private const string RememberPageCookie = "Sysazo.Lemoon.Admin.Popups.ContentField";
        private const string RememberFolderCookie = "Sysazo.Lemoon.Admin.Popups.FolderField";

        protected Menu sitemenu;
        protected PageNumbers pagenumbers;
        protected PageSizer pagesizer;
        protected TreeView tree;
        protected PageNumbers pagenumbers2;
        protected PageSizer pagesizer2;

        private string CookieName
        {
            get { return IsFolderPicker ? RememberFolderCookie : RememberPageCookie; }
        }

        /// <summary>
        /// A non-empty q always wins over the tab parameter. For example, ?tab=tree&amp;q=news
        /// gives "result". Without q, a missing tab means "tree".
        /// </summary>
        protected string Tab
        {
            get
            {
                if (!string.IsNullOrEmpty(Query))
                {
                    return "result";
                }
                return Request.QueryString["tab"] ?? "tree";
            }
        }

        protected string Query
        {
            get { return Request.QueryString["q"]; }
        }

        protected bool IsFolderPicker
        {
            get { return Request.QueryString["isfolder"] == "1"; }
        }

        protected bool IsMultiPicker
        {
            get { return Request.QueryString["ismulti"] == "1"; }
        }

        protected bool IsSitePicker
        {
            get { return Request.QueryString["issite"] == "1"; }
        }

        private Site _selectedSite;
        /// <summary>
        /// The "site" parameter holds a language ID and is looked up by language. A value that does
        /// not parse, or that equals the shared ID, leaves this null, which makes OnInit redirect.
        /// Only a found site is cached.
        /// </summary>
        protected Site SelectedSite
        {
            get
            {
                if (_selectedSite == null && Request.QueryString["site"] != null)
                {
                    int languageID = 0;
                    if (int.TryParse(Request.QueryString["site"], out languageID) && languageID != SiteService.SharedID)
                    {
                        _selectedSite = SiteService.Get(languageID);
                    }
                }
                return _selectedSite;
            }
        }

        private Content _selectedContent;
        /// <summary>
        /// When both the base page's Content and a site are known, the same content ID is loaded
        /// again in the selected site's language. Otherwise Content is used as it is. A null result
        /// is not cached.
        /// </summary>
        protected Content SelectedContent
        {
            get
            {
                if (_selectedContent == null)
                {
                    if (Content != null && SelectedSite != null)
                        _selectedContent = ContentService.Get(Content.ID, SelectedSite.LanguageID);
                    else
                        _selectedContent = Content;
                }
                return _selectedContent;
            }
        }

        /// <summary>
        /// Read from "lid". The value is 0 when the parameter is absent or not an integer.
        /// </summary>
        protected int LanguageID
        {
            get
            {
                var languageID = 0;
                int.TryParse(Request.QueryString["lid"], out languageID);
                return languageID;
            }
        }

        /// <summary>
        /// When true, OnLoad queries the shared site instead of SelectedSite.
        /// </summary>
        protected bool IsShared
        {
            get { return LanguageID == SiteService.SharedID; }
        }

        /// <summary>
        /// Copies every query parameter except q, p and ps, and skips null or empty keys. Links
        /// built from this list therefore drop the search text and those two values while keeping
        /// flags such as isfolder and ismulti.
        /// </summary>
        protected IEnumerable<KeyValuePair<string, string>> Params
        {
            get
            {
                var list = new List<KeyValuePair<string, string>>();
                foreach (string key in Request.QueryString.AllKeys)
                {
                    if (!string.IsNullOrEmpty(key) && key != "q" && key != "p" && key != "ps")
                    {
                        list.Add(new KeyValuePair<string, string>(key, Request.QueryString[key]));
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Set to the same resource string as Heading in OnInit.
        /// </summary>
        protected string LinkToLabel;

        protected PagedList<Content> Result { get; set; }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Redirects in four cases: no usable site; an id was given but resolved to no content;
            // the content belongs to a non-shared site other than the selected one; or a positive
            // lid disagrees with the selected site's language.
            if (SelectedSite == null || (SelectedContent == null && Request.QueryString["id"] != null)
                || (SelectedContent != null && SelectedContent.Site.ID != SiteService.SharedID && SelectedContent.Site.ID != SelectedSite.ID)
                || (LanguageID > 0 && SelectedSite.LanguageID != LanguageID))
            {
                // Without a selected site, the current admin Site is used as the reference for the
                // corrected URL.
                var refSite = SelectedSite ?? Site;
                // A site parameter equal to the shared ID is refused by SelectedSite, so here the
                // site is replaced with the reference site's language. Without resolved content,
                // id is dropped and lid is set to the shared ID. With resolved content, only site
                // is replaced and id and lid are kept.
                if (Request.QueryString["site"] == SiteService.SharedID.ToString())
                {
                    if (SelectedContent == null)
                        Response.Redirect("contentfield.aspx?" + this.ToQueryString(
                            Params.Where(x => x.Key != "site" && x.Key != "lid" && x.Key != "id"),
                            "site", refSite.LanguageID, "lid", SiteService.SharedID),
                            true);
                    else
                        Response.Redirect("contentfield.aspx?" + this.ToQueryString(Params.Where(x => x.Key != "site"),
                            "site", refSite.LanguageID),
                            true);
                }
                else
                {
                    // Any other mismatch drops site, lid and id and points both site and lid at
                    // the reference site's language, which opens that site's root. Passing true to
                    // Redirect ends the request, so nothing below runs.
                    Response.Redirect("contentfield.aspx?" + this.ToQueryString(
                        Params.Where(x => x.Key != "site" && x.Key != "lid" && x.Key != "id"),
                        "site", refSite.LanguageID, "lid", refSite.LanguageID), 
                        true);
                }
            }

            if (IsFolderPicker)
                LinkToLabel = Heading = Resources.LinkToFolder;
            else
                LinkToLabel = Heading = Resources.LinkToPage;

            // The tree tab links back to the selected content by id, or to the site root by lid.
            // Tab, id and lid are removed first so they are not repeated in the query string.
            TabStrip.Items.Add(new MenuItem
                {
                    Text = Resources.TreeView,
                    HRef = SelectedContent != null
                               ? "contentfield.aspx?" + this.ToQueryString(
                                    Params.Where(x => x.Key != "tab" && x.Key != "id" && x.Key != "lid"), "tab", "tree", "id", SelectedContent.ID)
                               : "contentfield.aspx?" + this.ToQueryString(
                                    Params.Where(x => x.Key != "tab" && x.Key != "id" && x.Key != "lid"), "tab", "tree", "lid", SelectedSite.LanguageID),
                    IsSelected = Tab == "tree"
                });
            // The result tab only exists while searching and has no link.
            if (Tab == "result")
                TabStrip.Items.Add(new MenuItem
                {
                    Text = Resources.SearchResult,
                    IsSelected = true
                });
           
            // The menu title is cut to 15 characters. The entries below are cut to 20.
            sitemenu.Text = string.Format("{0} [{1}]", StringHelper.Ellipsis(SelectedSite.SystemName, 15),
                                          SelectedSite.LanguageCode);
            // Lists every other site except the shared one. Switching keeps every other parameter,
            // including id, which SelectedContent then reloads in the new language.
            foreach (Site site in SiteService.GetAll())
            {
                if (site.LanguageID != SelectedSite.LanguageID && site.ID != SiteService.SharedID)
                {
                    sitemenu.Controls.Add(new MenuItem
                        {
                            Text = string.Format("{0} [{1}]", StringHelper.Ellipsis(site.SystemName, 20),
                                                 site.LanguageCode),
                            HRef = "contentfield.aspx?" + this.ToQueryString(
                                        Params.Where(x => x.Key != "site"),
                                        "site", site.LanguageID)
                        });
                }
            }

            // Restores the remembered position only when no content is selected. The "redirected"
            // flag added to the URL stops this from redirecting again on the next request. A
            // missing ID or LanguageID is sent as 0.
            if (SelectedContent == null && Request.QueryString["redirected"] == null && Request.Cookies[CookieName] != null)
            {
                var contentRef = new ContentRef {Key = Request.Cookies[CookieName].Value};
                if (contentRef.ID != null || contentRef.LanguageID != null)
                {
                    Response.Redirect("contentfield.aspx?" + this.ToQueryString(
                        Params.Where(x => x.Key != "site" && x.Key != "lid" && x.Key != "id"),
                        "site", contentRef.LanguageID ?? 0, "id", contentRef.ID ?? 0, "redirected", 1), 
                        true);
                }
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            
            var query = new ContentQuery();
            // The shared site is chosen when lid is the shared ID.
            var site = IsShared ? SiteService.GetShared() : SelectedSite;
            query.LanguageID = site.LanguageID;
            query.LanguageMode = LanguageMode.Fallback;
            query.SearchNonSearchable = null;
            query.SearchUnPublished = null;
            // Paging is read from the first pager pair only. The second pair only mirrors the
            // result.
            query.PageIndex = pagenumbers.PageIndex;
            query.PageSize = pagesizer.PageSize;

            if (Tab == "result")
            {
                query.Text = Query;
                // The folder picker searches the file archive section. The page picker searches
                // the content section.
                query.ContentSection = IsFolderPicker ? ContentSection.FileArchive : ContentSection.Content;
                // A trailing wildcard is added once. For example, "news" becomes "news*" and
                // "news*" stays the same.
                if (!query.Text.EndsWith("*"))
                    query.Text = query.Text + "*";

                Result = ContentService.Search(query);
            }
            else
            {
                tree.LanguageID = SelectedSite.LanguageID;
                // These URLs keep {id} and {languageid} as literal placeholders rather than
                // values.
                tree.RootPath = "contentfield.aspx?" + this.ToQueryString(
                    Params.Where(
                        x =>
                        x.Key != "site" && x.Key != "id" && x.Key != "lid"), "site", SelectedSite.LanguageID) + "&id={id}";
                tree.RootPathForSite = "contentfield.aspx?" + this.ToQueryString(
                    Params.Where(
                        x =>
                        x.Key != "site" && x.Key != "lid" && x.Key != "id"), "site", SelectedSite.LanguageID) + "&lid={languageid}";
                tree.IsFileArchive = IsFolderPicker;
                if (SelectedContent != null)
                {
                    tree.SelectedID = SelectedContent.ID;
                }
                
                query.ContentSection = IsFolderPicker ? ContentSection.FileArchive : ContentSection.Content;
                query.DisplayInMenu = DisplayInMenu.ShowAlways;
                query.InvertDisplayInMenu = true;
       
                // Without selected content, the query lists top-level items (MaxDepth 0) in the
                // site's order. Otherwise it lists only the direct children of the selection
                // (MinDepth and MaxDepth both 1) in the parent's order.
                if (SelectedContent == null)
                {
                    query.MaxDepth = 0;
                    query.LanguageID = site.LanguageID;
                    query.OrderBy.Add(site.OrderBy);
                }
                else
                {
                    query.ParentID = SelectedContent.ID;
                    query.LanguageID = site.LanguageID;
                    query.MinDepth = 1;
                    query.MaxDepth = 1;
                    query.OrderBy.Add(SelectedContent.OrderBy);
                }
                
                Result = ContentService.Search(query);
            }

            // Both pagers share one result. The page sizers are hidden when the result is empty.
            pagenumbers.List = pagenumbers2.List = Result;
            pagesizer.Visible = pagesizer2.Visible = Result.TotalItemCount > 0;
        
            // The cookie lasts one year. It holds the selected content's ContentRef key, or "/"
            // plus lid for a site root. If neither applies, no value is assigned. OnInit reads it
            // back through ContentRef.Key.
            var cookie = new HttpCookie(CookieName);
            cookie.Expires = DateTime.Now.AddYears(1);
            if (SelectedContent != null)
            {
                var contentRef = new ContentRef {ID = SelectedContent.ID, LanguageID = SelectedContent.LanguageID};
                cookie.Value = contentRef.Key;
            }
            else if (Request.QueryString["lid"] != null)
            {
                cookie.Value = "/" + Request.QueryString["lid"];
            }

            // Add is used when the request carried no such cookie, and Set is used otherwise.
            if (Request.Cookies[CookieName] == null)
            {
                Response.Cookies.Add(cookie);
            }
            else
            {
                Response.Cookies.Set(cookie);
            }
        }

        /// <summary>
        /// The extra arguments are read as alternating name and value, converted with ToString and
        /// appended after the parameters. Each name and value is URL-encoded and the pairs are
        /// joined with "&amp;". For example, parameters [tab=tree] with ("site", 3) give
        /// "tab=tree&amp;site=3".
        /// </summary>
        protected string ToQueryString(IEnumerable<KeyValuePair<string, string>> parameters, params object[] extra)
        {
            var list = parameters.ToList();
            for (var i = 0; i < extra.Length; i = i + 2)
            {
                list.Add(new KeyValuePair<string, string>(extra[i].ToString(), extra[i + 1].ToString()));
            }
            return CollectionHelper.Join(list, "&", x => Server.UrlEncode(x.Key) + "=" + Server.UrlEncode(x.Value));
        }

        /// <summary>
        /// Uses the first status attribute for the selected site's language. When it is empty, no
        /// class attribute is written.
        /// </summary>
        protected string GetCss(Content item)
        {
            var css = ContentHelper.GetStatusAttributes(item, SelectedSite.LanguageID)[0];
            if (!string.IsNullOrEmpty(css))
            {
                return " class=\"" + css + "\"";
            }
            return string.Empty;
        }

        /// <summary>
        /// The value passed to the opener is the item's ContentRef key, and the title is escaped
        /// with JsSafe. In multi mode the value is added, a message shows for 1000 ms and the popup
        /// stays open. Otherwise the value is set and the window closes.
        /// </summary>
        protected string GetSelectScript(Content item)
        {
            var selectedValue = new ContentRef
                                    {
                                        ID = item.ID,
                                        LanguageID = item.LanguageID
                                    }.Key;
            var menuTitle = ContentHelper.MenuTitle(item);
            if (IsMultiPicker)
            {
                return
                    string.Format("window.opener.LemoonPicker.AddValue('{0}', '{1}', '{2}'); " +
                                  "Lemoon.ShowMessage('{0} {3}', 'info', 1000);", HtmlHelper.JsSafe(menuTitle),
                                  selectedValue, ContentHelper.Url(item, true), Resources.Selected);
            }
            return
                string.Format("window.opener.LemoonPicker.SetValue('{0}', '{1}', '{2}'); window.close();",
                              HtmlHelper.JsSafe(menuTitle), selectedValue, ContentHelper.Url(item, true));
        }

        /// <summary>
        /// A site root is passed as "/" plus its language ID, the same form the cookie stores for a
        /// root. Its URL argument is empty.
        /// </summary>
        protected string GetSelectScript(Site item)
        {
            if (IsMultiPicker)
            {
                return
                    string.Format("window.opener.LemoonPicker.AddValue('{0}', '/{1}', '{2}'); " +
                                  "Lemoon.ShowMessage('{0} {3}', 'info', 1000);", HtmlHelper.JsSafe(item.Title),
                                  item.LanguageID, string.Empty, Resources.Selected);
            }
            return
                string.Format("window.opener.LemoonPicker.SetValue('{0}', '/{1}', '{2}'); window.close();",
                              HtmlHelper.JsSafe(item.Title), item.LanguageID, string.Empty);
        }

        /// <summary>
        /// Loads the site for lid when lid differs from the selected site's language, for example
        /// when lid is the shared ID.
        /// </summary>
        protected Site GetSiteForSelectScript()
        {
            var site = SelectedSite;
            if (LanguageID != site.LanguageID)
            {
                site = SiteService.Get(LanguageID);
            }
            return site;
        }
    }
}
