/*
 * Integration tests that drive a hosted site's admin pages over HTTP through the WebHost from the
 * SignedInSite class fixture, while Setup objects passed to WebHost.Run create and inspect content
 * directly through the services. Each test builds its pages with Page and calls the content JSON
 * API with Api. Click finds a rendered row and replays one of its postback links. SignedIn swaps
 * the cookie jar so a visitor or another user can act, then puts the administrator's cookies back.
 * All tests of the class go through the same WebHost instance, so each one uses titles of its own.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Sysazo.Core;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Xunit;

namespace Sysazo.Tests
{
    /// <summary>
    /// What a test sets up in the hosted site as its administrator (creating pages is the content pages' job):
    /// an instance method of this serializable class runs in the hosted domain through WebHost.Run.
    /// </summary>
    [Serializable]
    public class Setup
    {
        /// <summary>
        /// The item that GetTitle, GetParentID and Children read. Page uses ParentID, Title and
        /// Body instead, and Editor uses Title as the username.
        /// </summary>
        public int ID;
        public int? ParentID;
        public string Title;
        public string Body = "";

        /// <summary>
        /// The getter signs in as administrator on every read before returning the service, so each
        /// member that goes through it acts with the admin user and the default site.
        /// </summary>
        private static ContentService Contents
        {
            get
            {
                AsAdmin();
                return ServiceLocator.Get<ContentService>();
            }
        }

        /// <summary>
        /// Sets both user and site on SysazoContext.Current. Page needs the site for its
        /// LanguageID.
        /// </summary>
        private static void AsAdmin()
        {
            SysazoContext.Current.User = ServiceLocator.Get<UserService>().GetByUsername("admin");
            SysazoContext.Current.Site = ServiceLocator.Get<SiteService>().GetDefault();
        }

        public int Page()
        {
            var contents = Contents;
            // Resolves a Content instance by the page type's full name. It is cast back to that
            // type below to reach Body.
            var page = ServiceLocator.Get<Content>(typeof(Lemoon.Modules.CoreModule.Page).FullName);
            page.Title = Title;
            // Only spaces become hyphens: "Binned parent" gives "binned-parent", and "Discussed"
            // gives "discussed", which is the path the comment test opens.
            page.Slug = Title.ToLowerInvariant().Replace(' ', '-');
            page.ParentID = ParentID;
            ((Lemoon.Modules.CoreModule.Page)page).Body = Body;
            page.LanguageID = SysazoContext.Current.Site.LanguageID;
            contents.Insert(page);
            // The ID is read after Insert, and the callers use it as the new item's ID.
            return page.ID;
        }

        /// <summary>
        /// Null when Get finds nothing, as for a page in the recycle bin.
        /// </summary>
        public string GetTitle() => Contents.Get(ID)?.Title;

        /// <summary>
        /// Unlike GetTitle, this has no null check, so an ID that Get does not find throws instead
        /// of returning null.
        /// </summary>
        public int? GetParentID() => Contents.Get(ID).ParentID;

        /// <summary>
        /// Each child becomes "ID Title", for example "42 Original". The copy test splits at the
        /// first space to get the ID back.
        /// </summary>
        public string[] Children() => Contents.GetChildren(ID).Select(x => x.ID + " " + x.Title).ToArray();

        // A user of the Editors role (named Title, password secret1); returns the role's ID.
        public int Editor()
        {
            AsAdmin();
            var users = ServiceLocator.Get<UserService>();
            var user = new User { Username = Title, Email = Title + "@example.com", IsApproved = true };
            users.Insert(user, "secret1");
            // The role is looked up by name. The copy test does not use its ID, but the
            // permissions test turns it into "role:<id>".
            var editors = users.GetRole("Editors");
            users.AddUserToRole(user.ID, editors.ID);
            return editors.ID;
        }
    }

    /// <summary>
    /// Runs against the admin-signed-in site of the shared fixture.
    /// </summary>
    public class ContentToolsTests : IClassFixture<SignedInSite>
    {
        private readonly WebHost _web;

        public ContentToolsTests(SignedInSite site)
        {
            _web = site.Web;
        }

        private int Page(string title, int? parentID = null, string body = "")
        {
            // Passes the Page method of a filled Setup, so its fields go with it into the hosted
            // domain. Returns the new page's ID.
            return _web.Run(new Setup { Title = title, ParentID = parentID, Body = body }.Page);
        }

        private string Api(string action, string form)
        {
            // Sends the form as a UTF-8 url-encoded body to the admin content API. The tests look
            // for "ok" or "error" in the returned text.
            return _web.Post("/admin/api/content/" + action, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(form)).Text;
        }

        // Posts back what a link or button of the page's row holding text posts (__doPostBack target, argument).
        private WebResult Click(WebResult page, string text, string link)
        {
            // Takes the first tr or li element whose markup contains text. The \1 backreference
            // closes the same tag it opened, Singleline lets .*? cross lines, and the lazy match
            // keeps each row short. First throws if no row holds text.
            var row = Regex.Matches(page.Text, @"<(tr|li)\b.*?</\1>", RegexOptions.Singleline).Cast<Match>().First(x => x.Value.Contains(text)).Value;
            // Matches __doPostBack('target','argument'), with quotes that may be literal or
            // encoded as &#39;. It then allows the rest of the tag and an optional empty span, and
            // requires the link text directly before "<". The link text is placed into the pattern
            // as regex.
            var call = Regex.Match(row, @"__doPostBack\((?:'|&#39;)([^'&]+)(?:'|&#39;),\s*(?:'|&#39;)([^'&]*)(?:'|&#39;)\)[^>]*>(?:<span[^>]*></span>)?" + link + "<");
            Assert.True(call.Success, link + " in the row of " + text);
            // Group 1 gives the event target and group 2 the argument, which may be empty.
            // Together they repeat the browser's click.
            return _web.PostBack(page, null, "__EVENTTARGET", call.Groups[1].Value, "__EVENTARGUMENT", call.Groups[2].Value);
        }

        [Fact]
        public void APageDeletedWithItsSubPageIsRestoredFromTheRecycleBinThenPurged()
        {
            var parent = Page("Binned parent");
            var child = Page("Binned child", parent);
            // Deleting the parent through the API also takes its child. The next line asserts the
            // child is gone.
            Assert.Contains("\"ok\"", Api("delete", "contentID=" + parent));
            Assert.Null(_web.Run(new Setup { ID = child }.GetTitle));

            // The sub-page goes and comes back with its parent: the bin lists the parent only.
            var bin = _web.Get("/admin/manage/content/recyclebin.aspx");
            Assert.Contains("Binned parent", bin.Text);
            Assert.DoesNotContain("Binned child", bin.Text);
            bin = Click(bin, "Binned parent", "Restore");
            Assert.DoesNotContain("Binned parent", bin.Text);
            Assert.Equal("Binned child", _web.Run(new Setup { ID = child }.GetTitle));

            // The page is binned a second time, so that Delete in the bin purges it instead of
            // restoring it.
            Api("delete", "contentID=" + parent);
            bin = Click(_web.Get("/admin/manage/content/recyclebin.aspx"), "Binned parent", "Delete");
            Assert.DoesNotContain("Binned parent", bin.Text);
            // The bin's own search for "binned" still finds nothing, so the page has left the bin
            // as well as its listing.
            Assert.DoesNotContain("Binned parent", _web.Get("/admin/manage/content/recyclebin.aspx?q=binned").Text);
        }

        [Fact]
        public void SearchFindsAPageByAWordOfItsBodyItsIdSlugAndTypeAndNothingForAWordNoPageHolds()
        {
            var id = Page("Aquarium", null, "<p>Zebrafish swim here.</p>");

            // Four query forms: a word of the body, id:, slug:, and ct: with the content type's
            // full name.
            foreach (var query in new[] { "zebrafish", "id:" + id, "slug:aquarium", "ct:" + typeof(Lemoon.Modules.CoreModule.Page).FullName })
            {
                // EscapeDataString encodes the colon in the prefixed queries.
                var hits = _web.Get("/admin/search/default.aspx?f=p&q=" + Uri.EscapeDataString(query)).Text;
                // Checks for the link to the content view with the exact title text, not only the
                // word.
                Assert.Contains("/admin/content/default.aspx?id=" + id + "\">Aquarium</a>", hits);
            }

            var none = _web.Get("/admin/search/default.aspx?f=p&q=quokka").Text;
            Assert.DoesNotContain("Aquarium", none);
            Assert.Contains("No hits", none);
        }

        [Fact]
        public void RevertingToTheFirstRevisionBringsBackItsTitle()
        {
            var id = Page("First title");
            foreach (var title in new[] { "Second title", "Third title" })
            {
                // Each publish postback sets the title field on the edit form. Together they give
                // revisions 2 and 3 after the first.
                _web.PostBack(_web.Get("/admin/content/edit.aspx?id=" + id), "publish", "ctl00$content$title$f", title);
            }

            var revisions = _web.Get("/admin/content/revisions.aspx?id=" + id);
            Assert.Contains("Second title", revisions.Text);
            // The trailing "<" means "#1" can match only revision 1's row, not "#10" or "#11".
            var view = Click(revisions, "#1<", "Revert");
            // After reverting, the page lands on the content view.
            Assert.Equal("/admin/content/default.aspx?id=" + id, view.Url);
            Assert.Equal("First title", _web.Run(new Setup { ID = id }.GetTitle));
            // Reverting keeps the later revisions listed.
            Assert.Contains("Third title", _web.Get("/admin/content/revisions.aspx?id=" + id).Text);
        }

        [Fact]
        public void CommentsPostedByVisitorsAreModeratedOnTheContentViewAndEditedOnTheCommentPage()
        {
            var id = Page("Discussed");
            // Turns commenting on (ReadWrite) in the page properties so that visitors can post.
            _web.PostBack(_web.Get("/admin/content/properties.aspx?id=" + id), "save", "commenting", "ReadWrite");
            SignedIn(null, () =>
            {
                _web.PostBack(_web.Get("/discussed"), "post", "name", "Ann", "email", "ann@example.com", "body", "Nice page");
                // The second comment has no email field.
                _web.PostBack(_web.Get("/discussed"), "post", "name", "Bob", "body", "Buy pills");
            });

            // Each moderation click works on the page returned by the previous one, so the row
            // links stay current.
            var view = Click(_web.Get("/admin/content/default.aspx?id=" + id), "Nice page", "Reject");
            Assert.Contains("by Ann (Rejected)", view.Text);
            view = Click(view, "Nice page", "Approve");
            Assert.Contains("by Ann (Approved)", view.Text);
            view = Click(view, "Buy pills", "Delete");
            Assert.DoesNotContain("Buy pills", view.Text);

            // Takes the first Edit link that points at the comment edit page.
            var href = Regex.Match(view.Text, @"href=""([^""]*comment/edit\.aspx[^""]*)"">Edit<").Groups[1].Value;
            // HtmlDecode turns the attribute's encoded entities (such as &amp;) back into a usable
            // URL.
            view = _web.PostBack(_web.Get(System.Net.WebUtility.HtmlDecode(href)), "save", "text", "Nice page, thanks", "status", "Flagged");
            // Tags are stripped because the status text sits inside markup.
            Assert.Contains("by Ann (Flagged)", Regex.Replace(view.Text, "<[^>]+>", ""));
            Assert.Contains("Nice page, thanks", view.Text);
        }

        // Runs what a user does signed in (username) or as a visitor (null), then signs the administrator back in.
        private void SignedIn(string username, Action action)
        {
            // The cookies are copied out first, because Clear empties the same collection.
            var admin = _web.Cookies.ToDictionary(x => x.Key, x => x.Value);
            try
            {
                _web.Cookies.Clear();
                if (username != null)
                {
                    _web.SignIn(username);
                }
                // Runs inside try, so the finally block restores the administrator even when an
                // assertion in action throws.
                action();
            }
            finally
            {
                _web.Cookies.Clear();
                foreach (var cookie in admin)
                {
                    _web.Cookies[cookie.Key] = cookie.Value;
                }
            }
        }

        [Fact]
        public void EditorsDeniedEditOnAPageAreRefusedThereAndAllowedOnItsSibling()
        {
            // Creates the user "editor" and gets the Editors role's ID.
            var editors = _web.Run(new Setup { Title = "editor" }.Editor);
            // Used both as the ace value and as the prefix of each permission field name.
            var role = "role:" + editors;
            var parent = Page("Section");
            var closed = Page("Closed", parent);
            var open = Page("Open", parent);

            // Editors may read, create, edit and delete the section and its pages, but not edit the closed page.
            _web.PostBack(_web.Get("/admin/content/permissions.aspx?id=" + parent), "save", "method", "3", "ace", role, role + ":1", "1", role + ":2", "1", role + ":4", "1", role + ":8", "1");
            // Sets the role's field ":4" to 2 on the closed page only.
            _web.PostBack(_web.Get("/admin/content/permissions.aspx?id=" + closed), "save", "ace", role, role + ":4", "2");
            // Reading the form back shows option 2 selected for that field, so the setting was
            // stored.
            Assert.Matches("name=\"" + role + ":4\">\\s*<option value=\"0\">None</option>\\s*<option value=\"1\">Allow</option>\\s*<option value=\"2\" selected>", _web.Get("/admin/content/permissions.aspx?id=" + closed).Text);

            SignedIn("editor", () =>
            {
                // As editor, the closed page's view offers no edit link and its edit page refuses
                // access. The open sibling shows both.
                Assert.DoesNotContain("edit.aspx?id=" + closed, _web.Get("/admin/content/default.aspx?id=" + closed).Text);
                Assert.Contains("You do not have access to this item.", _web.Get("/admin/content/edit.aspx?id=" + closed).Text);
                Assert.Contains("edit.aspx?id=" + open, _web.Get("/admin/content/default.aspx?id=" + open).Text);
                Assert.Contains("value=\"Open\"", _web.Get("/admin/content/edit.aspx?id=" + open).Text);
            });
        }

        [Fact]
        public void APageIsCopiedWithItsSubPageUnderAnotherAndTheSubPageMovedToTheRoot()
        {
            var source = Page("Original");
            var sub = Page("Sub", source);
            var target = Page("Destination");
            // Reads the default site's language inside the hosted domain. The clipboard API needs
            // it on each call.
            var lid = "languageID=" + _web.Run(() => ServiceLocator.Get<SiteService>().GetDefault().LanguageID);

            // Puts the source on the clipboard as a copy. Recursive processing then pastes it with
            // its sub-page under the target.
            Api("setclipboard", lid + "&area=site&isCopy=true&contentID=" + source);
            Assert.Contains("\"ok\"", Api("processclipboard", lid + "&recursive=true&contentID=" + target));
            // Single asserts the target has exactly one child, the copy.
            var copy = _web.Run(new Setup { ID = target }.Children).Single();
            Assert.EndsWith(" Original", copy);
            var copyID = int.Parse(copy.Split(' ')[0]);
            Assert.EndsWith(" Sub", _web.Run(new Setup { ID = copyID }.Children).Single());
            // Copying leaves the source's own sub-page where it was.
            Assert.Equal(new[] { sub + " Sub" }, _web.Run(new Setup { ID = source }.Children));

            // isCopy=false cuts instead, and contentID=0 pastes at the root, so the sub-page loses
            // its parent.
            Api("setclipboard", lid + "&area=site&isCopy=false&contentID=" + sub);
            Assert.Contains("\"ok\"", Api("processclipboard", lid + "&recursive=false&contentID=0"));
            Assert.Null(_web.Run(new Setup { ID = sub }.GetParentID));

            // Nothing moves below itself.
            Api("setclipboard", lid + "&area=site&isCopy=false&contentID=" + copyID);
            // Pasting the copy under itself returns an error, and the next line checks its parent
            // is still the target.
            Assert.Contains("\"error\"", Api("processclipboard", lid + "&recursive=false&contentID=" + copyID));
            Assert.Equal(target, _web.Run(new Setup { ID = copyID }.GetParentID));
        }
    }
}
