/*
 * Exercises content editing through the admin pages of one signed-in site, shared by every test of
 * the class through the fixture. Items made in one test stay for the others, and each test uses
 * its own titles and slugs. Create opens the add form for a content type under a parent ("id=N")
 * or at a site's root ("lid=N") and publishes it. The page it lands on is the item's admin view,
 * whose URL Id parses. Visit, Submit and Drag briefly change the shared WebHost's cookies or
 * redirect following and set them back, so later requests behave as before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Sysazo.Tests
{
    /// <summary>
    /// The content jobs of the site tree, through the admin pages as the administrator uses them (Home is item 1 of
    /// the site language 1).
    /// </summary>
    public class ContentPageTests : IClassFixture<SignedInSite>
    {
        /// <summary>
        /// Content type names as the add form's ctid parameter takes them.
        /// </summary>
        private const string LinkType = "Sysazo.Lemoon.Modules.CoreModule.Link";
        private const string PageType = "Sysazo.Lemoon.Modules.CoreModule.Page";
        private const string FeedType = "Sysazo.Lemoon.Modules.CoreModule.Feed";
        /// <summary>
        /// The full name of the title input: the content area, the title field, and the field's
        /// input child "f".
        /// </summary>
        private const string Title = "ctl00$content$title$f";

        /// <summary>
        /// The fixture's host, already signed in; its cookies carry over between tests.
        /// </summary>
        private readonly WebHost _web;

        public ContentPageTests(SignedInSite site)
        {
            _web = site.Web;
        }

        [Fact]
        public void BrowsesTheSiteTreeAndViewsContent()
        {
            var site = _web.Get("/admin/site/default.aspx");
            Assert.Contains("data-id=\"1\"><span class=\"icon-12 content\"></span><span class=\"title\">Home</span>", site.Text);
            // Create returns the new item's admin view; Id reads its id from that URL.
            var child = Id(Create(LinkType, "id=1", "Tree child", "ExternalLink", "http://example.com/"));

            // the site section's own address goes on to an item of the site
            var section = _web.Get("/admin/content/default.aspx");
            Assert.Equal(200, section.Status);
            // The final URL after redirects names an item of the site.
            Assert.Contains("/admin/content/default.aspx?id=", section.Url);
            var home = _web.Get("/admin/content/default.aspx?id=1");
            Assert.Contains("<h1>Home</h1>", home.Text);
            // Home offers adding a Page under item 1.
            Assert.Contains("/admin/content/edit.aspx?action=add&ctid=" + PageType + "&id=1", home.Text);

            // the tree opens an item through the admin API, its context menu comes from there too
            var tree = Api("/admin/api/content/GetTreeWithLanguage?languageid=1&id=1&rootPath=%7bid%7d&fileArchive=false&rootPathForSite=");
            Assert.Contains("{\"Title\":\"Tree child\",\"ID\":" + child, tree.Text);
            // The item's context menu comes from GetMenu and links to its edit page.
            var menu = Api("/admin/api/content/GetMenu?id=" + child + "&languageID=1&isSite=false&menuType=content");
            Assert.Contains("\"HRef\":\"/admin/content/edit.aspx?id=" + child + "\"", menu.Text);
        }

        [Fact]
        public void CreatesContentOfTheOfferedTypesAndRefusesAnEmptyTitle()
        {
            var refused = Create(PageType, "id=1", "");
            // An empty title keeps the user on the add form with the message, and no item is
            // created.
            Assert.Contains("/admin/content/edit.aspx?action=add", refused.Url);
            Assert.Contains("Title is required.", refused.Text);

            Assert.Contains("<p>Welcome</p>", Create(PageType, "id=1", "Welcome", "Body", "<p>Welcome</p>").Text);
            Assert.Contains("http://partner.example/", Create(LinkType, "id=1", "Partner", "ExternalLink", "http://partner.example/").Text);
            Assert.Contains("<h1>Contact us</h1>", Create("Sysazo.Lemoon.Modules.FormModule.FormHolder", "id=1", "Contact us").Text);
            var blog = Id(Create("Sysazo.Lemoon.Modules.BlogModule.Blog", "id=1", "News"));
            // The blog entry goes under the blog just made; its tags field shows on its view.
            var entry = Create("Sysazo.Lemoon.Modules.BlogModule.BlogEntry", "id=" + blog, "First post", "tags", "one, two");
            Assert.Contains("Tags: one, two", entry.Text);

            // a feed where the site's root items are
            var feed = Create(FeedType, "lid=1", "Everything");
            Assert.Contains("<h1>Everything</h1>", feed.Text);
            Assert.Contains(">Everything</span></a>", _web.Get("/admin/site/default.aspx").Text);
        }

        [Fact]
        public void EditsWithDraftPreviewPublishAndDiscard()
        {
            var id = Id(Create(PageType, "id=1", "Editable", "Body", "<p>One</p>"));
            var edit = "/admin/content/edit.aspx?id=" + id;

            // Saving a draft offers to discard it; the item's admin view keeps the published
            // title.
            var draft = _web.PostBack(_web.Get(edit), "savedraft", Title, "Editable draft");
            Assert.Contains("Discard draft", draft.Text);
            Assert.Contains("<h1>Editable</h1>", View(id).Text);

            // the preview shows the draft on the public address, until the admin is visited again
            var preview = _web.PostBack(_web.Get(edit), "preview", Title, "Editable draft");
            Assert.Contains("window.open('/$1/editable')", preview.Text);
            // The draft shows on the preview address given in the response's script.
            Assert.Contains("<h1>Editable draft</h1>", _web.Get("/$1/editable").Text);
            _web.Get("/admin/default.aspx");
            Assert.Contains("<h1>Editable</h1>", _web.Get("/editable").Text);

            // Publishing makes the new title the public version.
            var published = _web.PostBack(_web.Get(edit), "publish", Title, "Editable v2");
            Assert.Contains("<h1>Editable v2</h1>", published.Text);
            Assert.Contains("<h1>Editable v2</h1>", _web.Get("/editable").Text);

            _web.PostBack(_web.Get(edit), "savedraft", Title, "Editable v3");
            // Discarding drops the "Editable v3" draft: the view and the edit form show v2 again.
            var discarded = _web.PostBack(_web.Get(edit), "discard");
            Assert.Contains("<h1>Editable v2</h1>", discarded.Text);
            Assert.Contains("value=\"Editable v2\"", _web.Get(edit).Text);
        }

        [Fact]
        public void SetsPropertiesHidesWithVisibilityAndConvertsToAnotherAllowedType()
        {
            var id = Id(Create(PageType, "id=1", "Props", "Body", "<p>Props</p>"));
            var properties = "/admin/content/properties.aspx?id=" + id;
            // Posts the slug, a meta keyword, one metadata key/value pair, an alias, and the title
            // of the nested feed field, given by its full name.
            _web.PostBack(_web.Get(properties), "save", "slug", "props-moved", "metakeywords", "k1", "mkeymetadata", "color", "mvalmetadata", "blue",
                "alias", "old-props", "ctl00$content$feed$title$f", "Props feed");
            var saved = _web.Get(properties).Text;
            foreach (var value in new[] { "props-moved", "k1", "color", "blue", "old-props", "Props feed" })
            {
                Assert.Contains("value=\"" + value + "\"", saved);
            }
            // The item is served at its new slug to a visitor without the admin's cookies.
            Assert.Equal(200, Visit("/props-moved"));

            // The visibility page redirects to a folder address, which Submit follows. The action
            // "False" unpublishes the item, so its public address returns 404.
            var hidden = Submit(_web.Get("/admin/content/visibility.aspx?id=" + id), "save", "action", "False");
            Assert.Contains("This page is not published.", hidden.Text);
            Assert.Equal(404, Visit("/props-moved"));

            // Converting to Link swaps the edit form's fields: External link appears, Body is
            // gone.
            var converted = _web.PostBack(_web.Get("/admin/content/convert.aspx?id=" + id), "save", "destination", LinkType);
            Assert.Contains("<label>External link</label>", converted.Text);
            Assert.DoesNotContain("<label>Body</label>", converted.Text);
        }

        [Fact]
        public void SortsChildrenByHand()
        {
            var parent = Id(Create(LinkType, "id=1", "Sorted"));
            // Three children created in order; the sort page lists them in creation order.
            var children = new[] { "A", "B", "C" }.Select(x => Id(Create(LinkType, "id=" + parent, x))).ToArray();
            var sort = _web.Get("/admin/content/sort.aspx?id=" + parent);
            Assert.Equal(children, Order(sort));
            // Drag saves the reversed order; the sort page read anew shows it.
            Drag(sort, children.Reverse());
            Assert.Equal(children.Reverse(), Order(_web.Get("/admin/content/sort.aspx?id=" + parent)));

            // the site's top pages, sorted from the site's tools
            Create(LinkType, "lid=1", "Top");
            var sortTop = _web.Get("/admin/content/sort.aspx?lid=1");
            // Both sides reverse the order read from the same old page, so the check holds however
            // many root items earlier tests left.
            Drag(sortTop, Order(sortTop).Reverse());
            Assert.Equal(Order(sortTop).Reverse(), Order(_web.Get("/admin/content/sort.aspx?lid=1")));
        }

        // Saves the sort page's manual order, as its drag and drop posts it.
        private void Drag(WebResult sort, IEnumerable<int> order)
        {
            // Rebuilds the form: view state and event validation from the page (HTML-decoded, then
            // URL-escaped), the save button as event target, sort by Weight ascending, and one
            // "content=id" per item in the wanted order.
            var form = Regex.Matches(sort.Text, "name=\"(__VIEWSTATE|__EVENTVALIDATION)\" id=\"[^\"]*\" value=\"([^\"]*)\"").Cast<Match>()
                .Select(x => x.Groups[1].Value + "=" + Uri.EscapeDataString(WebUtility.HtmlDecode(x.Groups[2].Value)))
                .Concat(new[] { "__EVENTTARGET=ctl00%24content%24save", "ctl00%24content%24sortcolumn%24f=Weight", "ctl00%24content%24sortdirection%24f=ASC" })
                .Concat(order.Select(x => "content=" + x));
            // Redirects are turned off to see the 302 the save answers with, and turned back on
            // after.
            _web.FollowRedirects = false;
            Assert.Equal(302, _web.Post(sort.Url, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(string.Join("&", form))).Status);
            _web.FollowRedirects = true;
        }

        [Fact]
        public void RestrictsAllowedChildrenAndRefusesOtherTypes()
        {
            var parent = Id(Create(LinkType, "id=1", "Restricted"));
            // Restricts the parent's allowed children to Page.
            _web.PostBack(_web.Get("/admin/content/allowedchildren.aspx?id=" + parent), "save", "category", "3", "allowedChildren", PageType);

            var view = View(parent).Text;
            Assert.Contains("ctid=" + PageType + "&id=" + parent, view);
            Assert.DoesNotContain("ctid=" + LinkType + "&id=" + parent, view);

            var refused = Create(LinkType, "id=" + parent, "Refused");
            // Creating a Link there anyway fails with a 500 and names both types.
            Assert.Equal(500, refused.Status);
            Assert.Contains("Link is not allowed as a sub-page of Restricted.", refused.Text);
        }

        [Fact]
        public void TranslatesContentIntoTheSiteSecondLanguage()
        {
            // Adds Swedish as the second language of site 1.
            _web.PostBack(_web.Get("/admin/manage/site/edit.aspx?siteid=1&action=addlanguage"), "save", "languages", "sv", "sitename", "Min sajt", "name", "Min sajt");
            var id = Id(Create(LinkType, "id=1", "Translated", "ExternalLink", "http://en.example/"));

            var translate = _web.Get("/admin/content/translate.aspx?id=" + id);
            // The add-translation link from the translate page, HTML-decoded so its &amp; become
            // &.
            var add = WebUtility.HtmlDecode(Regex.Match(translate.Text, "href=\"([^\"]*action=translate[^\"]*)\"").Groups[1].Value);
            Assert.Contains("&originallanguage=1", add);
            var form = _web.Get(add);
            // The translation form starts from the original's title.
            Assert.Contains("value=\"Translated\"", form.Text);

            _web.PostBack(form, "publish", Title, "Oversatt", "ExternalLink", "http://sv.example/");
            // After publishing, the translate page lists the translated title.
            Assert.Contains(">Oversatt</span>", _web.Get("/admin/content/translate.aspx?id=" + id).Text);
        }

        private WebResult Create(string type, string where, string title, params string[] fields)
        {
            var form = _web.Get("/admin/content/edit.aspx?action=add&ctid=" + type + "&" + where);
            // Fields after the title are name/value pairs passed to PostBack, as in ("Body",
            // "<p>Welcome</p>").
            return _web.PostBack(form, "publish", new[] { Title, title }.Concat(fields).ToArray());
        }

        // Posts back; a redirect to a folder's address goes to the folder's default page, as the web server serves it.
        private WebResult Submit(WebResult page, string target, params string[] fields)
        {
            _web.FollowRedirects = false;
            var result = _web.PostBack(page, target, fields);
            _web.FollowRedirects = true;
            // Resolves the Location header against a base URL, then keeps its path and query.
            var location = new Uri(new Uri("http://localhost/"), result.Header("Location")).PathAndQuery;
            // A trailing "/" before the query or at the end becomes "/default.aspx":
            // "/admin/content/?id=5" turns into "/admin/content/default.aspx?id=5".
            return _web.Get(Regex.Replace(location, @"/(\?|$)", "/default.aspx$1"));
        }

        private WebResult View(int id)
        {
            return _web.Get("/admin/content/default.aspx?id=" + id);
        }

        private WebResult Api(string url)
        {
            // An empty form body; the parameters are in the URL.
            return _web.Post(url, "application/x-www-form-urlencoded", new byte[0]);
        }

        // The status of a public address for a visitor.
        private int Visit(string url)
        {
            // Copies the cookies first, since Clear would lose them. The visit is made without the
            // admin's sign-in, and the copies are put back after.
            var cookies = _web.Cookies.ToList();
            _web.Cookies.Clear();
            var status = _web.Get(url).Status;
            cookies.ForEach(x => _web.Cookies[x.Key] = x.Value);
            return status;
        }

        private static int Id(WebResult view)
        {
            // A URL that is not an item's admin view gives an empty group, so int.Parse throws
            // FormatException.
            return int.Parse(Regex.Match(view.Url, @"/admin/content/default\.aspx\?id=(\d+)").Groups[1].Value);
        }

        private static int[] Order(WebResult sort)
        {
            // Item ids in the order of the sort page's "content" inputs.
            return Regex.Matches(sort.Text, "name=\"content\" value=\"(\\d+)\"").Cast<Match>().Select(x => int.Parse(x.Groups[1].Value)).ToArray();
        }
    }
}
