/*
 * Backs the link dialog of a TinyMCE plugin, where an editor sets link properties or picks a page
 * or file to link to. All state travels in the query string: site, id, lid, tab, q, view and the
 * link attributes are read through properties. Every tab, tree and menu link is rebuilt by
 * ToQueryString from the current parameters, minus the keys being replaced. OnInit first
 * normalizes the URL, redirecting when an href maps to content or when site, content, tab and
 * language disagree, then builds the tabs and the site menu. OnLoad runs one ContentQuery for the
 * search result, the page tree or the file archive, and fills Result and, for files, Files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Search;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using MenuItem = Sysazo.Lemoon.Web.UI.Admin.WebControls.MenuItem;

namespace Sysazo.Lemoon.Admin.TinyMCE.Plugins.LemoonLink
{
  public class Default : PageBase
  {
    private Site _selectedSite;
    private Content _selectedContent;

    protected Menu sitemenu;
    protected PageNumbers pagenumbers;
    protected PageSizer pagesizer;
    protected TreeView tree;
    protected PageNumbers pagenumbers2;
    protected PageSizer pagesizer2;

    #region Constructor stuff

    protected String Tab
    {
      // A non-empty q always forces the "result" tab; otherwise the tab value is used, defaulting
      // to "props".
      get { return (!string.IsNullOrEmpty(Query) ? "result" : Request.QueryString["tab"]) ?? "props"; }
    }

    protected String Action
    {
      get { return Request.QueryString["action"] ?? "insert"; }
    }

    protected string Href
    {
      get { return Request.QueryString["href"]; }
    }

    protected string LinkTitle
    {
      get { return Request.QueryString["title"]; }
    }

    protected string Class
    {
      get { return Request.QueryString["class"]; }
    }

    protected string Target
    {
      get { return Request.QueryString["target"]; }
    }

    protected string Query
    {
      get { return Request.QueryString["q"]; }
    }

    /// <summary>
    /// The site parameter is written by this class with a site's LanguageID, and that number is
    /// what SiteService.Get receives. A missing or non-numeric value leaves the property null,
    /// which makes OnInit redirect. A null result is not cached, so the lookup is retried on each
    /// access.
    /// </summary>
    protected Site SelectedSite
    {
      get
      {
        if (_selectedSite == null && Request.QueryString["site"] != null)
        {
          var id = 0;

          if (Int32.TryParse(Request.QueryString["site"], out id))
            _selectedSite = SiteService.Get(id);
        }

        return _selectedSite;
      }
    }

    /// <summary>
    /// The base Content is reloaded in the selected site's language; without a selected site it is
    /// used as is. Only a non-null result is cached.
    /// </summary>
    protected Content SelectedContent
    {
      get
      {
        if (_selectedContent == null)
        {
          _selectedContent = ((Content != null) && (SelectedSite != null))
            ? (ContentService.Get(Content.ID, SelectedSite.LanguageID)) : Content;
        }

        return _selectedContent;
      }
    }

    protected int LanguageID
    {
      get
      {
        var id = 0;
        // A missing or non-numeric lid gives 0, which the language check in OnInit ignores because
        // it tests LanguageID > 0.
        Int32.TryParse(Request.QueryString["lid"], out id);
        return id;
      }
    }

    protected bool IsShared
    {
      get { return (LanguageID == SiteService.SharedID); }
    }

    protected string View
    {
      get { return Request.QueryString["view"] ?? PageHelper.GetFilesView(); }
      set { PageHelper.SetFilesView(value); }
    }

    /// <summary>
    /// Every query key except empty ones and q, p and ps is carried over, so the links built from
    /// this list never keep those three values.
    /// </summary>
    protected IEnumerable<KeyValuePair<string, string>> Params
    {
      get
      {
        var ret = new List<KeyValuePair<string, string>>();

        foreach (string key in Request.QueryString.AllKeys)
          if (!string.IsNullOrEmpty(key) && key != "q" && key != "p" && key != "ps")
            ret.Add(new KeyValuePair<string, string>(key, Request.QueryString[key]));

        return ret;
      }
    }

    protected PagedList<Content> Result { get; set; }
    protected PagedList<Document> Files { get; set; }

    protected override void OnInit(EventArgs e)
    {
      base.OnInit(e);
        
      // NOTE: only check url if node is not specified (because check below will override the URL as well)
      if (Href != null && SelectedSite == null)
      {
        // The href is resolved to content, then moved to the last item in Ancestors that has
        // ShowAlways, so the dialog opens on a node the tree lists. The redirect then swaps in
        // site and id, and passing true ends the response.
        var content = RouteHelper.GetByUrlInternal(Href);

        if (content != null && (!content.DisplayInMenu.Has(DisplayInMenu.ShowAlways)))
          content = content.Ancestors.LastOrDefault(x => (x.DisplayInMenu.Has(DisplayInMenu.ShowAlways)));

        if (content != null)
          Response.Redirect("default.aspx?" + ToQueryString(Params.Where(x => (x.Key != "site") && (x.Key != "lid") && (x.Key != "id")), "site", content.LanguageID, "id", content.ID), true);
      }

      // Redirects when there is no site, when an id is given but finds no content, or when the
      // content belongs to neither the shared nor the selected site. It also redirects for a
      // non-page item on the site tab, a page on the files tab, or a lid that differs from the
      // site's language. For example, tab=files with id pointing to a page leads to a URL with no
      // id and with site and lid both set to the site's LanguageID.
      if ((SelectedSite == null) || ((SelectedContent == null) && (Request.QueryString["id"] != null)) || ((SelectedContent != null) && (SelectedContent.Site.ID != SiteService.SharedID) && (SelectedContent.Site.ID != SelectedSite.ID)) || ((SelectedContent != null) && (SelectedContent.ContentType.Section != ContentSection.Content) && (Tab == "site")) || ((SelectedContent != null) && (SelectedContent.ContentType.Section == ContentSection.Content) && (Tab == "files")) || ((LanguageID > 0) && (SelectedSite.LanguageID != LanguageID)))
      {
        var site = (SelectedSite ?? Site);

        Response.Redirect("default.aspx?" + ToQueryString(Params.Where(x => (x.Key != "site") && (x.Key != "lid") && (x.Key != "id")), "site", site.LanguageID, "lid", site.LanguageID), true);
      }

      Heading = (Action == "insert") ? Resources.InsertLink : Resources.EditLink;

      // Each tab link drops tab, id and lid, then adds its own tab plus either the selected
      // content's id or, when nothing is selected, the site's LanguageID as lid.
      TabStrip.Items.Add(new MenuItem
      {
        Text = Resources.Properties,
        HRef = SelectedContent != null ? "default.aspx?" + ToQueryString(Params.Where(x => (x.Key != "tab") && (x.Key != "id") && (x.Key != "lid")), "tab", "props", "id", SelectedContent.ID) : "default.aspx?" + ToQueryString(Params.Where(x => (x.Key != "tab") && (x.Key != "id") && (x.Key != "lid")), "tab", "props", "lid", SelectedSite.LanguageID),
        IsSelected = Tab == "props"
      });

      TabStrip.Items.Add(new MenuItem
      {
        Text = Resources.BrowsePages,
        HRef = SelectedContent != null ? "default.aspx?" + ToQueryString(Params.Where(x => (x.Key != "tab") && (x.Key != "id") && (x.Key != "lid")), "tab", "site", "id", SelectedContent.ID) : "default.aspx?" + ToQueryString(Params.Where(x => (x.Key != "tab") && (x.Key != "id") && (x.Key != "lid")), "tab", "site", "lid", SelectedSite.LanguageID),
        IsSelected = Tab == "site"
      });

      TabStrip.Items.Add(new MenuItem
      {
        Text = Resources.BrowseFiles,
        HRef = SelectedContent != null ? "default.aspx?" + ToQueryString(Params.Where(x => (x.Key != "tab") && (x.Key != "id") && (x.Key != "lid")), "tab", "files", "id", SelectedContent.ID) : "default.aspx?" + ToQueryString(Params.Where(x => (x.Key != "tab") && (x.Key != "id") && (x.Key != "lid")), "tab", "files", "lid", SelectedSite.LanguageID),
        IsSelected = Tab == "files"
      });

      // The search-result tab exists only while q is set and has no link, since leaving it means
      // clearing q.
      if (Tab == "result")
        TabStrip.Items.Add(new MenuItem
        {
          Text = Resources.SearchResult,
          IsSelected = true
        });

      // The current site's name is cut to 15 characters here, while menu entries below allow 20.
      sitemenu.Text = string.Format("{0} [{1}]", StringHelper.Ellipsis(SelectedSite.SystemName, 15), SelectedSite.LanguageCode);

      foreach (var site in SiteService.GetAll())
      {
        // The menu lists every other site except the shared one, and each entry changes only the
        // site parameter.
        if ((site.LanguageID != SelectedSite.LanguageID) && (site.ID != SiteService.SharedID))
          sitemenu.Controls.Add(new MenuItem
          {
            Text = String.Format("{0} [{1}]", StringHelper.Ellipsis(site.SystemName, 20), site.LanguageCode),
            HRef = "default.aspx?" + ToQueryString(Params.Where(x => (x.Key != "site")), "site", site.LanguageID)
          });
      }

      if (Tab == "files")
      {
        // An explicit view value is saved through the View setter, so later visits without a view
        // parameter reuse it.
        if (!string.IsNullOrEmpty(Request.QueryString["view"]))
          View = Request.QueryString["view"];
        
        TabStrip.Items.Add(new MenuItem
        {
          Text = string.Format("<span class=\"icon-24 {0} view-detail\"></span>", (View == "details") ? "grey" : "lightblue"),
          Description = Resources.DetailsView,
          HRef = "default.aspx?" + ToQueryString(Params.Where(x => (x.Key != "view")), "view", "details"),
          CssClass = "view"
        });

        TabStrip.Items.Add(new MenuItem
        {
          Text = string.Format("<span class=\"icon-24 {0} view-thumbs\"></span>", (View != "details") ? "grey" : "lightblue"),
          Description = Resources.ThumbnailView,
          HRef = "default.aspx?" + ToQueryString(Params.Where(x => (x.Key != "view")), "view", "thumbs"),
          CssClass = "view"
        });
      }
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      var query = new ContentQuery();
      // A lid equal to the shared ID searches the shared site instead of the selected one.
      var site = IsShared ? SiteService.GetShared() : SelectedSite;

      query.LanguageID = site.LanguageID;
      query.LanguageMode = LanguageMode.Fallback;
      query.SearchNonSearchable = null;
      query.SearchUnPublished = null;
      query.PageIndex = pagenumbers.PageIndex;
      query.PageSize = pagesizer.PageSize;

      if (Tab == "result")
      {
        query.Text = Query;

        // Query is non-empty here because the tab is "result" only then; a trailing * is added
        // unless present, so "news" becomes "news*".
        if (!query.Text.EndsWith("*"))
          query.Text += "*";

        Result = ContentService.Search(query);

        pagenumbers2.List = Result;
        pagesizer2.Visible = (Result.TotalItemCount > 0);
      }
      else if (Tab == "files" || Tab == "site")
      {
        tree.LanguageID = SelectedSite.LanguageID;

        // The {id} and {languageid} tokens are appended after encoding, so they reach the tree
        // unescaped inside its URL templates.
        tree.RootPath = "default.aspx?" + ToQueryString(Params.Where(x => (x.Key != "site") && (x.Key != "id") && (x.Key != "lid")), "site", SelectedSite.LanguageID) + "&id={id}";
        tree.RootPathForSite = "default.aspx?" + ToQueryString(Params.Where(x => (x.Key != "site") && (x.Key != "lid") && (x.Key != "id")), "site", SelectedSite.LanguageID) + "&lid={languageid}";
        
        tree.IsFileArchive = (Tab == "files");

        if (SelectedContent != null)
          tree.SelectedID = SelectedContent.ID;

        query.ContentSection = (Tab == "files") ? ContentSection.Files : ContentSection.Content;
        query.DisplayInMenu = DisplayInMenu.ShowAlways;
        query.InvertDisplayInMenu = true;

        // With no selection the query lists top-level items (MaxDepth 0) in the site's order. With
        // a selection it lists only direct children (depth 1) in that node's order, keeping the
        // shared language when the node is shared.
        if (SelectedContent == null)
        {
          query.MaxDepth = 0;
          query.LanguageID = site.LanguageID;
          query.OrderBy.Add(site.OrderBy);
        }
        else
        {
          query.ParentID = SelectedContent.ID;
          query.LanguageID = (SelectedContent.LanguageID == SiteService.SharedID) ? SelectedContent.LanguageID : site.LanguageID;
          query.MinDepth = 1;
          query.MaxDepth = 1;
          query.OrderBy.Add(SelectedContent.OrderBy);
        }

        Result = ContentService.Search(query);

        pagenumbers.List = Result;
        pagesizer.Visible = (Result.TotalItemCount > 0);

        if (Tab == "files")
        {
          // The results are copied as documents into a new paged list, using query.Count as the
          // total (or 0 when it has no value). The pager is then pointed at Files instead of
          // Result.
          var documents = Result.Cast<Document>().ToList();
          
          Files = new PagedList<Document>(documents, query.PageIndex, query.PageSize, query.Count.HasValue ? query.Count.Value : 0);
          pagenumbers.List = Files;
        }
      }
    }

    #endregion Constructor stuff

    protected String GetThumb(Document item, int size)
    {
      return ContentHelper.ThumbUrl(item, size, true, SelectedSite);
    }

    protected String GetThumbUrl(Document item)
    {
      return ContentHelper.ThumbUrl(item, 0, 0, true, SelectedSite);
    }

    /// <summary>
    /// Pairs from extra are read two at a time as key and value and appended after parameters;
    /// every key and value is URL-encoded and joined with "&amp;". For example, [(tab, site)] with
    /// extra ("site", 3) gives "tab=site&amp;site=3". A key that exists in both inputs appears
    /// twice, which is why callers filter parameters first.
    /// </summary>
    protected string ToQueryString(IEnumerable<KeyValuePair<string, string>> parameters, params object[] extra)
    {
      var parms = parameters.ToList();

      for (var i = 0; i < extra.Length; i += 2)
        parms.Add(new KeyValuePair<string, string>(extra[i].ToString(), extra[i + 1].ToString()));

      return parms.Join("&", x => Server.UrlEncode(x.Key) + "=" + Server.UrlEncode(x.Value));
    }

    protected string GetCss(Content item)
    {
      // Element 0 of the status attributes is used as a class attribute; an empty value produces
      // no attribute.
      var css = ContentHelper.GetStatusAttributes(item, SelectedSite.LanguageID)[0];

      if (!string.IsNullOrEmpty(css))
        return " class=\"" + css + "\"";

      return string.Empty;
    }

    protected string GetTitle(Content item)
    {
      // Element 1 of the status attributes becomes a title attribute, with the same empty-value
      // rule as GetCss.
      var title = ContentHelper.GetStatusAttributes(item, SelectedSite.LanguageID)[1];

      if (!string.IsNullOrEmpty(title))
        return " title=\"" + title + "\"";

      return string.Empty;
    }

    protected string GetLink(Content item)
    {
      // The last argument is true when the item's language differs from the current request site's
      // language.
      return ContentHelper.Url(item, false, false, item.LanguageID != Site.LanguageID);
    }
  }
}
