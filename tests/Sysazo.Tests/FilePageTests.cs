/*
 * Drives the file archive over HTTP with one signed-in web client that the whole class shares.
 * Folders are made through the folder page, and files go in through the multipart upload API or
 * the server's drop folder. The results are read back by scraping the archive's details view with
 * regular expressions. CreateFolder, Upload, Details and FileID return the IDs and markup that
 * later steps need, so each test first creates its own folder and then works inside it. Submit and
 * Multipart replay WebForms post backs as multipart bodies so that a form can carry a file, and
 * Png, Zip and Size make and measure the test data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Sysazo.Tests
{
    /// <summary>
    /// The file archive jobs through the admin pages, the upload API and the file routes (Images, item 2, is the folder
    /// the install makes in the site language 1); each test works in a folder of its own.
    /// </summary>
    public class FilePageTests : IClassFixture<SignedInSite>
    {
        /// <summary>
        /// Used only as a parent for the tests' own folders; no test uploads into it directly, so
        /// the tests' files stay apart.
        /// </summary>
        private const int Images = 2;

        /// <summary>
        /// The fixture's client, whose cookies hold the sign-in that the admin pages and the upload
        /// API need; CreateFolder switches its FollowRedirects off and on again.
        /// </summary>
        private readonly WebHost _web;

        public FilePageTests(SignedInSite site)
        {
            _web = site.Web;
        }

        [Fact]
        public void BrowsesTheArchiveAndCreatesAFolderUnderImages()
        {
            Assert.Equal(200, _web.Get("/admin/file/list.aspx?tab=list").Status);
            // With lid and no id, the tree tab opens the archive of language 1, whose root is
            // expected to list the Images folder.
            var archive = _web.Get("/admin/file/default.aspx?tab=tree&lid=1");
            Assert.Contains("<span class=\"title\">Images</span>", archive.Text);

            var folder = CreateFolder("Browsed", Images);

            var page = _web.Get("/admin/file/default.aspx?id=" + folder);
            // The folder page marks the requested folder as selected in the tree and links its
            // upload page to that same folder ID.
            Assert.Contains("class=\"selected\" data-id=\"" + folder + "\"", page.Text);
            Assert.Contains("/admin/file/upload.aspx?id=" + folder, page.Text);
        }

        [Fact]
        public void UploadsFilesAndUnpacksAZipIntoFolders()
        {
            var folder = CreateFolder("Uploads", Images);
            var page = _web.Get("/admin/file/upload.aspx?id=" + folder);
            // The upload page points its uploader at the API, with the folder as parentID in
            // language 1, and embeds the sign-in cookie's value so the uploader can send it as a
            // form field.
            Assert.Contains("/admin/api/file/upload?languageID=1&parentID=" + folder, page.Text);
            var token = _web.Cookies["Lemoon.Auth"];
            Assert.Contains("value=\"" + token + "\"", page.Text);

            // the uploader's sign-in token alone authenticates it
            _web.Cookies.Remove("Lemoon.Auth");
            // With the cookie removed, the 40 by 20 PNG is posted with only the
            // AuthenticationToken field; finding upload.png in the folder later shows that this
            // post was accepted.
            Multipart("/admin/api/file/upload?languageID=1&parentID=" + folder, new List<string> { "AuthenticationToken", token }, "file", "upload.png", Png(40, 20));
            // The cookie is put back before any other request, because every later helper call
            // relies on it.
            _web.Cookies["Lemoon.Auth"] = token;
            Upload(folder, "upload.txt", Encoding.UTF8.GetBytes("text"));
            // With checked set, the zip is unpacked: its docs/readme.txt entry becomes a docs
            // subfolder holding readme.txt, and pic.png lands in the folder itself.
            Upload(folder, "upload.zip", Zip("docs/readme.txt", "pic.png"), true);
            // A post with no file part is still answered with the text 1.
            Assert.Equal("1", Upload(folder, null, null).Text);
            // Under item 1 the upload is expected to fail with status 500.
            Assert.Equal(500, Upload(1, "onpage.txt", Encoding.UTF8.GetBytes("a page takes no files")).Status);

            var files = Details(folder);
            // Three file rows are expected: upload.png, upload.txt and pic.png; the zip is not
            // kept as a file, and the docs folder is not a file row.
            Assert.Equal(3, Regex.Matches(files, "name=\"fileitem\"").Count);
            Assert.Contains(">upload.png<", files);
            Assert.Contains(">upload.txt<", files);
            Assert.Contains(">pic.png<", files);
            // The docs subfolder's ID is the data-id just before its title span in the tree, so
            // that its own details can be read.
            var docs = Regex.Match(files, "data-id=\"(\\d+)\"><span[^>]*></span><span class=\"title\">docs</span>").Groups[1].Value;
            Assert.Contains(">readme.txt<", Details(int.Parse(docs)));
        }

        [Fact]
        public void ImportsFilesDroppedIntoTheServerFolder()
        {
            var folder = CreateFolder("Imported", Images);
            // The site's App_Data/Upload folder, whose files the local import page offers.
            var upload = Path.Combine(_web.Directory, "App_Data", "Upload");
            Directory.CreateDirectory(upload);
            File.WriteAllText(Path.Combine(upload, "dropped.txt"), "dropped");
            File.WriteAllBytes(Path.Combine(upload, "dropped.png"), Png(30, 10));

            var page = _web.Get("/admin/file/fileuploadlocal.aspx?id=" + folder);
            // Each option value names one dropped file; values are HTML-decoded because the page
            // escapes them in its markup.
            var local = Regex.Matches(page.Text, "<option value=\"([^\"]*)\"").Cast<Match>().Select(x => WebUtility.HtmlDecode(x.Groups[1].Value)).ToList();
            Assert.Equal(2, local.Count);
            // The multi-valued localfiles field repeats its name once for each chosen file.
            Submit(page, "save", new[] { "localfiles", local[0], "localfiles", local[1] });

            var files = Details(folder);
            Assert.Contains(">dropped.txt<", files);
            Assert.Contains(">dropped.png<", files);
            // After the import the server folder is empty, so the files are moved there rather
            // than copied.
            Assert.Empty(Directory.GetFiles(upload));
        }

        [Fact]
        public void EditsAndReplacesAFileKeepingItsRevisions()
        {
            // a file of the Shared archive (language -1), at its root
            Upload(0, "edited.png", Png(400, 200), languageID: -1);
            // Folder 0 with language -1 reads the root of the shared archive.
            var id = FileID(0, "edited.png", -1);

            // tags are edited once the image type has tagging on
            _web.PostBack(_web.Get("/admin/manage/content/edit.aspx?ctid=Sysazo.Lemoon.Modules.CoreModule.Image"), "save", "tagging", "on");
            // Title and comma-separated tags are saved through the edit page and then read back
            // from its inputs.
            _web.PostBack(_web.Get("/admin/file/edit.aspx?id=" + id), "save", "title", "Edited picture", "tags", "red, wide");
            var edit = _web.Get("/admin/file/edit.aspx?id=" + id);
            Assert.Contains("value=\"Edited picture\"", edit.Text);
            Assert.Contains("value=\"red, wide\"", edit.Text);
            // Posting the edit form again with a file field replaces the image with a 300 by 300
            // one, which adds a second revision.
            Submit(edit, "save", new string[0], "file", "blue.png", Png(300, 300));

            var revisions = _web.Get("/admin/file/revisions.aspx?id=" + id);
            // Revision links take the form /admin/file/{id}/{language}/{revision}; after one
            // replacement, revisions 1 and 2 are both listed.
            Assert.Contains("/admin/file/" + id + "/-1/2?download=true", revisions.Text);
            Assert.Contains("/admin/file/" + id + "/-1/1?download=true", revisions.Text);
            var first = _web.Get("/admin/file/" + id + "/-1/1?download=true");
            // Revision 1 still holds the first 400 by 200 image, and download=true makes it an
            // attachment.
            Assert.Equal(new[] { 400, 200 }, Size(first.Body));
            Assert.StartsWith("attachment", first.Header("Content-Disposition"));
            // Without a revision number the route serves the current content, which is the
            // replacement.
            Assert.Equal(new[] { 300, 300 }, Size(_web.Get("/admin/file/" + id + "/-1").Body));

            // A post back to __Page with the argument rev-1 restores revision 1, and the current
            // file is then the 400 by 200 image again.
            Submit(revisions, "__Page", new string[0], argument: "rev-1");
            Assert.Equal(new[] { 400, 200 }, Size(_web.Get("/admin/file/" + id + "/-1").Body));
        }

        [Fact]
        public void MovesAFileToAnotherFolder()
        {
            var from = CreateFolder("From", Images);
            var to = CreateFolder("To", Images);
            Upload(from, "moved.txt", Encoding.UTF8.GetBytes("moved"));
            var id = FileID(from, "moved.txt");

            // The move page's hidden tree field takes the destination as the folder ID followed by
            // /1.
            _web.PostBack(_web.Get("/admin/file/move.aspx?action=file&id=" + id), "save", "tree$h", to + "/1");

            Assert.Contains(">moved.txt<", Details(to));
            Assert.DoesNotContain(">moved.txt<", Details(from));
        }

        [Fact]
        public void RefusesToMoveAFolderOntoItselfOrBelowItself()
        {
            var moved = CreateFolder("Moved", Images);
            var below = CreateFolder("Below", moved);

            var same = _web.PostBack(_web.Get("/admin/file/move.aspx?action=folder&id=" + moved), "save", "tree$h", moved + "/1");
            Assert.Contains("The source and the destination are the same.", same.Text);
            // A move below the folder's own child is refused with a message worded for pages.
            var descendant = _web.PostBack(_web.Get("/admin/file/move.aspx?action=folder&id=" + moved), "save", "tree$h", below + "/1");
            Assert.Contains("A page can not be moved below itself or one of its sub-pages.", descendant.Text);

            // After both refusals the folder is unchanged: it is still selectable under its own
            // ID.
            Assert.Contains("class=\"selected\" data-id=\"" + moved + "\"", _web.Get("/admin/file/default.aspx?tab=tree&id=" + moved).Text);
            // It is also still a direct child of Images, and its link is followed by the list that
            // holds Below.
            Assert.Contains("data-id=\"" + moved + "\"><span class=\"icon-12 folder\"></span><span class=\"title\">Moved</span></a><ul>", _web.Get("/admin/file/default.aspx?tab=tree&id=" + Images).Text);
        }

        [Fact]
        public void ServesFilesAndThumbnailsAndAnswersAKnownETagWith304()
        {
            var folder = CreateFolder("Served", Images);
            Upload(folder, "served.png", Png(400, 200));
            Upload(folder, "served.txt", Encoding.UTF8.GetBytes("served"));

            // /file/{name} serves by file name, here with the PNG content type and the original
            // 400 by 200 size.
            var file = _web.Get("/file/served.png");
            Assert.Equal("image/png", file.Header("Content-Type"));
            Assert.Equal(new[] { 400, 200 }, Size(file.Body));
            // A single number is expected to bound the width and keep the ratio: 400 by 200 at 100
            // gives 100 by 50.
            Assert.Equal(new[] { 100, 50 }, Size(_web.Get("/thumb/100/served.png").Body));
            // A WxH size is expected to give exactly that size, even when the ratio differs from
            // the image's.
            Assert.Equal(new[] { 60, 60 }, Size(_web.Get("/thumb/60x60/served.png").Body));
            // With two sizes joined by a dash, the result is expected at the second one, 100 by
            // 50.
            Assert.Equal(new[] { 100, 50 }, Size(_web.Get("/thumb/10x20-100x50/served.png").Body));
            // A file that is not an image gets an icon, scaled here to 100 by 100.
            Assert.Equal(new[] { 100, 100 }, Size(_web.Get("/thumb/100/served.txt").Body));
            // a size above the icon's is the icon itself, never the file's own bytes
            Assert.Equal(new[] { 256, 256 }, Size(_web.Get("/thumb/400/served.txt").Body));
            Assert.Equal("served", _web.Get("/file/served.txt").Text);
            // through its content address too, leaving the session free for the next request
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // The path goes through the slugs of Images and of the test's folder down to the file.
            Assert.Equal("served", _web.Get("/images/served/served.txt").Text);
            Assert.Equal(200, _web.Get("/admin/file/default.aspx?id=" + folder).Status);
            // Both requests together must finish within 20 seconds.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20));

            var since = file.Header("Last-Modified");
            // The ETag and Last-Modified of the first answer together yield 304.
            Assert.Equal(304, _web.Get("/file/served.png", "If-None-Match", file.Header("ETag"), "If-Modified-Since", since).Status);
            // A different ETag outweighs a matching date, and the file is sent again.
            Assert.Equal(200, _web.Get("/file/served.png", "If-None-Match", "\"other\"", "If-Modified-Since", since).Status);
            // A date that carries a length parameter is not taken as a match, so the answer is
            // 200.
            Assert.Equal(200, _web.Get("/file/served.png", "If-Modified-Since", since + "; length=1234").Status);
            Assert.Equal(404, _web.Get("/file/missing.png").Status);
        }

        // Creates a folder through the folder page; its ID.
        private int CreateFolder(string title, int parent)
        {
            // Redirects are off so that the save's redirect answer itself comes back, with the new
            // folder's id in its Location header.
            _web.FollowRedirects = false;
            var saved = _web.PostBack(_web.Get("/admin/file/folder.aspx?action=add&id=" + parent), "save", "title", title);
            // Reset at once, since every test of the class shares the client.
            _web.FollowRedirects = true;
            // The first id=digits in Location is the new folder; int.Parse throws if the save did
            // not redirect with one.
            return int.Parse(Regex.Match(saved.Header("Location"), "id=(\\d+)").Groups[1].Value);
        }

        // Posts a file to the upload API as the uploader does; its answer.
        private WebResult Upload(int parent, string name, byte[] data, bool unpack = false, int languageID = 1)
        {
            // Fields as the uploader sends them: an empty description, with checked set to 1 only
            // when a zip is to be unpacked.
            var fields = new[] { "description", "", "checked", unpack ? "1" : "0" };
            // Null data makes Multipart skip the file part, so only the fields are posted.
            return Multipart("/admin/api/file/upload?languageID=" + languageID + "&parentID=" + parent, fields.ToList(), "file", name, data);
        }

        // The details of a folder, or (folder 0) of the archive's root in the language.
        private string Details(int folder, int languageID = 1)
        {
            return _web.Get("/admin/file/default.aspx?tab=tree&view=details&" + (folder == 0 ? "lid=" + languageID : "id=" + folder)).Text;
        }

        /// <summary>
        /// Returns the data-id of the details row whose second cell links to the title;
        /// Regex.Escape makes dots match literally, and int.Parse throws when no row matches.
        /// </summary>
        private int FileID(int folder, string title, int languageID = 1)
        {
            return int.Parse(Regex.Match(Details(folder, languageID), "data-id=\"(\\d+)\">\\s*<td>[^\\n]*</td>\\s*<td><a[^>]*>" + Regex.Escape(title) + "<").Groups[1].Value);
        }

        // Posts the page's form back as multipart data, as a browser does with a file field; names as PostBack takes them.
        private WebResult Submit(WebResult page, string target, string[] fields, string fileField = null, string fileName = null, byte[] file = null, string argument = "")
        {
            // The form's current values, as WebHost.Fields collects them from the markup.
            var form = WebHost.Fields(page.Text, new Dictionary<string, string>());
            // Every name attribute and every __doPostBack target, in either quote form, so that
            // short names can be resolved to full control names.
            var names = Regex.Matches(page.Text, "name=\"([^\"]+)\"|__doPostBack\\((?:'|&#39;)([^'&]+)").Cast<Match>().Select(x => x.Groups[1].Value + x.Groups[2].Value).Distinct().ToList();
            // fields holds name/value pairs; each name is resolved here once and reused below by
            // pair index, so fields must have an even length.
            var given = Enumerable.Range(0, fields.Length / 2).Select(i => WebHost.Name(names, fields[2 * i])).ToList();
            // The page's own values are kept, except the event fields and any field the caller
            // gives, and are flattened into name/value pairs.
            var posted = form.Where(x => !x.Key.StartsWith("__EVENT") && !given.Contains(x.Key)).Select(x => x.Key).SelectMany(x => new[] { x, form[x] }).ToList();
            for (var i = 0; i < fields.Length; i += 2)
            {
                posted.AddRange(new[] { given[i / 2], fields[i + 1] });
            }
            // The event target and argument go last, in place of the ones dropped above.
            posted.AddRange(new[] { "__EVENTTARGET", WebHost.Name(names, target), "__EVENTARGUMENT", argument });
            var action = WebUtility.HtmlDecode(Regex.Match(page.Text, "<form\\b[^>]*\\baction=\"([^\"]*)\"").Groups[1].Value);
            // The action is resolved against the page's URL, with localhost only as a base, and
            // only its path and query are sent.
            var url = new Uri(new Uri(new Uri("http://localhost/"), page.Url), action).PathAndQuery;
            // A null fileField means no file part; otherwise the file field's name is resolved
            // like the other names.
            return Multipart(url, posted, fileField == null ? null : WebHost.Name(names, fileField), fileName, file);
        }

        private WebResult Multipart(string url, List<string> fields, string fileField, string fileName, byte[] file)
        {
            // A fresh random boundary for each body.
            var boundary = Guid.NewGuid().ToString("N");
            var body = new MemoryStream();
            // Appends UTF-8 text straight to the body.
            Action<string> write = text => body.Write(Encoding.UTF8.GetBytes(text), 0, Encoding.UTF8.GetByteCount(text));
            // fields is a flat list of names and values in turn, and each pair becomes its own
            // part.
            for (var i = 0; i < fields.Count; i += 2)
            {
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fields[i] + "\"\r\n\r\n" + fields[i + 1] + "\r\n");
            }
            if (file != null)
            {
                // The file part carries the file name and a generic content type, followed by the
                // raw bytes.
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                body.Write(file, 0, file.Length);
                write("\r\n");
            }
            // The closing boundary ends with two extra dashes.
            write("--" + boundary + "--\r\n");
            return _web.Post(url, "multipart/form-data; boundary=" + boundary, body.ToArray());
        }

        private static byte[] Png(int width, int height)
        {
            // A blank bitmap of the given size, saved as PNG.
            using (var image = new Bitmap(width, height))
            using (var output = new MemoryStream())
            {
                image.Save(output, ImageFormat.Png);
                return output.ToArray();
            }
        }

        // A zip of the given entries: .png entries are small images, the others text.
        private static byte[] Zip(params string[] entries)
        {
            using (var output = new MemoryStream())
            {
                using (var zip = new System.IO.Compression.ZipArchive(output, System.IO.Compression.ZipArchiveMode.Create))
                {
                    foreach (var entry in entries)
                    {
                        // Text entries hold their own names as their content.
                        var data = entry.EndsWith(".png") ? Png(10, 10) : Encoding.UTF8.GetBytes(entry);
                        using (var stream = zip.CreateEntry(entry).Open())
                        {
                            stream.Write(data, 0, data.Length);
                        }
                    }
                }
                // The archive is disposed before this line, which writes its central directory
                // into the stream; reading the stream any earlier would give an incomplete zip.
                return output.ToArray();
            }
        }

        // The width and height of a PNG.
        private static int[] Size(byte[] png)
        {
            // Reads four bytes at an offset as a big-endian integer.
            Func<int, int> read = at => (png[at] << 24) | (png[at + 1] << 16) | (png[at + 2] << 8) | png[at + 3];
            // In a PNG, the width and height are the IHDR chunk's first two fields, at bytes 16
            // and 20, after the 8-byte signature and the chunk's length and type.
            return new[] { read(16), read(20) };
        }
    }
}
