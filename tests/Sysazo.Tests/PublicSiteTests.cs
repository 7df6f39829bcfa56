/*
 * Exercises the public side of one installed site. The PublicSite fixture installs it once for the
 * class. Each test creates its content inside Run through PublicSite.Insert, which signs in the
 * administrator in the hosted context. The test then requests public URLs anonymously and checks
 * the HTML, status codes, stored records and mail files. Content from earlier tests stays on the
 * shared site, so each test uses titles, and so slugs, of its own. SiteTests uses the same helpers
 * to check the template choice and how a language is picked by path prefix, cookie and host
 * binding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using Sysazo.Core;
using Sysazo.Core.Model;
using Sysazo.Core.Search;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Modules.BlogModule;
using Sysazo.Lemoon.Modules.CoreModule;
using Sysazo.Lemoon.Modules.FormModule;
using Xunit;
using Page = Sysazo.Lemoon.Modules.CoreModule.Page;

namespace Sysazo.Tests
{
    /// <summary>
    /// A form type as the form designer generates it (found in the hosted domain, where this assembly is loaded).
    /// </summary>
    [Serializable]
    [Render(Name = "Contact")]
    [DefaultValues("IsEnabled", true, "IsSearchable", false, "DisplayInMenu", DisplayInMenu.Never)]
    public class ContactForm : FormContent
    {
        /// <summary>
        /// Required validation reports the field by its Render name, so a missing value reads "Your
        /// name is required."
        /// </summary>
        [Persisted, Required, Render(Name = "Your name", Weight = 10)]
        public string YourName { get; set; }

        [Persisted, Render(Name = "Message", Weight = 20)]
        public string Message { get; set; }
    }

    /// <summary>
    /// One installed site for the class, visited anonymously; the content is made through the services in the
    /// hosted domain, as the administrator.
    /// </summary>
    public class PublicSite : IDisposable
    {
        /// <summary>
        /// One host for every test of a fixture class. A test that switches FollowRedirects off
        /// switches it back on for the next test.
        /// </summary>
        public readonly WebHost Web = new WebHost();

        public PublicSite()
        {
            // Installs in the constructor, so the site exists before any test of the class runs.
            Web.Install();
        }

        // In the hosted domain: the administrator works on the default site.
        internal static void AsAdmin()
        {
            // Sets the context site first, then authenticates with the administrator credentials
            // the install created.
            SysazoContext.Current.Site = ServiceLocator.Get<SiteService>().GetDefault();
            SysazoContext.Current.User = ServiceLocator.Get<UserService>().Authenticate("admin", "secret1");
        }

        // In the hosted domain: the administrator inserts the item; its ID.
        internal static int Insert(Content content, int? parentID = null)
        {
            // Sets the administrator context anew on each call, so Insert works in any Run,
            // including nested calls.
            AsAdmin();
            content.ParentID = parentID;
            // A LanguageID of 0 means none was given, and the item takes the site's language. An
            // explicit ID, such as the sv language in SiteTests, is kept.
            content.LanguageID = content.LanguageID == 0 ? SysazoContext.Current.Site.LanguageID : content.LanguageID;
            ServiceLocator.Get<ContentService>().Insert(content);
            // The ID is read back from the object after ContentService.Insert, which sets it.
            return content.ID;
        }

        public void Dispose()
        {
            Web.Dispose();
        }
    }

    public class PublicSiteTests : IClassFixture<PublicSite>
    {
        private readonly WebHost _web;

        public PublicSiteTests(PublicSite site)
        {
            _web = site.Web;
        }

        [Fact]
        public void ServesPublishedPagesThroughTheirTemplatesWithTheMenu()
        {
            _web.Run(() =>
            {
                var page = new Page { Title = "About", Body = "<p>About us</p>" };
                // A page-level description, which the about page renders in place of the site's
                // own.
                page.MetaData[SEOHelper.MetaDescriptionKey] = "Who we are";
                PublicSite.Insert(page);
                var site = SysazoContext.Current.Site;
                // Site-wide metadata: the analytics ID appears in the page script, and the
                // description is the fallback for pages without one.
                site.MetaData[SEOHelper.AnalyticsIDKey] = "UA-1234-5";
                site.MetaData[SEOHelper.MetaDescriptionKey] = "Our site";
                ServiceLocator.Get<SiteService>().Update(site);
                // the editor's SEO tab stores an empty field as an empty text
                var plain = new Page { Title = "Plain" };
                // An empty description counts as none, so /plain shows the site's description.
                plain.MetaData[SEOHelper.MetaDescriptionKey] = "";
                PublicSite.Insert(plain);
            });
            // An unpublished page is left out of the menu and answers 404.
            _web.Run(() => PublicSite.Insert(new Page { Title = "Draft", Body = "<p>Not yet</p>", IsPublished = false }));
            // A Link item redirects its slug to its external address.
            _web.Run(() => PublicSite.Insert(new Link { Title = "Elsewhere", ExternalLink = "http://example.com/" }));

            var home = _web.Get("/");
            Assert.Equal(200, home.Status);
            // The home page comes from the install.
            Assert.Contains("<h1>Home</h1>", home.Text);
            Assert.Contains("<a href=\"/about\">About</a>", home.Text);
            Assert.DoesNotContain("/draft", home.Text);

            var about = _web.Get("/about");
            Assert.Contains("<p>About us</p>", about.Text);
            Assert.Contains("<li class=\"selected\"><a href=\"/about\">", about.Text);
            // The title is the page title, a bar, then the site title.
            Assert.Contains("<title>About | My site</title>", about.Text);
            Assert.Contains("<meta name=\"description\" content=\"Who we are\" />", about.Text);
            Assert.Contains("ga('create', 'UA-1234-5'", about.Text);
            Assert.Contains("<meta name=\"description\" content=\"Our site\" />", _web.Get("/plain").Text);

            Assert.Equal(404, _web.Get("/draft").Status);
            Assert.Equal(404, _web.Get("/missing").Status);

            // Redirects are switched off only for this request and on again at once, because the
            // host is shared.
            _web.FollowRedirects = false;
            var link = _web.Get("/elsewhere");
            _web.FollowRedirects = true;
            Assert.Equal(302, link.Status);
            Assert.Equal("http://example.com/", link.Header("Location"));
        }

        [Fact]
        public void VisitorsCommentWhereCommentingIsOpenAndSeeApprovedComments()
        {
            // Commenting is opened only on this page. The quiet page keeps the default and renders
            // no comments section.
            _web.Run(() => PublicSite.Insert(new Page { Title = "Guestbook", CommentingInternal = Commenting.ReadWrite }));
            _web.Run(() => PublicSite.Insert(new Page { Title = "Quiet" }));

            var page = _web.Get("/guestbook");
            // An empty body fails the required check, and no comment is stored.
            var refused = _web.PostBack(page, "post", "name", "Ann", "body", "");
            Assert.Contains("The Body field is required.", refused.Text);

            var posted = _web.PostBack(page, "post", "name", "Ann", "email", "ann@example.com", "body", "Nice page");
            // A stored comment ends back on the page's own URL, which shows it.
            Assert.Equal("/guestbook", posted.Url);
            Assert.Contains("<p>Nice page</p>", posted.Text);
            // The given email produces a gravatar image.
            Assert.Contains("gravatar.com/avatar/", posted.Text);
            // Counts 1, because this is the only test in the class that posts a comment.
            Assert.Equal(1, _web.Run(() => ServiceLocator.Get<CommentService>().GetCount()));

            _web.Run(() =>
            {
                PublicSite.AsAdmin();
                var comment = ServiceLocator.Get<CommentService>().Search(new CommentQuery()).Single();
                // Only approved comments are shown, so a rejected comment disappears from the
                // page.
                comment.Status = CommentStatus.Rejected;
                ServiceLocator.Get<CommentService>().Update(comment);
            });
            Assert.DoesNotContain("Nice page", _web.Get("/guestbook").Text);

            var quiet = _web.Get("/quiet");
            Assert.Equal(200, quiet.Status);
            Assert.DoesNotContain("id=\"comments\"", quiet.Text);
        }

        [Fact]
        public void FormSubmissionsAreValidatedStoredMailedAndRedirected()
        {
            // FormContentID names the form type by its full type name. The Thanks page is inserted
            // while the initializer runs, before the outer Insert, so its ID is known for the
            // redirect.
            _web.Run(() => PublicSite.Insert(new FormHolder
            {
                Title = "Contact us",
                FormContentID = typeof(ContactForm).FullName,
                EmailReceiver = "office@example.com",
                EmailSubject = "Contact",
                Redirect = new ContentRef { ID = PublicSite.Insert(new Page { Title = "Thanks", Body = "<p>We got it</p>" }) }
            }));
            var mail = Path.Combine(_web.Directory, "App_Data", "Mail");

            var page = _web.Get("/contact-us");
            Assert.Contains("Your name", page.Text);

            var refused = _web.PostBack(page, "submit", "YourName", "", "Message", "Hi");
            Assert.Contains("Your name is required.", refused.Text);
            // A refused submission sends no mail.
            Assert.Empty(Directory.GetFiles(mail));

            var sent = _web.PostBack(page, "submit", "YourName", "Bob", "Message", "Hello there");
            // A valid submission is redirected to the Thanks page.
            Assert.Contains("<p>We got it</p>", sent.Text);

            var results = _web.Run(() =>
            {
                PublicSite.AsAdmin();
                var holder = ServiceLocator.Get<ContentService>().GetBySlug("contact-us");
                // Each submission is stored as a ContactForm child of the holder.
                return holder.Children.OfType<ContactForm>().Select(x => x.YourName + ": " + x.Message).ToArray();
            });
            Assert.Equal(new[] { "Bob: Hello there" }, results);

            // Single requires exactly one mail for the one valid submission.
            var message = File.ReadAllText(Directory.GetFiles(mail).Single());
            Assert.Contains("To: office@example.com", message);
            Assert.Contains("Subject: Contact", message);
            // The mail lists each field as its Render name, a colon and the value.
            Assert.Contains("Your name: Bob", message);
        }

        [Fact]
        public void BlogListsItsEntriesNewestFirstWithArchiveAndTags()
        {
            _web.Run(() =>
            {
                // The blog's ID is the parent of both entries. Created is set explicitly, so the
                // archive months are fixed.
                var blog = PublicSite.Insert(new Blog { Title = "Journal", TagLine = "Notes" });
                PublicSite.Insert(new BlogEntry { Title = "Older entry", Body = "<p>One</p>", Created = new DateTime(2025, 3, 4), Tags = new List<string> { "mono", "cms" } }, blog);
                return PublicSite.Insert(new BlogEntry { Title = "Newer entry", Body = "<p>Two</p>", Created = new DateTime(2025, 5, 6), Tags = new List<string> { "cms" } }, blog);
            });

            var blogPage = _web.Get("/journal").Text;
            // Newest first: the May entry comes before the March entry on the page.
            Assert.True(blogPage.IndexOf("Newer entry") < blogPage.IndexOf("Older entry"));
            // Archive links filter by ?month=yyyy-MM, with the count of entries after the link.
            Assert.Contains("<a href=\"?month=2025-05\">May 2025</a> (1)", blogPage);
            Assert.Contains("<a href=\"?month=2025-03\">March 2025</a> (1)", blogPage);
            Assert.Contains(">cms</a>", blogPage);
            Assert.Contains(">mono</a>", blogPage);

            // A tag and a month each narrow the list to the matching entry.
            var tagged = _web.Get("/journal?tag=mono").Text;
            Assert.Contains("Older entry", tagged);
            Assert.DoesNotContain("Newer entry", tagged);
            var month = _web.Get("/journal?month=2025-05").Text;
            Assert.Contains("Newer entry", month);
            Assert.DoesNotContain("Older entry", month);

            // An entry's URL is its slug under the blog's path, and its tags link back to the
            // blog's tag filter.
            var entry = _web.Get("/journal/older-entry");
            Assert.Contains("<p>One</p>", entry.Text);
            Assert.Contains("<a href=\"/journal?tag=mono\">mono</a>", entry.Text);
        }

        [Fact]
        public void FeedsOfABlogInRssAndAtomAndFeedItems()
        {
            _web.Run(() =>
            {
                var blog = new Blog { Title = "Diary" };
                // With this metadata set, the blog page advertises a feed and /diary/feed serves
                // it.
                blog.MetaData["_lemoon_feed_Creates"] = true;
                var id = PublicSite.Insert(blog);
                PublicSite.Insert(new BlogEntry { Title = "Monday", Created = new DateTime(2025, 3, 3) }, id);
                PublicSite.Insert(new BlogEntry { Title = "Tuesday", Created = new DateTime(2025, 3, 4), Tags = new List<string> { "late" } }, id);
                // A feed item over the blog's items that carry the tag late, formatted as RSS.
                return PublicSite.Insert(new Feed { Title = "Late news", SyndicationRoot = new ContentRef { ID = id }, SearchTags = "late", MinDepth = 1, Formatter = "rss" });
            });

            var page = _web.Get("/diary").Text;
            // The advertised feed address starts with the $ language prefix that SiteTests also
            // uses.
            Assert.Contains("type=\"application/rss+xml\" title=\"Diary\" href=\"/$", page);

            var rss = _web.Get("/diary/feed");
            Assert.Equal(200, rss.Status);
            Assert.Contains("<rss", rss.Text);
            // RSS items are newest first, so Tuesday comes before Monday.
            Assert.True(rss.Text.IndexOf("<title>Tuesday</title>") < rss.Text.IndexOf("<title>Monday</title>"));
            // Asking for the blog's comments feed answers 404.
            Assert.Equal(404, _web.Get("/diary/feed?type=comments").Status);

            // A feed item: the items of its root that its search finds.
            var custom = _web.Get("/late-news").Text;
            Assert.Contains("<title>Tuesday</title>", custom);
            Assert.DoesNotContain("<title>Monday</title>", custom);

            _web.Run(() =>
            {
                PublicSite.AsAdmin();
                var blog = ServiceLocator.Get<ContentService>().GetBySlug("diary");
                // The feed format is read from the blog's metadata, so after this update the same
                // URL serves Atom.
                blog.MetaData["_lemoon_feed_format"] = "atom";
                ServiceLocator.Get<ContentService>().Update(blog);
            });
            var atom = _web.Get("/diary/feed").Text;
            Assert.Contains("<feed xmlns=\"http://www.w3.org/2005/Atom\"", atom);
            // Splitting on "<entry>" gives one more piece than there are entries, so minus one
            // counts them: 2.
            Assert.Equal(2, atom.Split(new[] { "<entry>" }, StringSplitOptions.None).Length - 1);
        }
    }
}

namespace Sysazo.Tests
{
    /// <summary>
    /// Site settings: the template choice, and the languages and host bindings by which a request finds its site.
    /// </summary>
    public class SiteTests : IClassFixture<SignedInSite>
    {
        /// <summary>
        /// The site from the fixture, used by both tests.
        /// </summary>
        private readonly WebHost _web;

        public SiteTests(SignedInSite site)
        {
            _web = site.Web;
        }

        [Fact]
        public void TheSitePageOffersTheTemplatesOfTheTemplatesFolder()
        {
            // The default site's language ID selects which language's settings the edit page
            // shows.
            var site = _web.Run(() => ServiceLocator.Get<SiteService>().GetDefault().LanguageID);
            var edit = _web.Get("/admin/manage/site/edit.aspx?lid=" + site).Text;
            // The current template is selected, and each other template in the folder is offered
            // as an option.
            Assert.Contains("<option selected=\"selected\" value=\"~/Lemoon/Templates/DefaultTemplate.aspx\">DefaultTemplate</option>", edit);
            foreach (var template in new[] { "BlogEntryTemplate", "BlogTemplate", "FormTemplate", "LinkTemplate", "PageTemplate" })
            {
                Assert.Contains("<option value=\"~/Lemoon/Templates/" + template + ".aspx\">" + template + "</option>", edit);
            }
        }

        [Fact]
        public void LanguagesAreChosenByPathCookieAndHostBinding()
        {
            var sv = _web.Run(() =>
            {
                PublicSite.AsAdmin();
                // AddLanguage returns the new language. It is enabled and saved before a page is
                // inserted in it.
                var language = ServiceLocator.Get<SiteService>().AddLanguage(SysazoContext.Current.Site.ID, "sv");
                language.IsEnabled = true;
                ServiceLocator.Get<SiteService>().Update(language);
                PublicSite.Insert(new Page { Title = "Sida", Body = "<p>Hej</p>", LanguageID = language.LanguageID });
                return language.LanguageID;
            });

            // Not in the default language.
            Assert.Equal(404, _web.Get("/sida").Status);

            // $<lid> serves the language; ~<lid> keeps it in a cookie and goes on without the prefix.
            Assert.Contains("<p>Hej</p>", _web.Get("/$" + sv + "/sida").Text);
            _web.FollowRedirects = false;
            var chosen = _web.Get("/~" + sv + "/sida");
            _web.FollowRedirects = true;
            // The redirect is absolute and drops the ~ prefix. The cookie now holds the language
            // ID.
            Assert.Equal("http://localhost/sida", chosen.Header("Location"));
            Assert.Equal(sv.ToString(), _web.Cookies["Lemoon.Public.Language"]);
            // The cookie alone now selects sv for the plain path.
            Assert.Contains("<html lang=\"sv\">", _web.Get("/sida").Text);

            // A host name bound to the language serves it whatever the cookie says.
            _web.Cookies.Remove("Lemoon.Public.Language");
            _web.Run(() =>
            {
                PublicSite.AsAdmin();
                var site = ServiceLocator.Get<SiteService>().GetDefault();
                var language = ServiceLocator.Get<SiteService>().GetLanguages(site.ID).Single(x => x.LanguageCode == "sv");
                // Binds localhost to the sv language of the default site.
                ServiceLocator.Get<SiteService>().SetBindings(site.ID, language.LanguageID, new List<Binding> { new Binding("localhost") });
            });
            // With no cookie, the host binding alone serves the sv page.
            Assert.Contains("<p>Hej</p>", _web.Get("/sida").Text);
        }
    }
}
