using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Sysazo.Core;
using Sysazo.Core.Daemons;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Modules.CoreModule;
using Sysazo.Lemoon.Modules.WorkflowModule;
using Xunit;

namespace Sysazo.Tests
{
    /// <summary>
    /// A hosted site, installed and signed in as the administrator, shared by the tests of one class.
    /// </summary>
    public class SignedInSite : IDisposable
    {
        public readonly WebHost Web = new WebHost();

        public SignedInSite()
        {
            Web.Install();
            Web.SignIn();
        }

        public void Dispose()
        {
            Web.Dispose();
        }

        // The UniqueID of a row's button (e.g. "extra") in a list, the row found by a text in it (e.g. the ID).
        public static string RowButton(WebResult list, string row, string button)
        {
            var text = list.Text.Substring(list.Text.IndexOf(row, StringComparison.Ordinal));
            return Regex.Match(text, @"__doPostBack\(&#39;([^&]*\$" + button + ")&#39;").Groups[1].Value;
        }

        // Signs the administrator in for code run in the hosted domain, on the default site.
        public static void AsAdministrator()
        {
            SysazoContext.Current.User = ServiceLocator.Get<UserService>().GetByUsername("admin");
            SysazoContext.Current.Site = ServiceLocator.Get<SiteService>().GetDefault();
        }
    }

    public class ContentTypePageTests
    {
        private const string Event = "Sysazo.Lemoon.Generated.ContentType.Event";

        [Fact]
        public void DesignsATypeThatTheSiteCompilesThenDisablesCreatesAndDeletesIt()
        {
            string source;
            using (var site = new SignedInSite())
            {
                Assert.Contains("Please enter a name", Save(site.Web, "setting_displayname", ""));
                Assert.Contains("\"status\":\"ok\"", Save(site.Web, "setting_displayname", "Event",
                    "fieldindex", "1", "field_1_id", "Place", "field_1_label", "Place", "field_1_type", "Sysazo_Lemoon_Web_UI_WebControls_TextField", "field_1_Required", "1",
                    "fieldindex", "2", "field_2_id", "Date", "field_2_label", "Date", "field_2_type", "Sysazo_Lemoon_Web_UI_WebControls_DateField"));
                source = File.ReadAllText(Path.Combine(site.Web.Directory, "App_Code", "ContentTypes", Event + ".generated.cs"));
            }
            Assert.Contains("public class Event : Content", source);
            Assert.Matches(@"\[Required\]\s+\[DataType\(DataType.Text\)\]", source);
            Assert.Contains("public DateTime? Date { get; set; }", source);

            // The next start of the site compiles App_Code: the type is listed, shows its code and is created in the tree.
            using (var web = new WebHost())
            {
                Directory.CreateDirectory(Path.Combine(web.Directory, "App_Code", "ContentTypes"));
                File.WriteAllText(Path.Combine(web.Directory, "App_Code", "ContentTypes", Event + ".generated.cs"), source);
                web.Install();
                web.SignIn();

                var list = web.Get("/admin/manage/content/default.aspx");
                Assert.Contains("design.aspx?ctid=" + Event, list.Text);
                Assert.Contains("public class Event : Content", web.Get("/admin/manage/content/edit.aspx?tab=code&ctid=" + Event).Text);

                list = web.PostBack(list, SignedInSite.RowButton(list, Event, "extra"));
                Assert.False(web.Run(() => ServiceLocator.Get<ContentTypeService>().Get(Event).IsEnabled));
                web.PostBack(list, SignedInSite.RowButton(list, Event, "extra"));
                Assert.True(web.Run(() => ServiceLocator.Get<ContentTypeService>().Get(Event).IsEnabled));

                // Pages may have every type as children, then an Event is created under Home.
                var page = web.Get("/admin/manage/content/edit.aspx?ctid=Sysazo.Lemoon.Modules.CoreModule.Page");
                web.PostBack(page, "save", "category", "1");
                Assert.Equal("Hall", web.Run(() =>
                {
                    SignedInSite.AsAdministrator();
                    var content = ServiceLocator.Get<Content>(Event);
                    content.Title = "Launch";
                    content.ParentID = SysazoContext.Current.Site.DefaultContentID;
                    content.LanguageID = SysazoContext.Current.Site.LanguageID;
                    content.GetType().GetProperty("Place").SetValue(content, "Hall");
                    ServiceLocator.Get<ContentService>().Insert(content);
                    var stored = ServiceLocator.Get<ContentService>().Get(content.ID);
                    return stored.GetType().FullName == Event ? (string)stored.GetType().GetProperty("Place").GetValue(stored) : null;
                }));

                web.FollowRedirects = false;
                list = web.Get("/admin/manage/content/default.aspx");
                web.PostBack(list, SignedInSite.RowButton(list, Event, "delete"));
                Assert.Null(web.Run(() => ServiceLocator.Get<ContentTypeService>().Get(Event)));
                Assert.False(File.Exists(Path.Combine(web.Directory, "App_Code", "ContentTypes", Event + ".generated.cs")));
            }
        }

        // Posts the designer's form (settings and fields; names may repeat) to the save action.
        private static string Save(WebHost web, params string[] fields)
        {
            var body = "setting_formtype=contenttype&setting_namespace=Sysazo.Lemoon.Generated.ContentType&" +
                string.Join("&", Enumerable.Range(0, fields.Length / 2).Select(i => Uri.EscapeDataString(fields[2 * i]) + "=" + Uri.EscapeDataString(fields[2 * i + 1])));
            return web.Post("/admin/api/content/SaveContentType", "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(body)).Text;
        }
    }
}
