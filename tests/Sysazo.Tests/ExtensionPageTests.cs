/*
 * Tests the admin's extension pages: designed content types, daemon settings and job queues,
 * plugin settings, a review workflow and form results. ExtensionSetup holds static helpers that
 * either run inside the hosted domain through Run or find a row's postback target in a list page.
 * ContentTypePageTests saves a type through the designer API, copies the generated source into a
 * second host's App_Code, then toggles, uses and deletes it. ExtensionPageTests shares one
 * signed-in site, so plugins toggled and users added in one test stay for the others. Tests that
 * act as another user clear the cookies and sign the administrator back in afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Sysazo.Core;
using Sysazo.Core.Daemons;
using Sysazo.Core.Model;
using Sysazo.Core.Security;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Modules.CoreModule;
using Sysazo.Lemoon.Modules.FormModule;
using Page = Sysazo.Lemoon.Modules.CoreModule.Page;
using Sysazo.Lemoon.Modules.WorkflowModule;
using Xunit;

namespace Sysazo.Tests
{
    /// <summary>
    /// What the extension tests find in a list and run in the hosted domain (a class without xunit's types).
    /// </summary>
    public static class ExtensionSetup
    {
        // The UniqueID of a row's button (e.g. "extra") in a list, the row found by a text in it (e.g. the ID).
        public static string RowButton(WebResult list, string row, string button)
        {
            // The search starts at the first occurrence of the row text, so the first matching
            // button after it wins; if the text is absent IndexOf returns -1 and Substring throws.
            var text = list.Text.Substring(list.Text.IndexOf(row, StringComparison.Ordinal));
            // Postback arguments are HTML-encoded with &#39; quotes, and the button is matched as
            // the last $-separated segment of the UniqueID.
            return Regex.Match(text, @"__doPostBack\(&#39;([^&]*\$" + button + ")&#39;").Groups[1].Value;
        }

        // Signs the administrator in for code run in the hosted domain, on the default site.
        public static void AsAdministrator()
        {
            // Set on the context so later service calls in the same run act as the administrator
            // on the default site.
            SysazoContext.Current.User = ServiceLocator.Get<UserService>().GetByUsername("admin");
            SysazoContext.Current.Site = ServiceLocator.Get<SiteService>().GetDefault();
        }

        // A user "writer" (password secret2) of the Editors role, who may read, create and edit under Home, and a
        // role Reviewers; the role's ID.
        public static int Writer()
        {
            // The inserts and the permission change below run as the administrator.
            AsAdministrator();
            var users = ServiceLocator.Get<UserService>();
            var writer = new User { Username = "writer", Name = "Wendy Writer", Email = "writer@example.com", IsApproved = true };
            // Insert fills writer.ID, which the role membership and the access entry then use.
            users.Insert(writer, "secret2");
            users.AddUserToRole(writer.ID, users.GetRole("Editors").ID);
            var reviewers = new Role { Name = "Reviewers" };
            users.InsertRole(reviewers);
            var home = SysazoContext.Current.Site.DefaultContentID.Value;
            var permissions = ServiceLocator.Get<PermissionService>();
            var acl = permissions.GetAccessControlList(EntityType.Content, home);
            // The entry joins the list read for Home and the whole list is written back, applied
            // to Home and every item under it.
            acl.Add(new AccessControlEntry { EntityType = EntityType.Content, EntityID = home, UserID = writer.ID, AllowMask = AccessMask.Read | AccessMask.Create | AccessMask.Edit });
            permissions.SetAccessControlList(EntityType.Content, home, acl, RecursionMethod.ItemAndDescendants);
            // Only the role's ID is returned; the writer is reached by username and password.
            return reviewers.ID;
        }

        // Inserts a page under Home as the administrator: its slug, or the name of the exception that refused it.
        public static string InsertPage()
        {
            AsAdministrator();
            // No slug is given, so it has to come from the title.
            var page = new Page { Title = "News of the day", ParentID = SysazoContext.Current.Site.DefaultContentID, LanguageID = SysazoContext.Current.Site.LanguageID };
            try
            {
                ServiceLocator.Get<ContentService>().Insert(page);
            }
            catch (Exception ex)
            {
                // The exception's type name stands in for the slug so the caller compares a single
                // string.
                return ex.GetType().Name;
            }
            return ServiceLocator.Get<ContentService>().Get(page.ID).Slug;
        }
    }

    /// <summary>
    /// Builds its own hosts: the designer's output must be in App_Code before a second site starts.
    /// </summary>
    public class ContentTypePageTests
    {
        /// <summary>
        /// Names the generated file and is the ctid in admin URLs.
        /// </summary>
        private const string Event = "Sysazo.Lemoon.Generated.ContentType.Event";

        [Fact]
        public void DesignsATypeThatTheSiteCompilesThenDisablesCreatesAndDeletesIt()
        {
            string source;
            // This site only designs the type; saving writes the generated source, read before the
            // host is disposed.
            using (var site = new SignedInSite())
            {
                // An empty display name is refused, with a form-specific message when the form
                // type is form.
                Assert.Contains("Please enter a name", Save(site.Web, "setting_displayname", ""));
                Assert.Contains("Please enter a name for the form", Save(site.Web, "setting_displayname", "", "setting_formtype", "form"));
                // Each field repeats the name fieldindex, then carries field_N_ keys for its index
                // N; Place is a required text field and Date a date field.
                Assert.Contains("\"status\":\"ok\"", Save(site.Web, "setting_displayname", "Event",
                    "fieldindex", "1", "field_1_id", "Place", "field_1_label", "Place", "field_1_type", "Sysazo_Lemoon_Web_UI_WebControls_TextField", "field_1_Required", "1",
                    "fieldindex", "2", "field_2_id", "Date", "field_2_label", "Date", "field_2_type", "Sysazo_Lemoon_Web_UI_WebControls_DateField"));
                source = File.ReadAllText(Path.Combine(site.Web.Directory, "App_Code", "ContentTypes", Event + ".generated.cs"));

            }
            Assert.Contains("public class Event : Content", source);
            // The required text field becomes [Required] followed by [DataType(DataType.Text)],
            // and the date field a nullable DateTime.
            Assert.Matches(@"\[Required\]\s+\[DataType\(DataType.Text\)\]", source);
            Assert.Contains("public DateTime? Date { get; set; }", source);

            // The next start of the site compiles App_Code: the type is listed, shows its code and is created in the tree.
            using (var web = new WebHost(prepare: directory =>
            {
                Directory.CreateDirectory(Path.Combine(directory, "App_Code", "ContentTypes"));
                File.WriteAllText(Path.Combine(directory, "App_Code", "ContentTypes", Event + ".generated.cs"), source);
            }))
            {
                web.Install();
                web.SignIn();

                var list = web.Get("/admin/manage/content/default.aspx");
                // The list links the compiled type to its designer, and the code tab shows its
                // source.
                Assert.Contains("design.aspx?ctid=" + Event, list.Text);
                Assert.Contains("public class Event : Content", web.Get("/admin/manage/content/edit.aspx?tab=code&ctid=" + Event).Text);

                // The same extra button toggles: the first post disables the type, the second
                // enables it, posted from the list the first post returned.
                list = web.PostBack(list, ExtensionSetup.RowButton(list, Event, "extra"));
                Assert.False(web.Run(() => ServiceLocator.Get<ContentTypeService>().Get(Event).IsEnabled));
                web.PostBack(list, ExtensionSetup.RowButton(list, Event, "extra"));
                Assert.True(web.Run(() => ServiceLocator.Get<ContentTypeService>().Get(Event).IsEnabled));

                // Pages may have every type as children, then an Event is created under Home.
                var page = web.Get("/admin/manage/content/edit.aspx?ctid=Sysazo.Lemoon.Modules.CoreModule.Page");
                web.PostBack(page, "save", "category", "1");
                Assert.Equal("Hall", web.Run(() =>
                {
                    ExtensionSetup.AsAdministrator();
                    // The class is unknown at build time, so the located instance is filled in
                    // through reflection.
                    var content = ServiceLocator.Get<Content>(Event);
                    content.Title = "Launch";
                    content.ParentID = SysazoContext.Current.Site.DefaultContentID;
                    content.LanguageID = SysazoContext.Current.Site.LanguageID;
                    content.GetType().GetProperty("Place").SetValue(content, "Hall");
                    ServiceLocator.Get<ContentService>().Insert(content);
                    var stored = ServiceLocator.Get<ContentService>().Get(content.ID);
                    // If the stored item comes back as another type, null is returned and Equal
                    // fails too.
                    return stored.GetType().FullName == Event ? (string)stored.GetType().GetProperty("Place").GetValue(stored) : null;
                }));

                // In use, the type is refused; its item removed for good, it is deleted: the type's class leaves App_Code,
                // and the site unloads itself (no request more: under Mono a site unloading itself while the host unloads it may crash).
                list = web.Get("/admin/manage/content/default.aspx");
                Assert.Contains("The content type is in use", web.PostBack(list, ExtensionSetup.RowButton(list, Event, "delete")).Text);
                web.Run(() =>
                {
                    ExtensionSetup.AsAdministrator();
                    // Found by the slug launch, made from the title Launch.
                    ServiceLocator.Get<ContentService>().Remove(ServiceLocator.Get<ContentService>().GetBySlug("launch").ID);
                });
                // Redirects are not followed, so the delete's own 302 is the answer checked.
                web.FollowRedirects = false;
                list = web.Get("/admin/manage/content/default.aspx");
                Assert.Equal(302, web.PostBack(list, ExtensionSetup.RowButton(list, Event, "delete")).Status);
                Assert.False(File.Exists(Path.Combine(web.Directory, "App_Code", "ContentTypes", Event + ".generated.cs")));
            }
        }

        // Posts the designer's form (settings and fields; names may repeat) to the save action.
        private static string Save(WebHost web, params string[] fields)
        {
            // Unless a form type is given, the content type and its namespace are appended, which
            // gives Event its full name.
            if (!fields.Contains("setting_formtype"))
            {
                fields = fields.Concat(new[] { "setting_formtype", "contenttype", "setting_namespace", "Sysazo.Lemoon.Generated.ContentType" }).ToArray();
            }
            // Values pair two by two, so repeated names stay separate pairs; with an odd count the
            // last element is dropped.
            var body = string.Join("&", Enumerable.Range(0, fields.Length / 2).Select(i => Uri.EscapeDataString(fields[2 * i]) + "=" + Uri.EscapeDataString(fields[2 * i + 1])));
            return web.Post("/admin/api/content/SaveContentType", "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(body)).Text;
        }
    }
    /// <summary>
    /// Every test here uses the fixture's one signed-in site, so users, plugins and content they
    /// add remain for the others.
    /// </summary>
    public class ExtensionPageTests : IClassFixture<SignedInSite>
    {
        /// <summary>
        /// The daemon is picked by its type name in eid.
        /// </summary>
        private const string Daemon = "/admin/manage/daemon/edit.aspx?eid=Sysazo.Core.Daemons.ActiveDirectoryDaemon";
        private readonly WebHost _web;

        public ExtensionPageTests(SignedInSite site)
        {
            _web = site.Web;
        }

        [Fact]
        public void SetsADaemonsIntervalAndRunAsUserOnlyWithTheUsersPassword()
        {
            var edit = _web.Get(Daemon);
            // The save button is the first postback after the daemonbuttons element; Singleline
            // lets .*? cross lines.
            var save = Regex.Match(edit.Text, @"id=""daemonbuttons"".*?__doPostBack\(&#39;([^&]*)&#39;", RegexOptions.Singleline).Groups[1].Value;

            // the domain alone, with no run-as user, needs no password
            Assert.EndsWith("/admin/manage/daemon/default.aspx", _web.PostBack(edit, save, "Domain", "example").Url);
            Assert.Equal("example", _web.Run(() => ServiceLocator.Get<DaemonService>().Get<ActiveDirectoryDaemon>().Domain));

            // A run-as user with a wrong password is refused and nothing is stored, as the null
            // RunAsUsername shows.
            Assert.Contains("Incorrect username and/or password.", _web.PostBack(edit, save, "Interval", "00:10", "RunAsUsername", "admin", "RunAsPassword", "wrong").Text);
            Assert.Null(_web.Run(() => ServiceLocator.Get<DaemonService>().Get("Sysazo.Core.Daemons.ActiveDirectoryDaemon").RunAsUsername));

            // With the administrator's own password the save goes through, and 00:10 comes back in
            // the list as 00:10:00.
            var list = _web.PostBack(edit, save, "Interval", "00:10", "RunAsUsername", "admin", "RunAsPassword", "secret1");
            Assert.EndsWith("/admin/manage/daemon/default.aspx", list.Url);
            Assert.Contains("00:10:00", list.Text);
            Assert.Equal("admin", _web.Run(() => ServiceLocator.Get<DaemonService>().Get("Sysazo.Core.Daemons.ActiveDirectoryDaemon").RunAsUsername));
        }

        [Fact]
        public void ResetsAndDeletesTheJobsOfADaemonsQueue()
        {
            // One started job and one pending job on the daemon's handler; Insert fills their IDs.
            var ids = _web.Run(() =>
            {
                var jobs = ServiceLocator.Get<JobService>();
                var started = new Job { Handler = "Sysazo.Core.Daemons.ActiveDirectoryDaemon", Started = DateTime.UtcNow };
                var pending = new Job { Handler = "Sysazo.Core.Daemons.ActiveDirectoryDaemon" };
                jobs.Insert(started);
                jobs.Insert(pending);
                return new[] { started.ID, pending.ID };
            });

            // Posted back to the page itself as __Page; an argument of reset- followed by a job ID
            // resets that job.
            _web.PostBack(_web.Get(Daemon), null, "__EVENTTARGET", "__Page", "__EVENTARGUMENT", "reset-" + ids[0]);
            // After the reset both jobs are pending, so the first job's status shows it.
            Assert.Equal(JobStatus.Pending, _web.Run(() => ServiceLocator.Get<JobService>().GetByHandler("Sysazo.Core.Daemons.ActiveDirectoryDaemon").First().Status));

            // delete- removes one job and delete-jobs removes those checked in jobitem; together
            // they leave none for the handler.
            _web.PostBack(_web.Get(Daemon), null, "__EVENTTARGET", "__Page", "__EVENTARGUMENT", "delete-" + ids[0]);
            _web.PostBack(_web.Get(Daemon), null, "__EVENTTARGET", "__Page", "__EVENTARGUMENT", "delete-jobs", "jobitem", ids[1].ToString());
            Assert.Equal(0, _web.Run(() => ServiceLocator.Get<JobService>().GetByHandler("Sysazo.Core.Daemons.ActiveDirectoryDaemon").Count));
        }

        [Fact]
        public void ChangesTagCloudSizesAndDisablesTheSlugPlugin()
        {
            var edit = _web.Get("/admin/manage/plugin/edit.aspx?eid=Sysazo.Lemoon.Modules.CoreModule.TagCloudPlugin");
            // Read back as nullable ints, hence the int?[] compared.
            _web.PostBack(edit, "save", "MinSize", "9", "MaxSize", "30");
            Assert.Equal(new int?[] { 9, 30 }, _web.Run(() =>
            {
                var plugin = ServiceLocator.Get<PluginService>().Get<TagCloudPlugin>();
                return new[] { plugin.MinSize, plugin.MaxSize };
            }));

            // Without the slug plugin a new page gets no slug from its title, and a page needs one.
            var list = _web.Get("/admin/manage/plugin/default.aspx");
            // The extra button turns the slug plugin off; the same post later turns it back on.
            list = _web.PostBack(list, ExtensionSetup.RowButton(list, "CoreModule.SlugPlugin", "extra"));
            // Run<string> runs InsertPage inside the host; without a slug the page is refused.
            Assert.Equal("ValidationException", _web.Run<string>(ExtensionSetup.InsertPage));
            _web.PostBack(list, ExtensionSetup.RowButton(list, "CoreModule.SlugPlugin", "extra"));
            // With the plugin back on, the title gives the slug news-of-the-day.
            Assert.Equal("news-of-the-day", _web.Run<string>(ExtensionSetup.InsertPage));
        }

        [Fact]
        public void AWorkflowOnHomeHoldsWhatAWriterPublishesUntilTheAdministratorAccepts()
        {
            var plugins = _web.Get("/admin/manage/plugin/default.aspx");
            // The extra button turns the workflow plugin on; Writer then adds the writer user and
            // the Reviewers role and returns the role's ID.
            _web.PostBack(plugins, ExtensionSetup.RowButton(plugins, "WorkflowPlugin", "extra"));
            var reviewers = _web.Run(ExtensionSetup.Writer);

            // The roles field takes the Reviewers ID, and the list then shows the workflow's name
            // beside its role.
            var workflows = _web.PostBack(_web.Get("/admin/manage/workflow/edit.aspx"), "save", "name", "Review", "ctl00$content$roles$f", reviewers.ToString());
            Assert.Matches(@"Review</td>\s*<td>Reviewers", workflows.Text);

            // Single requires the new workflow to be the only one; ids[0] is that workflow, ids[1]
            // the Home content ID.
            var ids = _web.Run(() => new[] { ServiceLocator.Get<PluginService>().Get<WorkflowPlugin>().GetAll().Single().ID, ServiceLocator.Get<SiteService>().GetDefault().DefaultContentID.Value });
            var assign = _web.Get("/admin/content/workflow.aspx?id=" + ids[1]);
            _web.PostBack(assign, "save", "workflow", ids[0].ToString());

            // A writer of the Editors, who may edit under Home but is no reviewer, publishes a page: it waits until the
            // administrator accepts it.
            _web.Cookies.Clear();
            // The cleared cookies drop the administrator's session first; the finally clears again
            // so a failure leaves no writer session behind.
            _web.SignIn("writer", "secret2");
            try
            {
                var edit = _web.Get("/admin/content/edit.aspx?action=add&ctid=Sysazo.Lemoon.Modules.CoreModule.Page&id=" + ids[1]);
                var view = _web.PostBack(edit, "publish", "ctl00$content$title$f", "Spring offer");
                Assert.Contains("This version has not been approved yet.", view.Text);
            }
            finally
            {
                _web.Cookies.Clear();
            }
            // While unapproved, the page's address answers 404 to a request without cookies.
            Assert.Equal(404, _web.Get("/spring-offer").Status);
            _web.SignIn();

            // The waiting page is found by its slug spring-offer.
            var waiting = _web.Get("/admin/content/default.aspx?id=" + _web.Run(() => ServiceLocator.Get<ContentService>().GetBySlug("spring-offer").ID));
            Assert.Contains("This version is waiting for approval.", waiting.Text);
            // Accepting publishes the version; the request without cookies then sees 200, and the
            // finally signs the administrator back in for the other tests.
            _web.PostBack(waiting, "accept");
            _web.Cookies.Clear();
            try
            {
                Assert.Equal(200, _web.Get("/spring-offer").Status);
            }
            finally
            {
                _web.SignIn();
            }
        }

        [Fact]
        public void ReadsExportsAndRemovesTheResultsOfAForm()
        {
            // The holder page is titled Feedback, which the submissions below reach at /feedback.
            var id = _web.Run(() => PublicSite.Insert(new FormHolder { Title = "Feedback", FormContentID = typeof(ContactForm).FullName }));
            foreach (var name in new[] { "Bob", "Alice" })
            {
                // Each submission is a postback of the public page's own form.
                _web.PostBack(_web.Get("/feedback"), "submit", "YourName", name, "Message", "Hello from " + name);
            }

            var view = _web.Get("/admin/content/default.aspx?id=" + id);
            // Each result is a table row with the name, then the message.
            Assert.Matches(@"<td>Alice</td>\s*<td>Hello from Alice</td>", view.Text);
            Assert.Matches(@"<td>Bob</td>\s*<td>Hello from Bob</td>", view.Text);
            // the dashboard's form results widget lists them
            var widget = _web.Post("/admin/api/content/GetFormResults", "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes("PageIndex=0&PageSize=10")).Text;
            Assert.Contains("\"TotalItemCount\":2", widget);

            // The export answers with an Excel content type and the results as spreadsheet XML.
            var export = _web.PostBack(view, "export");
            Assert.Equal("application/vnd.ms-excel", export.Header("Content-Type"));
            Assert.Contains("<Data ss:Type=\"String\">Hello from Bob</Data>", export.Text);

            // The results are children of the holder page, so after removeAll it has none.
            _web.PostBack(view, "removeAll");
            Assert.Equal(0, _web.Run(() =>
            {
                PublicSite.AsAdmin();
                return ServiceLocator.Get<ContentService>().GetBySlug("feedback").Children.Count;
            }));
        }
    }
}
