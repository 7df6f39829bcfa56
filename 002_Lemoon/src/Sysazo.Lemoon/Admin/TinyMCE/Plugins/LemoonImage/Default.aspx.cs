/*
 * Drives the TinyMCE image/file dialog, reading all of its state from the query string. OnInit
 * first redirects until the site, lid and id parameters agree with the selected file and the
 * active tab. It then builds the tab strip, the site menu and the view toggles, and registers a
 * LemoonCrop script object whose ratio, size and crop offsets come from the src URL. OnLoad runs a
 * content query for the active tab: search hits, a folder's children, or the default upload
 * folder. Upload_Click stores the posted file and redirects back with src set to it, and every
 * link is built by ToQueryString from Params.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;
using System.Web;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Core;
using Sysazo.Core.Helpers;
using Sysazo.Core.Collections;
using Sysazo.Core.Model;
using Sysazo.Core.Search;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Modules.CoreModule;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using File=System.IO.File;
using Path=System.IO.Path;

namespace Sysazo.Lemoon.Admin.TinyMCE.Plugins.LemoonImage
{
    public partial class Default : PageBase
    {
        /// <summary>
        /// Pixel height of the crop preview. Only images taller than this get a ratio other than 1.
        /// </summary>
        protected int _cropThumbHeight = 180;
        private Site _selectedSite;
        private Document _selectedContent;
        /// <summary>
        /// Set in OnInit as image height divided by _cropThumbHeight, or 1.0 when the image fits.
        /// Written into LemoonCrop.Ratio.
        /// </summary>
        private double _ratio;
        /// <summary>
        /// Set to true when there is no selected file, when it is not an Image, or when either of
        /// its dimensions is missing.
        /// </summary>
        protected bool _hideCrop;

        #region [ Properties ]

        protected string Tab
        {
            get
            {
                // A non-empty q forces the result tab whatever the tab parameter says.
                if (!string.IsNullOrEmpty(Query))
                    return "result";
                return Request.QueryString["tab"] ?? "props";
            }
        }

        protected string Action
        {
            get { return Request.QueryString["action"] ?? "insert"; }
        }

        protected string View
        {
            // Without a view parameter, falls back to the preference stored by PageHelper. The
            // setter only persists that preference and does not change the query string.
            get { return Request.QueryString["view"] ?? PageHelper.GetFilesView(); }
            set { PageHelper.SetFilesView(value); }
        }

        protected string Query
        {
            get { return Request.QueryString["q"]; }
        }

        protected string Src
        {
            get { return Request.QueryString["src"]; }
        }

        protected string Alt
        {
            get { return Request.QueryString["alt"]; }
        }

        protected string Class
        {
            get
            {
                // Returns the class list without its align- tokens. For example, "photo align-left
                // big" gives "photo big".
                if (Request.QueryString["class"] != null && Request.QueryString["class"].Contains("align-"))
                {
                    string[] list = Request.QueryString["class"].Split(' ');

                    return CollectionHelper.Join((from x in list
                                                  where x.StartsWith("align-") == false
                                                  select x).ToList(), " ", x => x);
                }

                return Request.QueryString["class"];
            }
        }

        protected string Align
        {
            get
            {
                // Returns the first token starting with align-. It can be null when "align-" only
                // occurs inside a token. A missing class parameter yields "align-none".
                if (Request.QueryString["class"] != null && Request.QueryString["class"].Contains("align-"))
                {
                    List<string> list = Request.QueryString["class"].Split(' ').ToList<string>();

                    return (from x in list
                            where x.StartsWith("align-")
                            select x).FirstOrDefault<string>();
                }

                return "align-none";
            }
        }

        protected string Width
        {
            get
            {
                // Returns null when the requested width equals the image's own width, so only a
                // differing size is kept. With an 800px image, width=800 gives null and width=400
                // gives "400".
                int? width = GetWidth(SelectedContent);
                if (width != null && width.ToString() == Request.QueryString["width"])
                    return null;
                return Request.QueryString["width"];
            }
        }

        protected string Height
        {
            get
            {
                int? height = GetHeight(SelectedContent);
                if (height != null && height.ToString() == Request.QueryString["height"])
                    return null;
                return Request.QueryString["height"];
            }
        }

        protected Site SelectedSite
        {
            get
            {
                int id = 0;
                // The value this page writes into the site parameter is a language ID, and that
                // number is passed to SiteService.Get. A missing or unparsable value leaves the
                // site null.
                if (_selectedSite == null && Request.QueryString["site"] != null)
                    if (int.TryParse(Request.QueryString["site"], out id))
                        _selectedSite = SiteService.Get(id);
                return _selectedSite;
            }
        }

        protected Document SelectedContent
        {
            get
            {
                // Resolves src to a Document. A non-document or unknown URL yields null, and
                // because only non-null results are cached, the lookup is tried again on each
                // access.
                if (_selectedContent == null && Src != null)
                    _selectedContent = RouteHelper.GetByUrlInternal(Src) as Document;
                return _selectedContent;
            }
        }
        
        protected string FileType
        {
            get
            {
                if (FileHelper.IsImage(SelectedContent))
                    return "image";
                else if(FileHelper.IsVideo(SelectedContent))
                    return "video";
                // Empty string when the file is neither image nor video, including when no file is
                // selected.
                return "";
            }
        }

        protected int LanguageID
        {
            get
            {
                int id = 0;
                // A missing or unparsable lid gives 0, which never counts as a filter in OnInit.
                int.TryParse(Request.QueryString["lid"], out id);
                return id;
            }
        }

        protected bool IsShared
        {
            get { return LanguageID == SiteService.SharedID; }
        }

        protected IEnumerable<KeyValuePair<string, string>> Params
        {
            get
            {
                List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();
                // Every link on the page starts from these pairs. Search text and paging (q, p,
                // ps) are dropped, so callers re-add q where it must survive.
                foreach (string key in Request.QueryString.AllKeys)
                    if (key != "q" && key != "p" && key != "ps")
                        parameters.Add(new KeyValuePair<string, string>(key, Request.QueryString[key]));
                return parameters;
            }
        }

        protected PagedList<Document> Files { get; set; }

        #endregion

        #region [ Event Handlers ]

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // force site to selected content for file & site tabs
            if (Src != null && SelectedSite == null)
            {
                // The slug is the text after the last '/' in src.
                Content current = ContentService.GetBySlug(StringHelper.RightAfterLast(Src, "/"));
                // When the file is not flagged ShowAlways, the last entry of its Ancestors that
                // carries that flag is used instead.
                if (current != null && current.DisplayInMenu.Has(DisplayInMenu.ShowAlways) == false)
                {
                    current = current.Ancestors.LastOrDefault(x => x.DisplayInMenu.Has(DisplayInMenu.ShowAlways));
                }
                if (current != null)
                    Response.Redirect("default.aspx?" + ToQueryString(Params.Where(x => x.Key != "site" && x.Key != "lid" && x.Key != "id"), "site", current.LanguageID, "id", current.ID), true);
            }

            // force site to default site on some tabs
            if (SelectedSite == null
                || (Content == null && Request.QueryString["id"] != null)
                || (Content != null && Content.Site.ID != SiteService.SharedID && Content.Site.ID != SelectedSite.ID)
                || (Content != null && Content.ContentType.Section != ContentSection.Content && Tab == "site")
                || (Content != null && Content.ContentType.Section == ContentSection.Content && Tab == "files")
                || (LanguageID > 0 && SelectedSite.LanguageID != LanguageID))
            {
                // Redirect cases: no site; an id that did not resolve to Content; content in
                // another, non-shared site; non-content on the site tab or content on the files
                // tab; or a lid that disagrees with the site. The id is dropped and site and lid
                // are reset from the selected site, or from the base page's Site.
                Site site = SelectedSite ?? Site;
                Response.Redirect("default.aspx?" + ToQueryString(Params.Where(x => x.Key != "site" && x.Key != "lid" && x.Key != "id"), "site", site.LanguageID, "lid", site.LanguageID), true);
            }

            // tabs
            Heading = Resources.InsertFile;
            // Each tab link keeps the current folder through id when one is selected, and
            // otherwise points at the site root through lid.
            TabStrip.Items.Add(new MenuItem { Text = Resources.Properties, HRef = Content != null ? "default.aspx?" + ToQueryString(Params.Where(x => x.Key != "tab" && x.Key != "id" && x.Key != "lid"), "tab", "props", "id", Content.ID) : "default.aspx?" + ToQueryString(Params.Where(x => x.Key != "tab" && x.Key != "id" && x.Key != "lid"), "tab", "props", "lid", SelectedSite.LanguageID), IsSelected = Tab == "props" });
            TabStrip.Items.Add(new MenuItem { Text = Resources.Browse, HRef = Content != null ? "default.aspx?" + ToQueryString(Params.Where(x => x.Key != "tab" && x.Key != "id" && x.Key != "lid"), "tab", "browse", "id", Content.ID) : "default.aspx?" + ToQueryString(Params.Where(x => x.Key != "tab" && x.Key != "id" && x.Key != "lid"), "tab", "browse", "lid", SelectedSite.LanguageID), IsSelected = Tab == "browse" });
            TabStrip.Items.Add(new MenuItem { Text = Resources.Upload, HRef = Content != null ? "default.aspx?" + ToQueryString(Params.Where(x => x.Key != "tab" && x.Key != "id" && x.Key != "lid"), "tab", "upload", "id", Content.ID) : "default.aspx?" + ToQueryString(Params.Where(x => x.Key != "tab" && x.Key != "id" && x.Key != "lid"), "tab", "upload", "lid", SelectedSite.LanguageID), IsSelected = Tab == "upload" });
            // The result tab appears only while searching and has no link.
            if (Tab == "result")
                TabStrip.Items.Add(new MenuItem { Text = Resources.SearchResult, IsSelected = true });

            // menus
            sitemenu.Text = string.Format("{0} [{1}]", StringHelper.Ellipsis(SelectedSite.SystemName, 15), SelectedSite.LanguageCode);
            foreach (Site site in SiteService.GetAll())
            {
                // Lists every other site except the shared one and the current language. Its links
                // change only the site parameter.
                if (site.LanguageID != SelectedSite.LanguageID && site.ID != SiteService.SharedID)
                    sitemenu.Controls.Add(new MenuItem { Text = string.Format("{0} [{1}]", StringHelper.Ellipsis(site.SystemName, 20), site.LanguageCode), HRef = "default.aspx?" + ToQueryString(Params.Where(x => x.Key != "site"), "site", site.LanguageID) });
            }
            if (Tab == "browse" || Tab == "result")
            {
                // An explicit view parameter is also saved as the preference for later visits.
                if (!string.IsNullOrEmpty(Request.QueryString["view"]))
                    View = Request.QueryString["view"];
                // The active view's icon is grey and the other is lightblue. q is added back
                // because Params drops it.
                TabStrip.Items.Add(new MenuItem { Text = string.Format("<span class=\"icon-24 {0} view-detail\"></span>", View == "details" ? "grey" : "lightblue"), Description = Resources.DetailsView, HRef = Query != null ? "default.aspx?" + ToQueryString(Params.Where(x => x.Key != "view"), "view", "details", "q", Query) : "default.aspx?" + ToQueryString(Params.Where(x => x.Key != "view"), "view", "details"), CssClass = "view" });
                TabStrip.Items.Add(new MenuItem { Text = string.Format("<span class=\"icon-24 {0} view-thumbs\"></span>", View != "details" ? "grey" : "lightblue"), Description = Resources.ThumbnailView, HRef = Query != null ? "default.aspx?" + ToQueryString(Params.Where(x => x.Key != "view"), "view", "thumbs", "q", Query) : "default.aspx?" + ToQueryString(Params.Where(x => x.Key != "view"), "view", "thumbs"), CssClass = "view" });
            }

            // insert model
            
            Content content = SelectedContent;
            if (content != null)
            {
                double imageHeight = 0;

                // Cropping needs an Image with both dimensions known; otherwise imageHeight stays
                // 0 and the ratio becomes 1.0.
                if (content is Image)
                {
                    if (((Image)content).Height == null || ((Image)content).Width == null)
                    {
                        _hideCrop = true;
                    } else {
                        imageHeight = Convert.ToDouble(((Image)content).Height);
                    }
                }
                else
                {
                    _hideCrop = true;
                    imageHeight = 0;
                }

                double thumbHeight = Convert.ToDouble(_cropThumbHeight);

                // Example: a 900px-high image gives 900 / 180 = 5, while a 120px-high image gives
                // 1.0.
                if (imageHeight <= thumbHeight)
                {
                    _ratio = 1.0;
                }
                else
                {
                    _ratio = imageHeight / thumbHeight;
                }

                string url = Request.QueryString["src"];
                string cropX = "0";
                string cropY = "0";
                // Matches a "/AxB-CxD/" segment, where the first pair is read as the crop offset.
                // "/40x25-300x200/" gives X=40 and Y=25. This pattern always has five groups when
                // it matches.
                Regex r = new Regex(@"\/([0-9]*)x([0-9]*)-([0-9]*)x([0-9]*)\/");
                if (!string.IsNullOrEmpty(url) && r.IsMatch(url))
                {
                    Match m = r.Match(url);

                    if (m.Groups.Count == 5)
                    {
                        cropX = m.Groups[1].Value;
                        cropY = m.Groups[2].Value;
                    }
                }

                string imgWidth = "0";
                string imgHeight = "0";
                // Needs a lone "/WxH/" segment with slashes on both sides, so a crop segment such
                // as "/40x25-300x200/" does not match. In that case Width and Height stay 0;
                // "/300x200/" gives 300 and 200.
                r = new Regex(@"\/([0-9]*)x([0-9]*)\/");
                if (!string.IsNullOrEmpty(url) && r.IsMatch(url))
                {
                    Match m = r.Match(url);

                    if (m.Groups.Count == 3)
                    {
                        imgWidth = m.Groups[1].Value;
                        imgHeight = m.Groups[2].Value;
                    }
                }

                // The captured digits are inserted unquoted into a JavaScript object literal.
                StringBuilder cropModel = new StringBuilder();
                cropModel.Append("var LemoonCrop = {\n");
                cropModel.AppendFormat("Ratio:{0}, ", _ratio.ConvertToString());
                cropModel.AppendFormat("Width:{0}, ", imgWidth);
                cropModel.AppendFormat("Height:{0}, ", imgHeight);
                cropModel.AppendFormat("X:{0}, ", cropX);
                cropModel.AppendFormat("Y:{0}", cropY);
                cropModel.Append("};");
                // Both branches register under the same key, so the page always carries exactly
                // one LemoonCrop object.
                ClientScript.RegisterClientScriptBlock(GetType(), "lemoon.crop", cropModel.ToString(), true);

            }
            else
            {
                // Zeros keep LemoonCrop defined for client script even when no file is selected.
                StringBuilder cropModel = new StringBuilder();
                cropModel.Append("var LemoonCrop = {\n");
                cropModel.Append("Ratio:0, ");
                cropModel.Append("Width:0, ");
                cropModel.Append("Height:0, ");
                cropModel.Append("X:0, ");
                cropModel.Append("Y:0");
                cropModel.Append("};");
                ClientScript.RegisterClientScriptBlock(GetType(), "lemoon.crop", cropModel.ToString(), true);

                _hideCrop = true;
            }
            
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // get files for 
            ContentQuery query = new ContentQuery();
            // When lid is the shared ID, the shared site is queried instead of SelectedSite.
            Site site = IsShared ? SiteService.GetShared() : SelectedSite;
            query.LanguageID = site.LanguageID;
            query.LanguageMode = LanguageMode.Fallback;
            query.SearchNonSearchable = null;
            query.SearchUnPublished = null;
            // Paging always comes from the first pager pair, including on the result tab, which
            // binds its list to pagenumbers2.
            query.PageIndex = pagenumbers.PageIndex;
            query.PageSize = pagesizer.PageSize;
            query.ContentSection = ContentSection.Files;
            if (Tab == "result")
            {
                query.Text = Query;
                PagedList<Content> files = ContentService.Search(query);
                // Every hit is cast to Document. The total comes from query.Count as filled by
                // Search, with 0 when it was not set.
                Files = new PagedList<Document>(files.Cast<Document>().ToList(), query.PageIndex, query.PageSize, query.Count ?? 0);
                pagenumbers2.List = Files;
                pagesizer2.Visible = Files.TotalItemCount > 0;
            }
            else if (Tab == "browse")
            {
                tree.LanguageID = SelectedSite.LanguageID;
                // The tree fills the {id} and {languageid} placeholders when it renders each node
                // link.
                tree.RootPath = "default.aspx?" + ToQueryString(Params.Where(x => x.Key != "site" && x.Key != "id" && x.Key != "lid"), "site", SelectedSite.LanguageID) + "&id={id}";
                tree.RootPathForSite = "default.aspx?" + ToQueryString(Params.Where(x => x.Key != "site" && x.Key != "lid" && x.Key != "id"), "site", SelectedSite.LanguageID) + "&lid={languageid}";
                tree.IsFileArchive = true;
                if (Content != null)
                    tree.SelectedID = Content.ID;
                // With no folder selected, the query lists only the site's top level (MaxDepth 0),
                // ordered by the site's order. With a folder, it lists only that folder's direct
                // children, ordered by the folder's order. A shared folder keeps its own language.
                if (Content == null)
                {
                    query.MaxDepth = 0;
                    query.LanguageID = site.LanguageID;
                    query.OrderBy.Add(site.OrderBy);
                }
                else
                {
                    query.ParentID = Content.ID;
                    query.LanguageID = Content.LanguageID == SiteService.SharedID ? Content.LanguageID : site.LanguageID; 
                    query.MinDepth = 1;
                    query.MaxDepth = 1;
                    query.OrderBy.Add(Content.OrderBy);
                }
                PagedList<Content> files = ContentService.Search(query);
                Files = new PagedList<Document>(files.Cast<Document>().ToList(), query.PageIndex, query.PageSize, query.Count ?? 0);
                pagenumbers.List = Files;
                pagesizer.Visible = Files.TotalItemCount > 0;
            }
            else if (Tab == "upload" && !Page.IsPostBack && SelectedSite != null)
            {
                // Only on the first GET is the upload target preset from the site's
                // "_lemoon_defaultuploadfolder" metadata. This stops it from overwriting the
                // user's choice on postback.
                var settings = SelectedSite.MetaData.Get<ContentRef>("_lemoon_defaultuploadfolder");

                if (settings != null && settings.Value != null)
                {
                    destination.Value = settings;
                }
            }
            
        }

        #endregion

        #region [ Methods ]

        /// <summary>
        /// Does nothing unless validation passes and a non-empty file was posted.
        /// </summary>
        public void Upload_Click(object sender, EventArgs e)
        {
            if (Page.IsValid && file.PostedFile != null && file.PostedFile.ContentLength != 0)
            {
                HttpPostedFile uploadedFile = file.PostedFile;
                string filename = Path.GetFileName(uploadedFile.FileName);
                // The document type is chosen from the file's extension.
                Document d = ContentService.ResolveBinaryContent(FileHelper.GetExtension(filename));
                d.Title = filename;
                d.Description = description.Value;
                d.Stream = uploadedFile.InputStream;

                // two options (if one is specified but the other not the one with value will be used)
                if (destination.SiteValue != null && destination.SiteValue.LanguageID != null)
                {
                    // Choosing a site places the file at that site's root in its language.
                    d.ParentID = null;
                    d.LanguageID = destination.SiteValue.LanguageID.Value;
                }
                else
                {
                    // When no folder is chosen either, ParentID and LanguageID keep whatever
                    // ResolveBinaryContent set.
                    Content parent = destination.Value.Value;
                    if (parent != null)
                    {
                        d.LanguageID = parent.LanguageID;
                        d.ParentID = parent.ID;
                    }
                }

                ContentService.Insert(d);
                // Dropping tab returns to the props tab, with src set to the new file. OnInit then
                // resolves it and redirects again to fill in site and id.
                Response.Redirect("default.aspx?" + ToQueryString(Params.Where(x => x.Key != "src" && x.Key != "tab"), "src", d.Url()));
            }
        }

        protected string GetThumb(Document item, int size)
        {
            return item.ThumbUrl(size, true);
        }

        /// <summary>
        /// Width is passed as 0 and the size argument is not used, so only height drives this
        /// thumbnail.
        /// </summary>
        protected string GetThumb(Document item, int size, int height)
        {
            return item.ThumbUrl(0, height, true);
        }

        protected string GetLink(Document item)
        {
            return item.Url(false, false, true);
        }

        protected string GetThumbLink(Document item)
        {
            // Every "0x0" becomes "XxY-0x0", the segment shape the crop regex in OnInit reads back
            // once digits take the places of X and Y.
            return item.ThumbUrl(0, 0, true).Replace("0x0", "XxY-0x0");
        }

        /// <summary>
        /// Null for anything that is not an Image, and also when the Image has no width.
        /// </summary>
        protected int? GetWidth(Document item)
        {
            Image i = item as Image;
            if (i != null)
            {
                return i.Width;
            }
            return null;
        }

        protected int? GetHeight(Document item)
        {
            Image i = item as Image;
            if (i != null)
            {
                return i.Height;
            }
            return null;
        }

        /// <summary>
        /// The extra arguments are flat key/value pairs passed through ToString, so numbers work
        /// directly; an odd count throws. Existing keys are not replaced, so callers filter them
        /// out first. Example: pairs [tab=props] with "site", 3 give "tab=props&amp;site=3", with
        /// keys and values URL-encoded.
        /// </summary>
        protected string ToQueryString(IEnumerable<KeyValuePair<string, string>> parameters, params object[] extra)
        {
            List<KeyValuePair<string, string>> newParams = parameters.ToList();
            for (int i = 0; i < extra.Length; i += 2)
                newParams.Add(new KeyValuePair<string, string>(extra[i].ToString(), extra[i + 1].ToString()));
            return CollectionHelper.Join(newParams, "&", x => { return Server.UrlEncode(x.Key) + "=" + Server.UrlEncode(x.Value); });
        }

        #endregion
    }
}
