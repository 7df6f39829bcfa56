/*
 * Runs the admin manage pages end to end against one hosted site that is installed and signed in
 * as the administrator. xUnit creates SignedInWebHost once and shares it with every test in
 * ManagePageTests, so users, roles, sites, settings and cookies carry over from test to test.
 * Pages are driven with Get and PostBack, and results are checked either in the returned HTML or
 * through services called inside the host via _web.Run. Tests that sign in as someone else or
 * change a setting copy the admin cookies or the setting first and restore them afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using MailServer;
using Sysazo.Core.Services;
using Xunit;

namespace Sysazo.Tests
{
    public class SignedInWebHost : IDisposable
    {
        public WebHost Web { get; } = new WebHost();

        public SignedInWebHost()
        {
            // Install runs before SignIn, so each test starts with an installed site and an
            // administrator session.
            Web.Install();
            Web.SignIn();
        }

        public void Dispose()
        {
            Web.Dispose();
        }
    }

    /// <summary>
    /// The manage pages of users, roles, sites and the system, signed in as the administrator on one hosted site.
    /// </summary>
    public class ManagePageTests : IClassFixture<SignedInWebHost>
    {
        /// <summary>
        /// This is the one shared host, so a test that leaves the cookies or settings changed
        /// affects the tests that follow.
        /// </summary>
        private readonly WebHost _web;

        public ManagePageTests(SignedInWebHost host)
        {
            _web = host.Web;
        }

        [Fact]
        public void AUserWithARoleAndAPolicySignsInToWhatItMayAndIsRefusedOnceDisabled()
        {
            // The ID is read inside the host and turned into a string because all posted form
            // values are strings.
            var editors = _web.Run(() => ServiceLocator.Get<UserService>().GetRole("Editors").ID).ToString();
            // Alternating field names and values; the roles field carries the Editors role ID.
            var user = new[] { "name", "Ed Itor", "username", "ed", "email", "ed@example.com", "password", "secret2", "repeatpassword", "secret2", "ctl00$content$roles$f", editors, "policy4", "1" };
            Assert.Contains("uid=", _web.PostBack(_web.Get("/admin/manage/user/edit.aspx"), "save", user).Text);
            // Posting the same form a second time must be refused for the duplicate username.
            Assert.Contains("The username ed already exists.", _web.PostBack(_web.Get("/admin/manage/user/edit.aspx"), "save", user).Text);
            var id = _web.Run(() => ServiceLocator.Get<UserService>().GetByUsername("ed").ID);
            Assert.Contains("\"Username\":\"ed\"", _web.Get("/admin/api/user/searchusers?Text=ed").Text);

            // The admin cookies are copied before clearing; the finally block puts them back even
            // when an assertion fails, so later tests stay signed in.
            var admin = new Dictionary<string, string>(_web.Cookies);
            try
            {
                _web.Cookies.Clear();
                var dashboard = _web.SignIn("ed", "secret2");
                Assert.EndsWith("/admin/default.aspx", dashboard.Url);
                Assert.Contains("admin/manage/default.aspx", dashboard.Text);
                // Ed may open the dashboard and sees the manage link, but the user list must not
                // answer with status 200.
                Assert.NotEqual(200, _web.Get("/admin/manage/user/default.aspx").Status);
                var adminID = _web.Run(() => ServiceLocator.Get<UserService>().GetByUsername("admin").ID);
                // Ed trying to disable the administrator must get an error status.
                Assert.Contains("\"Status\":\"error\"", _web.Post("/admin/api/user/updateuserstatus", "application/x-www-form-urlencoded", System.Text.Encoding.UTF8.GetBytes("enabled=false&userID=" + adminID)).Text);

                _web.Cookies.Clear();
                foreach (var x in admin) _web.Cookies[x.Key] = x.Value;
                var list = _web.Get("/admin/manage/user/default.aspx");
                // Row finds the changestate postback target in Ed's row; posting it shows Ed as
                // disabled.
                Assert.Contains("Ed Itor (disabled)", _web.PostBack(list, Row(list, "uid=" + id, "changestate")).Text);
                _web.Cookies.Clear();
                // A disabled user's sign-in must end on the login page.
                Assert.Contains("/admin/login.aspx", _web.SignIn("ed", "secret2").Url);
            }
            finally
            {
                _web.Cookies.Clear();
                foreach (var x in admin) _web.Cookies[x.Key] = x.Value;
            }

            var page = _web.Get("/admin/manage/user/default.aspx");
            // the bulk button deletes the checked users
            Assert.DoesNotContain("uid=" + id, _web.PostBack(page, "ctl00$content$delete", "useritem", id.ToString()).Text);
            page = _web.Get("/admin/manage/user/default.aspx?action=deleted");
            // In the list opened with action=deleted, the row's delete control is posted, and
            // afterwards Ed appears again in the main list.
            _web.PostBack(page, Row(page, "uid=" + id, "delete"));
            Assert.Contains("uid=" + id, _web.Get("/admin/manage/user/default.aspx").Text);
        }

        [Fact]
        public void ARoleWithPoliciesAndAMemberIsRenamedAndDeleted()
        {
            // Members value 1 is the user whose roles are read with GetRolesByUser(1) below.
            var list = _web.PostBack(_web.Get("/admin/manage/role/edit.aspx"), "save", "name", "Writers", "description", "They write", "ctl00$content$members$f", "1", "policy2", "1", "policy5", "2");
            var id = _web.Run(() => ServiceLocator.Get<UserService>().GetRole("Writers").ID);
            Assert.Contains("gid=" + id + "\">Writers", list.Text);
            Assert.Contains(_web.Run(() => ServiceLocator.Get<UserService>().GetRolesByUser(1).Select(x => x.Name).ToList()), x => x == "Writers");

            var edit = _web.Get("/admin/manage/role/edit.aspx?gid=" + id);
            // The edit page must render the posted policy values as checked inputs.
            Assert.Matches("policy2\\$f\"[^>]*value=\"1\" checked", edit.Text);
            Assert.Matches("policy5\\$f\"[^>]*value=\"2\" checked", edit.Text);
            // Renaming keeps the same gid, so the list link now reads Authors.
            Assert.Contains("gid=" + id + "\">Authors", _web.PostBack(edit, "save", "name", "Authors").Text);

            Assert.DoesNotContain("gid=" + id + "\"", _web.PostBack(_web.Get("/admin/manage/role/edit.aspx?gid=" + id), "delete").Text);
        }

        [Fact]
        public void ASecondSiteWithItsHostNameBecomesTheDefaultAndTheFirstGetsALanguage()
        {
            // Adds a second site answering to the host name second.example.
            var list = _web.PostBack(_web.Get("/admin/manage/site/edit.aspx?action=addsite"), "save", "sitename", "second", "name", "Second site", "languages", "sv", "enabled", "on", "alias", "second.example");
            Assert.Contains("second.example", list.Text);
            var first = _web.Run(() => ServiceLocator.Get<SiteService>().GetDefault().ID);
            // Adds a German language to the default site under its own host name.
            list = _web.PostBack(_web.Get("/admin/manage/site/edit.aspx?siteid=" + first + "&action=addlanguage"), "save", "name", "Meine Seite", "languages", "de", "enabled", "on", "alias", "de.example");
            Assert.Contains("de.example", list.Text);

            var second = _web.Run(() => ServiceLocator.Get<SiteService>().GetByHostNameInternal("second.example", out _).ID);
            Assert.Contains("\"Status\":\"ok\"", _web.Post("/admin/api/content/SetDefaultSite", "application/x-www-form-urlencoded", System.Text.Encoding.UTF8.GetBytes("siteID=" + second)).Text);
            // Once the second site is the default, a host name bound to no site resolves to it.
            Assert.Equal("second", _web.Run(() => ServiceLocator.Get<SiteService>().GetByHostNameInternal("unbound.example", out _).SystemName));
            Assert.Equal("de", _web.Run(() => ServiceLocator.Get<SiteService>().GetByHostNameInternal("de.example", out _).LanguageCode));
        }

        [Fact]
        public void TheSystemPageShowsVersionsSizesAndLogsAndSendsATestMail()
        {
            // ToString(3) keeps major, minor and build, for example "1.2.3" from version 1.2.3.4.
            Assert.Contains(typeof(SiteService).Assembly.GetName().Version.ToString(3), _web.Get("/admin/manage/system/default.aspx").Text);
            Assert.Contains("Database", _web.Get("/admin/manage/system/default.aspx?tab=usage").Text);
            var logs = Path.Combine(_web.Directory, "App_Data", "Logs");
            File.WriteAllText(Path.Combine(logs, "old.log"), "old entries");
            // v= returns the log text itself, and d= sends it with an attachment disposition.
            Assert.Equal("old entries", _web.Get("/admin/manage/system/default.aspx?v=old.log").Text);
            Assert.Contains("attachment", _web.Get("/admin/manage/system/default.aspx?d=old.log").Header("Content-Disposition"));
            var page = _web.Get("/admin/manage/system/default.aspx?tab=logs");
            Assert.Contains("old.log", page.Text);
            // A postback aimed at the page with the file name as argument must delete that log.
            _web.PostBack(page, null, "__EVENTTARGET", "__Page", "__EVENTARGUMENT", "old.log");
            Assert.False(File.Exists(Path.Combine(logs, "old.log")));

            // The mail listener uses the SMTP port from web.config and is started before sending
            // and stopped in finally.
            var smtp = XDocument.Load(Path.Combine(_web.Directory, "web.config")).Descendants("network").Single();
            var mail = Path.Combine(_web.Directory, "App_Data", "Mail");
            var server = new SmtpStandIn((int)smtp.Attribute("port"), mail);
            server.Start();
            try
            {
                Assert.Contains("Mail successfully sent", _web.PostBack(_web.Get("/admin/manage/system/default.aspx?tab=mail"), "sendMail", "email", "me@example.com").Text);
            }
            finally
            {
                server.Stop();
            }
            // Exactly one mail file must exist, addressed to the given recipient.
            Assert.Contains("To: me@example.com", File.ReadAllText(Directory.GetFiles(mail).Single()));

            // Clearing the cache lands on the cache tab.
            Assert.EndsWith("tab=cache", _web.PostBack(_web.Get("/admin/manage/system/default.aspx"), "clearCache").Url);
            // In this hosted environment the update action must report that the site could not be
            // updated.
            Assert.Contains("could not be updated", _web.PostBack(_web.Get("/admin/manage/system/default.aspx"), "update").Text);
        }

        [Fact]
        public void SettingsKeepACustomSettingAndTurnOffPasswordReset()
        {
            // An empty allowPasswordReset turns the option off; the mkey and mval fields add one
            // custom setting.
            _web.PostBack(_web.Get("/admin/manage/system/settings.aspx"), "save", "allowPasswordReset", "", "mkeycustomsettings", "greeting", "mvalcustomsettings", "hello");
            Assert.Equal("hello", _web.Run(() => ServiceLocator.Get<SettingService>().GetGlobalSetting<string>("greeting", null)));
            Assert.Contains("value=\"greeting\"", _web.Get("/admin/manage/system/settings.aspx").Text);

            var admin = new Dictionary<string, string>(_web.Cookies);
            _web.Cookies.Clear();
            // Signed out, the login page must offer no password reset.
            Assert.DoesNotContain("passwordreset", _web.Get("/admin/login.aspx").Text);
            foreach (var x in admin) _web.Cookies[x.Key] = x.Value;
            // Turns password reset back on so later tests see the default.
            _web.PostBack(_web.Get("/admin/manage/system/settings.aspx"), "save", "allowPasswordReset", "on");
        }

        // The postback target of a control in the list row that holds marker.
        private static string Row(WebResult page, string marker, string control)
        {
            // Splitting on "<tr" gives one piece per table row; Single throws unless exactly one
            // row holds the marker.
            var row = Regex.Split(page.Text, "<tr").Single(x => x.Contains(marker));
            // &#39; is the HTML-encoded apostrophe; group 1 is the postback target ending in
            // $control, and it is empty when nothing matches.
            return Regex.Match(row, @"__doPostBack\(&#39;([^&]*\$" + control + ")&#39;").Groups[1].Value;
        }
    }
}
