/*
 * Drives the admin pages end to end through an installed, signed-in WebHost, checking rendered
 * markup and the JSON answers of the admin API. xUnit builds a new instance for each test, so
 * every test starts from its own installation, and Dispose tears it down afterwards. Dashboard
 * checks read widgets back from the list-item markup the dashboard page writes. A short-lived
 * local HTTP listener acts as the feed source, so the feed widget runs without outside network
 * access.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Sysazo.Core.Services;
using Xunit;

namespace Sysazo.Tests
{
    /// <summary>
    /// The admin frame's jobs through its pages: dashboards and widgets, the manage hub, the own account, password reset.
    /// </summary>
    public class AdminFrameTests : IDisposable
    {
        /// <summary>
        /// Created per test instance; the constructor installs and signs in before any test body
        /// runs, so each test starts as the signed-in admin.
        /// </summary>
        private readonly WebHost _web = new WebHost();

        public AdminFrameTests()
        {
            _web.Install();
            _web.SignIn();
        }

        /// <summary>
        /// The action may carry its own query string, as savesettings does with an empty form body.
        /// </summary>
        private WebResult Api(string action, string form)
        {
            return _web.Post("/admin/api/" + action, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(form));
        }

        // Serves the document once on a loopback port of this machine, as a feed's server would; its address.
        private static string Serve(string document)
        {
            // Port 0 lets the system pick a free port; the TCP listener is opened only to learn
            // that number and is released so the HTTP listener can bind it. HttpListener needs the
            // prefix to end with a slash.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var address = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(address);
            listener.Start();
            // The task answers exactly one request and then stops the listener, so each served
            // document can be fetched once.
            Task.Run(() =>
            {
                var context = listener.GetContext();
                var body = Encoding.UTF8.GetBytes(document);
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
                listener.Stop();
            });
            return address;
        }

        private static string[] Widgets(WebResult page)
        {
            // Matches the item markup the dashboard writes for each widget and returns each id
            // attribute in page order.
            return Regex.Matches(page.Text, "<li class=\"widget w\\d+\" id=\"(\\d+)\">").Cast<Match>().Select(x => x.Groups[1].Value).ToArray();
        }

        [Fact]
        public void TheDashboardShowsItsWidgetsAndAddsAndRemovesOne()
        {
            var page = _web.Get("/admin/default.aspx");
            Assert.Equal(5, Widgets(page).Length);
            foreach (var title in new[] { "Locked items", "Recently updated", "Latest comments", "Statistics", "Support" })
            {
                Assert.Contains("<h3>" + title + "</h3>", page.Text);
            }
            // On the shared tab this item appears only with ManageDashboard, so the assertion also
            // shows that the signed-in admin holds that policy.
            Assert.Contains("LemoonDashboard.addWidget('Feed');", page.Text);

            // The widgets fill themselves from the admin API.
            Assert.Contains("\"Name\":\"Home\"", Api("content/getupdated", "PageIndex=0&PageSize=5").Text);
            Assert.Contains("\"users\":1", Api("content/getstatistics", "").Text);
            var feed = Api("external/getfeed", "pageIndex=0&pageSize=5&source=" + Uri.EscapeDataString(Serve("<feed xmlns=\"http://www.w3.org/2005/Atom\"><title>Example news</title>"
                + "<entry><title>First</title><link href=\"http://news.example/first\" /><summary>One</summary></entry></feed>"))).Text;
            Assert.Contains("\"title\":\"Example news\"", feed);
            Assert.Contains("\"link\":\"http://news.example/first\"", feed);

            // The insert answer carries the new widget's id as "id":N. The checks that follow look
            // for that number as a whole element of the widget list, not as a substring.
            var id = Regex.Match(Api("widget/insert", "name=Drafts&shared=true").Text, "\"id\":(\\d+)").Groups[1].Value;
            Assert.Contains(id, Widgets(_web.Get("/admin/default.aspx")));
            Api("widget/remove", "id=" + id);
            Assert.DoesNotContain(id, Widgets(_web.Get("/admin/default.aspx")));
            // a layout from a page opened before the removal still saves
            Assert.Contains("\"Status\":\"ok\"", Api("widget/savelayout", "layout=" + id + ":1:0;").Text);

            // My dashboard is the user's own: empty until a widget is added to it.
            Assert.Empty(Widgets(_web.Get("/admin/default.aspx?did=my")));
            // A private widget leaves the shared count alone, which is back to five after the
            // removal above.
            Api("widget/insert", "name=Statistics&shared=false");
            Assert.Single(Widgets(_web.Get("/admin/default.aspx?did=my")));
            Assert.Equal(5, Widgets(_web.Get("/admin/default.aspx")).Length);

            // a setting keeps its quotes in the page's widget settings
            var feedID = Regex.Match(Api("widget/insert", "name=Feed&shared=false").Text, "\"id\":(\\d+)").Groups[1].Value;
            // The source holds double quotes. q="a" is expected as q=\&quot;a\&quot;: each quote
            // is backslash-escaped in the widget settings, and the dashboard page then
            // attribute-encodes it.
            Api("widget/savesettings?id=" + feedID + "&source=" + Uri.EscapeDataString("http://news.example/?q=\"a\""), "");
            Assert.Contains("q=\\&quot;a\\&quot;", _web.Get("/admin/default.aspx?did=my").Text);
        }

        [Fact]
        public void TheManageHubLinksWhatThePoliciesAllow()
        {
            var page = _web.Get("/admin/manage/default.aspx");
            Assert.Equal(200, page.Status);
            Assert.Contains("href=\"user/default.aspx\"", page.Text);
            Assert.Contains("href=\"system/default.aspx\"", page.Text);
            // Workflow waits for its plugin; importing waits for Windows authentication.
            Assert.DoesNotContain("workflow/default.aspx", page.Text);
            Assert.DoesNotContain("user/import.aspx", page.Text);
        }

        [Fact]
        public void ChangingThePasswordNeedsTheOldOne()
        {
            var page = _web.Get("/admin/manage/user/changepassword.aspx");
            // The page returned by the failed attempt is posted again, so the second try starts
            // from its form state.
            page = _web.PostBack(page, "save", "oldpassword", "wrong12", "password", "newpass1", "verifypassword", "newpass1");
            Assert.Contains("Old password not correct.", page.Text);
            // secret1 is the password SignIn uses by default, as the failed default sign-in below
            // then confirms.
            _web.PostBack(page, "save", "oldpassword", "secret1", "password", "newpass1", "verifypassword", "newpass1");

            _web.Get("/admin/logout.aspx");
            // Landing on the login page again means the old password was refused.
            Assert.StartsWith("/admin/login.aspx", _web.SignIn().Url);
            Assert.Equal("/admin/default.aspx", _web.SignIn("admin", "newpass1").Url);
        }

        [Fact]
        public void TheProfileSetsTheAdminLanguageAndDeveloperMode()
        {
            Assert.DoesNotContain("class=\"devinfo\"", _web.Get("/admin/default.aspx").Text);

            var page = _web.Get("/admin/manage/user/userprofile.aspx");
            // The page kept is the response to the save postback.
            var dashboard = _web.PostBack(page, "save", "languages", "sv", "developerMode", "on");

            // The admin language choice is stored in this cookie.
            Assert.Equal("sv", _web.Cookies["Lemoon.Admin.Language"]);
            Assert.Contains("class=\"devinfo\"", dashboard.Text);
        }

        [Fact]
        public void APasswordResetMailsANewPasswordToAKnownAddress()
        {
            _web.Run(() =>
            {
                // Runs inside the host so the service locator returns the installed site's
                // UserService.
                var users = ServiceLocator.Get<UserService>();
                var admin = users.GetByUsername("admin");
                admin.Email = "admin@example.org";
                users.Update(admin);
            });
            // Signs out so the reset page is used without a session.
            _web.Get("/admin/logout.aspx");

            var page = _web.Get("/admin/message/passwordreset.aspx");
            page = _web.PostBack(page, "reset", "email", "nobody@example.org");
            Assert.Contains("No user has this email address.", page.Text);
            // An unknown address produces no mail file.
            Assert.Empty(Directory.GetFiles(Path.Combine(_web.Directory, "App_Data", "Mail")));

            _web.PostBack(page, "reset", "email", "admin@example.org");
            // Single fails unless exactly one mail file was written.
            var mail = File.ReadAllText(Directory.GetFiles(Path.Combine(_web.Directory, "App_Data", "Mail")).Single());
            Assert.Contains("To: admin@example.org", mail);
            // The default password no longer works once the reset has replaced it.
            Assert.StartsWith("/admin/login.aspx", _web.SignIn().Url);
        }

        public void Dispose()
        {
            _web.Dispose();
        }
    }
}
