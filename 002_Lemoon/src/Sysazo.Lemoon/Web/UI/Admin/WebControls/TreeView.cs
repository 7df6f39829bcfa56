/*
 * Renders a content or file-archive tree as nested ul/li markup on the server and wires the jQuery
 * treeview plugin to load branches asynchronously from the admin content API. OnLoad registers the
 * scripts and a startup call whose URL carries the language, root paths and archive flag. It also
 * fetches the TreeViewService that Render uses, so OnLoad must run before Render. Render picks one
 * source: one language's tree, the subtree under RootContentID, or the root of each site.
 * RenderSubTree then recurses through open nodes and leaves closed nodes with children as empty ul
 * placeholders.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Web;
using System.Web.UI;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Services;
using Sysazo.Lemoon.Web.UI.WebControls;
using log4net;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    public class TreeView : WebControlBase
    {
        #region Fields

        /// <summary>
        /// The logger is only consulted to decide whether to emit the render timing.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

        /// <summary>
        /// Assigned in OnLoad; Render uses it without a null check.
        /// </summary>
        private TreeViewService _menuService;

        /// <summary>
        /// Caches SelectedItem; the SelectedID setter clears it so a stale item is never returned.
        /// </summary>
        private Content _content;
        private int? _selectedId;
        
        #endregion

        #region Constructors

        public TreeView() { }

        #endregion

        #region Properties

        /// <summary>
        /// LanguageID 0 means no language; with RootContentID also null, the root of each site is
        /// rendered.
        /// </summary>
        public int LanguageID { get; set; }
        public int? RootContentID { get; set; }
        public int? SelectedID
        {
            get { return _selectedId; }
            set
            {
                _selectedId = value;
                _content = null;
            }
        }
        public int? SelectedLID { get; set; } // defines the language selected, has no effect on SelectedID!
        public Content SelectedItem
        {
            get
            {
                if(SelectedID != null )
                {
                    // Loaded through ContentService once per SelectedID, then served from
                    // _content.
                    return _content ?? (_content = ContentService.Get<Content>((int) SelectedID));
                }

                return null;
            }
        }
        public bool IsFileArchive { get; set; }
        public bool HideSharedSite { get; set; }
        public string RootPathForSite
        {
            get { return ViewState["RootPathForSite"] as string; }
            // A leading ~ is resolved through ResolveUrl before storing; other values are stored
            // unchanged. The value must not be null, since StartsWith is called on it. Kept in
            // ViewState, unlike the auto-properties.
            set
            {
                if ( value.StartsWith( "~" ) )
                {
                    ViewState["RootPathForSite"] = ResolveUrl( "~/" + value.Substring( 1 ) );
                }
                else
                {
                    ViewState["RootPathForSite"] = value;
                }
            }
        }
        public string RootPath
        {
            get { return ViewState["RootPath"] as string; }
            set
            {
                // Same resolution as RootPathForSite; this value is also kept in ViewState across
                // postbacks.
                if ( value.StartsWith( "~" ) )
                {
                    ViewState["RootPath"] = ResolveUrl( "~/" + value.Substring( 1 ) );
                }
                else
                {
                    ViewState["RootPath"] = value;
                }
            }
        }

        #endregion

        #region Events

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // register javascripts
            Page.ClientScript.RegisterClientScriptInclude( "treeview", ResolveUrl("~/admin/js/jquery.treeview.min.js"));
            Page.ClientScript.RegisterClientScriptInclude("treeview_async", ResolveUrl("~/admin/js/jquery.treeview.async.js"));

            // The key includes ClientID, so each tree gets its own startup call. The selector
            // "#tree_" + ClientID matches the id Render writes. Doubled braces leave a literal {0}
            // in the id parameter. Both root paths are URL-encoded, and IsFileArchive becomes
            // "true" or "false".
            Page.ClientScript.RegisterStartupScript( Page.GetType() , "treeview_start_" + ClientID,
                string.Format(
                    "$(\"{0}\").treeview({{url: \"{2}admin/api/content/GetTreeWithLanguage?languageid={5}&id={{0}}&rootPath={1}&fileArchive={3}&rootPathForSite={4}\", rootpath:\"{2}\"}});",
                    "#tree_" + ClientID, HttpUtility.UrlEncode(RootPath), ResolveUrl("~/"), IsFileArchive.ToString().ToLower(), HttpUtility.UrlEncode(RootPathForSite), LanguageID), true);

            // Render depends on this service being set here.
            _menuService = ServiceLocator.Get<TreeViewService>();
        }

        #endregion

        #region Rendering

        protected override void Render(HtmlTextWriter writer)
        {
            // Register Stopwatch to measure rendering
            var watch = new Stopwatch();
            watch.Start();

            // Render tree container
            if (string.IsNullOrEmpty(CssClass))
            {
                writer.AddAttribute("class", "tree");
            }
            else
            {
                writer.AddAttribute("class", "tree " + CssClass);
            }

            writer.AddAttribute("id", "tree_" + ClientID);

            writer.RenderBeginTag(HtmlTextWriterTag.Ul);

            // LanguageID is set, load the nodes, only if LanguageID
            if (LanguageID != 0 && RootContentID == null)
            {
                RenderSubTree(_menuService.GetTree(LanguageID, null, SelectedID, this.RootPath, this.RootPathForSite, this.IsFileArchive), writer);
                if (IsFileArchive && !HideSharedSite)
                {
                    RenderSubTree(_menuService.GetTree(SiteService.GetShared().LanguageID, null, SelectedID, this.RootPath, this.RootPathForSite, this.IsFileArchive), writer);
                }

            }
            else if (RootContentID != null)
            {
                RenderSubTree(_menuService.GetTree(LanguageID, RootContentID, SelectedID, this.RootPath, this.RootPathForSite, this.IsFileArchive), writer);
            }
            else  // not selected only generate the root nodes for the sites
            {
                // Each site's tree is requested by that site's LanguageID.
                foreach (var site in SiteService.GetAll())
                {
                    // the shared site is only shown in the file archive
                    if (site.ID != SiteService.SharedID || IsFileArchive)
                    {
                        RenderSubTree(_menuService.GetTree(site.LanguageID, null, SelectedID, this.RootPath, this.RootPathForSite, this.IsFileArchive), writer);
                    }
                }
            }

            writer.RenderEndTag(); // ul tag

            // Stop watch
            watch.Stop();
            // The stopwatch always runs, but the elapsed time is appended as an HTML comment only
            // when debug logging is on.
            if (_log.IsDebugEnabled)
            {
                writer.Write("<!-- " + watch.ElapsedMilliseconds + "ms -->");
            }
        }


        /// <summary>
        /// Writes one li per node. Its class is "open" when expanded, else "hasChildren" when it
        /// has children. Next comes an anchor with title, href, class and data-id, holding an icon
        /// span and a title span, and finally the child list.
        /// </summary>
        private void RenderSubTree(TreeViewItem node, HtmlTextWriter writer)
        {
            // list tag
            var classes = new List<string>();
            if (node.IsOpen)
            {
                // we only add open because hasChildren is automatically added when ul is empty
                classes.Add("open");
            }
            else if (node.HasChildren)
            {
                classes.Add("hasChildren");
            }


            // A closed leaf gets no class attribute.
            if (!classes.IsNullOrEmpty())
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, classes.Join(" ", x => x));
            }

            writer.RenderBeginTag(HtmlTextWriterTag.Li);
            
            // anchor tag
            if (!string.IsNullOrEmpty(node.Message))
            {
                // The tooltip message and the title below both pass through HtmlSafe before
                // output.
                writer.AddAttribute(HtmlTextWriterAttribute.Title, node.Message.HtmlSafe());
            }

            if (!string.IsNullOrEmpty(node.Link))
            {
                // Link is treated as a template, and NamedFormat is given the node ID under the
                // name id; an empty Link is written unchanged.
                writer.AddAttribute(HtmlTextWriterAttribute.Href, node.Link.NamedFormat(new { id = node.ID }));
            }
            else
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Href, node.Link);
            }


            // Css Class
            classes.Clear();
            // The class list is reused for the anchor and collects the node's own CssClass plus
            // "selected".
            if (!String.IsNullOrEmpty(node.CssClass))
            {
                classes.Add(node.CssClass);
            }

            // The selected mark applies only when SelectedLID is unset or matches the node's
            // language, so the same content in another language is not highlighted.
            if (node.IsSelected && (SelectedLID == null || SelectedLID.Value == node.LanguageID))
            {
                classes.Add("selected");
            }

            if (!classes.IsNullOrEmpty())
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, classes.Join(" ", x => x));
            }

            writer.AddAttribute("data-id", node.ID.ToString()); // contains the content id as data attribute

            writer.RenderBeginTag(HtmlTextWriterTag.A);

            // icon
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "icon-12 " + node.Icon);
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.RenderEndTag();

            // menu title
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "title");
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.Write(node.Title.HtmlSafe());
            writer.RenderEndTag();

            writer.RenderEndTag();


            // Open Tag
            if (node.IsOpen)
            {
                // Open nodes render their loaded children recursively inside a nested ul.
                writer.RenderBeginTag(HtmlTextWriterTag.Ul);
                foreach(TreeViewItem item in node.Children)
                {
                    RenderSubTree(item, writer);
                }
                writer.RenderEndTag();
            }
            else if (node.HasChildren)
            {
                // A closed node with children gets an empty ul so the client marks it expandable.
                writer.RenderBeginTag(HtmlTextWriterTag.Ul);
                writer.RenderEndTag();
            }

            writer.RenderEndTag();
        }
 
        #endregion

        private readonly List<int> _parents = new List<int>(); 

    }
}
