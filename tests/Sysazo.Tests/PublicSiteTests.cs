using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using Sysazo.Core;
using Sysazo.Core.Model;
using Sysazo.Core.Search;
using Sysazo.Core.Services;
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
        public readonly WebHost Web = new WebHost();

        public PublicSite()
        {
            Web.Install();
        }

        // In the hosted domain: the administrator works on the default site.
        internal static void AsAdmin()
        {
            SysazoContext.Current.Site = ServiceLocator.Get<SiteService>().GetDefault();
            SysazoContext.Current.User = ServiceLocator.Get<UserService>().Authenticate("admin", "secret1");
        }

        // In the hosted domain: the administrator inserts the item; its ID.
        internal static int Insert(Content content, int? parentID = null)
        {
            AsAdmin();
            content.ParentID = parentID;
            content.LanguageID = content.LanguageID == 0 ? SysazoContext.Current.Site.LanguageID : content.LanguageID;
            ServiceLocator.Get<ContentService>().Insert(content);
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
            _web.Run(() => PublicSite.Insert(new Page { Title = "About", Body = "<p>About us</p>" }));
            _web.Run(() => PublicSite.Insert(new Page { Title = "Draft", Body = "<p>Not yet</p>", IsPublished = false }));
            _web.Run(() => PublicSite.Insert(new Link { Title = "Elsewhere", ExternalLink = "http://example.com/" }));

            var home = _web.Get("/");
            Assert.Equal(200, home.Status);
            Assert.Contains("<h1>Home</h1>", home.Text);
            Assert.Contains("<a href=\"/about\">About</a>", home.Text);
            Assert.DoesNotContain("/draft", home.Text);

            var about = _web.Get("/about");
            Assert.Contains("<p>About us</p>", about.Text);
            Assert.Contains("<li class=\"selected\"><a href=\"/about\">", about.Text);

            Assert.Equal(404, _web.Get("/draft").Status);
            Assert.Equal(404, _web.Get("/missing").Status);

            _web.FollowRedirects = false;
            var link = _web.Get("/elsewhere");
            _web.FollowRedirects = true;
            Assert.Equal(302, link.Status);
            Assert.Equal("http://example.com/", link.Header("Location"));
        }

        [Fact]
        public void VisitorsCommentWhereCommentingIsOpenAndSeeApprovedComments()
        {
            _web.Run(() => PublicSite.Insert(new Page { Title = "Guestbook", CommentingInternal = Commenting.ReadWrite }));
            _web.Run(() => PublicSite.Insert(new Page { Title = "Quiet" }));

            var page = _web.Get("/guestbook");
            var refused = _web.PostBack(page, "post", "name", "Ann", "body", "");
            Assert.Contains("The Body field is required.", refused.Text);

            var posted = _web.PostBack(page, "post", "name", "Ann", "email", "ann@example.com", "body", "Nice page");
            Assert.Equal("/guestbook", posted.Url);
            Assert.Contains("<p>Nice page</p>", posted.Text);
            Assert.Contains("gravatar.com/avatar/", posted.Text);
            Assert.Equal(1, _web.Run(() => ServiceLocator.Get<CommentService>().GetCount()));

            _web.Run(() =>
            {
                PublicSite.AsAdmin();
                var comment = ServiceLocator.Get<CommentService>().Search(new CommentQuery()).Single();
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
            Assert.Empty(Directory.GetFiles(mail));

            var sent = _web.PostBack(page, "submit", "YourName", "Bob", "Message", "Hello there");
            Assert.Contains("<p>We got it</p>", sent.Text);

            var results = _web.Run(() =>
            {
                PublicSite.AsAdmin();
                var holder = ServiceLocator.Get<ContentService>().GetBySlug("contact-us");
                return holder.Children.OfType<ContactForm>().Select(x => x.YourName + ": " + x.Message).ToArray();
            });
            Assert.Equal(new[] { "Bob: Hello there" }, results);

            var message = File.ReadAllText(Directory.GetFiles(mail).Single());
            Assert.Contains("To: office@example.com", message);
            Assert.Contains("Subject: Contact", message);
            Assert.Contains("Your name: Bob", message);
        }
    }
}
