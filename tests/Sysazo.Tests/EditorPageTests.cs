/*
 * Drives the admin HTML editor, its link and image dialogs and the picker popups through a hosted
 * site. Each test requests pages, posts forms back and matches the returned markup with regular
 * expressions. Checks on stored data run a lambda inside the host through Run and read the
 * services located there. EditorPageTests shares one signed-in site across its tests through
 * xunit's class fixture, so uploads and published bodies stay for later tests. PickerFieldTests
 * builds its own host so a content type's source can sit in App_Code before install, and Upload
 * assembles a multipart body by hand from a page's hidden fields.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Sysazo.Core;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Modules.CoreModule;
using Xunit;

namespace Sysazo.Tests
{
    /// <summary>
    /// The HTML editor on the edit page, its link and image pages, and the picker popups, on one hosted site.
    /// </summary>
    public class EditorPageTests : IClassFixture<SignedInSite>
    {
        /// <summary>
        /// xunit creates one SignedInSite for the class, so every test here acts on the same site
        /// and the same cookies.
        /// </summary>
        private readonly WebHost _web;

        public EditorPageTests(SignedInSite host)
        {
            _web = host.Web;
        }

        [Fact]
        public void TheEditorLoadsTinyMceWithItsSettingsAndTheBodyItEditsIsPublished()
        {
            // The default site's start content, so the page edited is the one whose body is read
            // back below.
            var home = Home();
            var edit = _web.Get("/admin/content/edit.aspx?id=" + home);
            // The selector names the class the Body textarea carries, which is how the editor
            // finds its field; the file check makes sure the loader the script tag points to
            // exists in the site directory.
            Assert.Contains("src=\"/admin/js/tiny_mce/tiny_mce_gzip.js\"", edit.Text);
            Assert.Contains("tinymce.suffix = \".min\";", edit.Text);
            Assert.Contains("selector: \"textarea.tinymce-standard\"", edit.Text);
            // Body$f is the tail of the textarea's UniqueID; the pattern allows any attributes
            // between the name and the class.
            Assert.Matches("<textarea [^>]*Body\\$f\"[^>]*class=\"tinymce-standard\"", edit.Text);
            Assert.True(File.Exists(Path.Combine(_web.Directory, "admin", "js", "tiny_mce", "tiny_mce_gzip.js")));

            // The body holds a site-relative link and a thumbnail address with a $1 token and a
            // size segment, so the equality below shows both survive publishing unchanged.
            const string body = "<p>Hello <a href=\"/about-us\">world</a> <img src=\"/$1/thumb/0x0-100x50/photo.png\" alt=\"\" /></p>";
            _web.PostBack(edit, "publish", "Body", body);
            Assert.Equal(body, _web.Run(() =>
            {
                var site = ServiceLocator.Get<SiteService>().GetDefault();
                // The cast to Page is needed because Body is read from the page type, for the same
                // content and language the site uses.
                return ((Page)ServiceLocator.Get<ContentService>().Get(site.DefaultContentID.Value, site.LanguageID)).Body;
            }));
        }

        [Fact]
        public void TheLinkPageLinksThePagePickedInTheTreeOrTheAddressTyped()
        {
            // The site tab shows the tree for site 1 with Home picked; its 'Link to page' tab
            // carries the query of the properties tab.
            var site = _web.Get("/admin/tinymce/plugins/lemoonlink/default.aspx?tab=site&site=1&id=" + Home());
            // Group 1 is that tab's href, HTML-encoded in the markup, hence the decode before it
            // is requested relative to the plugin folder.
            var props = Regex.Match(site.Text, "href=\"(default.aspx\\?[^\"]*tab=props[^\"]*)\"><span>Link to page").Groups[1].Value;
            Assert.Contains("id=\"href\" value=\"/\"", _web.Get("/admin/tinymce/plugins/lemoonlink/" + WebUtility.HtmlDecode(props)).Text);

            // An update action with a typed address and target skips the tree: both come back
            // filled in the properties form.
            var external = _web.Get("/admin/tinymce/plugins/lemoonlink/default.aspx?action=update&target=_blank&href=" + WebUtility.UrlEncode("https://www.example.com/"));
            Assert.Contains("id=\"href\" value=\"https://www.example.com/\"", external.Text);
            Assert.Contains("value=\"_blank\" selected=\"selected\"", external.Text);
        }

        [Fact]
        public void AnImageUploadedToImagesIsOfferedCroppedAndTheFilePickerSelectsItsUpload()
        {
            // Group 1 is the ID in the link just before the folder icon of the folder titled
            // Images in the file picker's tree.
            var images = Regex.Match(_web.Get("/admin/popups/filefield.aspx?site=1").Text, "id=(\\d+)\"[^>]*><span class=\"icon-12 folder\"></span><span class=\"title\">Images").Groups[1].Value;
            // The destination is the folder ID followed by /1, the same form the picker hands back
            // as the file's key below.
            var props = Upload("/admin/tinymce/plugins/lemoonimage/default.aspx?tab=upload", images + "/1", "photo.png");
            // After an upload the page shows the properties tab: the file is served under /file/
            // by its name, and the crop script starts with ratio 1 and no area chosen.
            Assert.Contains("id=\"src\" value=\"/file/photo.png\"", props.Text);
            Assert.Contains("var LemoonCrop = {\nRatio:1, Width:0, Height:0, X:0, Y:0};", props.Text);
            Assert.Contains("id=\"thumblink\" value=\"/$1/thumb/XxY-0x0/photo.png\"", props.Text);
            // A thumbnail address with numbers in both size segments must be served; the response
            // text becomes the failure message if the status is not 200.
            var thumb = _web.Get("/$1/thumb/1x0-1x1/photo.png");
            Assert.True(thumb.Status == 200, thumb.Text);

            // The picker's own upload tab answers with a script that hands the new file's name,
            // key and thumbnail to the opener, then closes the popup.
            var picked = Upload("/admin/popups/filefield.aspx?site=1&tab=upload", images + "/1", "other.png");
            Assert.Matches("window.opener.LemoonPicker.SetValue\\('other.png', '\\d+/1', '/thumb/100/other.png'\\); window.close\\(\\);", picked.Text);
            // The decode turns &#39; back into quotes, so the SetValue call for the earlier
            // photo.png in the Images folder can be matched as plain text.
            Assert.Contains("LemoonPicker.SetValue('photo.png'", WebUtility.HtmlDecode(_web.Get("/admin/popups/filefield.aspx?site=1&id=" + images).Text));
        }

        [Fact]
        public void ThePopupsHandTheirPickToTheOpenerAndASearchWithNoHitsShowsNone()
        {
            // Single pickers hand their pick with SetValue and close; the multi role picker
            // (ismulti=1) uses AddValue. A content key is the ID followed by /1.
            Assert.Contains("window.opener.LemoonPicker.SetValue('Home', '" + Home() + "/1', '/'); window.close();", Text("/admin/popups/contentfield.aspx?site=1&id=" + Home()));
            Assert.Contains("window.opener.LemoonPicker.AddValue('Editors', '1', ", Text("/admin/popups/rolefield.aspx?ismulti=1"));
            Assert.Contains("window.opener.LemoonPicker.SetValue('Admin', '1', 'admin'); window.close();", Text("/admin/popups/userfield.aspx?q=adm"));

            // A search that matches nothing must render no AddValue call, so the opener receives
            // no pick.
            var none = _web.Get("/admin/popups/userfield.aspx?ismulti=1&q=nobody");
            Assert.Contains("No users were found.", none.Text);
            Assert.DoesNotContain("LemoonPicker.AddValue", none.Text);
            Assert.Contains("No results", _web.Get("/admin/popups/contentfield.aspx?site=1&q=nothing").Text);
            Assert.DoesNotContain("LemoonPicker.AddValue", _web.Get("/admin/popups/rolefield.aspx?ismulti=1&q=nothing").Text);
        }

        private string Text(string url)
        {
            // HTML-decoded so asserted scripts can be written with plain quotes.
            return WebUtility.HtmlDecode(_web.Get(url).Text);
        }

        private int Home()
        {
            // Read in the hosted domain; this content is what the link page shows as /.
            return _web.Run(() => ServiceLocator.Get<SiteService>().GetDefault().DefaultContentID.Value);
        }

        // Posts the upload form of the page: the folder picked, a 2x1 PNG as the file, the upload button as the target.
        private WebResult Upload(string url, string folder, string name)
        {
            // The page is fetched first because the post must echo its hidden state fields and use
            // its own control names.
            var page = _web.Get(url);
            // Each hidden input becomes a name and an HTML-decoded value; ToDictionary throws if
            // two hidden inputs share a name.
            var fields = Regex.Matches(page.Text, "<input type=\"hidden\"[^>]*>").Cast<Match>().Select(x => x.Value)
                .ToDictionary(x => Regex.Match(x, "name=\"([^\"]*)\"").Groups[1].Value, x => WebUtility.HtmlDecode(Regex.Match(x, "value=\"([^\"]*)\"").Groups[1].Value));
            // Single requires exactly one hidden field ending in destination$h; it gets the folder
            // key in place of the page's value.
            fields[fields.Keys.Single(x => x.EndsWith("destination$h"))] = folder;
            // The event target is the control whose __doPostBack argument ends in upload, with the
            // quote written raw or as &#39;.
            fields["__EVENTTARGET"] = Regex.Match(page.Text, "__doPostBack\\((?:'|&#39;)([^'&]*upload)").Groups[1].Value;
            // Built as bytes because the file part is binary; each text piece is written as UTF-8.
            var body = new MemoryStream();
            var write = new System.Action<string>(x => body.Write(Encoding.UTF8.GetBytes(x), 0, Encoding.UTF8.GetByteCount(x)));
            foreach (var field in fields)
            {
                // Every part is opened by the boundary b, the same one named in the content type
                // passed to Post.
                write("--b\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
            }
            // The file part's name is the control whose name ends in file$f.
            write("--b\r\nContent-Disposition: form-data; name=\"" + Regex.Match(page.Text, "name=\"([^\"]*file\\$f)\"").Groups[1].Value + "\"; filename=\"" + name + "\"\r\nContent-Type: image/png\r\n\r\n");
            var png = System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAABCAIAAAB7QOjdAAAADUlEQVR4nGP4zwAE/wEHAAH/4iOeWQAAAABJRU5ErkJggg==");
            body.Write(png, 0, png.Length);
            write("\r\n--b--\r\n");
            // The form action is relative, so it is joined to the folder of the requested URL: for
            // .../lemoonimage/default.aspx?tab=upload the post goes to .../lemoonimage/ followed
            // by the action.
            var action = WebUtility.HtmlDecode(Regex.Match(page.Text, "<form [^>]*action=\"([^\"]*)\"").Groups[1].Value);
            return _web.Post(url.Substring(0, url.LastIndexOf('/') + 1) + action, "multipart/form-data; boundary=b", body.ToArray());
        }
    }

    /// <summary>
    /// A content type with role, users and pages fields (compiled from App_Code at the site's start): what the pickers
    /// put in its fields is stored with the item.
    /// </summary>
    public class PickerFieldTests
    {
        /// <summary>
        /// Serves as both the generated file's name in App_Code and the ctid in the edit URLs.
        /// </summary>
        private const string Team = "Sysazo.Lemoon.Generated.ContentType.Team";

        /// <summary>
        /// Three persisted fields, one role, a list of users and a list of pages marked with
        /// DataType Pages, which render as the three pickers asserted below.
        /// </summary>
        private const string Source = @"using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Sysazo.Core.Model;

namespace Sysazo.Lemoon.Generated.ContentType {
    [Serializable]
    [Render(Name = ""Team"")]
    [DefaultValues(""IsEnabled"", true, ""IsSearchable"", true, ""DisplayInMenu"", DisplayInMenu.Always)]
    public class Team : Content {
        [Persisted, Render(Name = ""Owner"")]
        public RoleRef Owner { get; set; }
        [Persisted, Render(Name = ""Members"")]
        public List<UserRef> Members { get; set; }
        [Persisted, Render(Name = ""Related""), DataType(""Pages"")]
        public List<ContentRef> Related { get; set; }
    }
}
";

        [Fact]
        public void TheRoleUsersAndPagesPickedInTheFieldsOfATypeAreStored()
        {
            // A host of its own, since the source must be in App_Code before Install starts the
            // site.
            using (var web = new WebHost())
            {
                Directory.CreateDirectory(Path.Combine(web.Directory, "App_Code", "ContentTypes"));
                File.WriteAllText(Path.Combine(web.Directory, "App_Code", "ContentTypes", Team + ".generated.cs"), Source);
                web.Install();
                web.SignIn();
                // Saving the Page type with category 1 lets the Team be added under the page with
                // ID 1.
                web.PostBack(web.Get("/admin/manage/content/edit.aspx?ctid=Sysazo.Lemoon.Modules.CoreModule.Page"), "save", "category", "1");
                // A second user, so the members field can hold two user IDs.
                web.PostBack(web.Get("/admin/manage/user/edit.aspx"), "save", "name", "Bob", "username", "bob", "email", "bob@example.com", "password", "secret2", "repeatpassword", "secret2");

                var form = web.Get("/admin/content/edit.aspx?action=add&ctid=" + Team + "&id=1");
                Assert.Contains("class=\"field picker role system\"", form.Text);
                Assert.Contains("class=\"field picker multi user\"", form.Text);
                Assert.Contains("class=\"field picker multi content site\"", form.Text);
                Assert.Contains("src=\"/admin/js/lemoon.picker.js\"", form.Text);
                // the form as the pickers leave it: a role in the role field, two users and a page listed and selected
                var names = Regex.Matches(form.Text, "name=\"([^\"]*\\$(?:Owner\\$h|Members\\$f|Related\\$v))\"").Cast<Match>().Select(x => x.Groups[1].Value).ToArray();
                // The other hidden fields are echoed; the picker inputs and the event target are
                // replaced, the title Team A gives the slug team-a, and names[1] appears twice to
                // post two members.
                var fields = Regex.Matches(form.Text, "<input type=\"hidden\"[^>]*>").Cast<Match>().Select(x => x.Value)
                    .Select(x => new[] { Regex.Match(x, "name=\"([^\"]*)\"").Groups[1].Value, WebUtility.HtmlDecode(Regex.Match(x, "value=\"([^\"]*)\"").Groups[1].Value) })
                    .Where(x => !names.Contains(x[0]) && x[0] != "__EVENTTARGET")
                    .Concat(new[] { new[] { "__EVENTTARGET", Regex.Match(form.Text, "__doPostBack\\((?:'|&#39;)([^'&]*\\$publish)").Groups[1].Value }, new[] { "ctl00$content$title$f", "Team A" }, new[] { names[0], "1" }, new[] { names[1], "1" }, new[] { names[1], "2" }, new[] { names[2], "1/1" } });
                // Posted URL-encoded pair by pair so the repeated name keeps both values.
                web.Post("/admin/content/edit.aspx?action=add&ctid=" + Team + "&id=1", "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(string.Join("&", fields.Select(x => WebUtility.UrlEncode(x[0]) + "=" + WebUtility.UrlEncode(x[1])))));

                // Role 1, users 1 and 2 joined by commas, and the page key 1/1, each group split
                // by a bar.
                Assert.Equal("1|1,2|1/1", web.Run(() =>
                {
                    ExtensionSetup.AsAdministrator();
                    var team = ServiceLocator.Get<ContentService>().GetBySlug("team-a");
                    // The class exists only at run time, so its fields are read by reflection.
                    var type = team.GetType();
                    return ((RoleRef)type.GetProperty("Owner").GetValue(team)).ID + "|" +
                        string.Join(",", ((List<UserRef>)type.GetProperty("Members").GetValue(team)).Select(x => x.ID)) + "|" +
                        string.Join(",", ((List<ContentRef>)type.GetProperty("Related").GetValue(team)).Select(x => x.Key));
                }));
            }
        }
    }
}
