/*
 * Exercises the SQL Server repositories directly against the fixture's database, with no pages in
 * between. The constructor stores one site with an English and a Swedish language and keeps both
 * language IDs. NewFolder and Insert create folders in English unless told otherwise, and Titles
 * runs a content search and returns titles so that each test can compare them as arrays. Several
 * tests repeat by hand the sequence a service would use, such as publishing inside a transaction
 * or asking for a user's roles.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Transactions;
using System.Web.Security;
using Sysazo.Core;
using Sysazo.Core.Blobs;
using Sysazo.Core.Model;
using Sysazo.Core.Repositories;
using Sysazo.Core.Repositories.SqlServer;
using Sysazo.Core.Search;
using Sysazo.Core.Security;
using Sysazo.Core.Services;
using Xunit;
using SqlMembershipProvider = Sysazo.Core.Repositories.SqlServer.SqlMembershipProvider;

namespace Sysazo.Tests
{
    /// <summary>
    /// Test classes in the same xUnit collection never run in parallel, so these tests do not share
    /// the database with another class of that collection at the same time.
    /// </summary>
    [Collection("BootStrapper")]
    public class DatabaseTests : DatabaseFixture
    {
        private readonly SqlContentRepository _content = new SqlContentRepository();
        /// <summary>
        /// Read from the sites after they are stored, so they hold the IDs the repository assigned.
        /// </summary>
        private readonly int _en;
        private readonly int _sv;

        // A site with two languages, stored as SiteService does.
        public DatabaseTests()
        {
            var sites = new SqlSiteRepository();
            var site = new Site { SystemName = "Test", LanguageCode = "en", IsEnabled = true, Weight = 1 };
            sites.Insert(site);
            // Reusing the site's ID adds Swedish as a second language of that same site rather
            // than a new site.
            var sv = new Site { ID = site.ID, LanguageCode = "sv", IsEnabled = true, Weight = 2 };
            sites.AddLanguage(sv);
            _en = site.LanguageID;
            _sv = sv.LanguageID;
            ClearCache();
        }

        private Folder NewFolder(string title, int? parentID = null, int languageID = 0)
        {
            // A languageID of 0 means English. The slug is the lowercased title, so "News" gets
            // "news", which the slug test looks up.
            return new Folder { LanguageID = languageID == 0 ? _en : languageID, Slug = title.ToLowerInvariant(), Title = title, ParentID = parentID };
        }

        private Folder Insert(string title, int? parentID = null, int languageID = 0, int id = 0)
        {
            var folder = NewFolder(title, parentID, languageID);
            // An ID of 0 lets the repository assign one, while an existing ID stores another
            // language version of that same content.
            folder.ID = id;
            _content.Insert(folder);
            return folder;
        }

        // Folders are not searchable by default: these queries take them all.
        private string[] Titles(ContentQuery query, bool sort = true)
        {
            // Only a zero LanguageID is replaced, so a query that sets a language keeps it.
            query.LanguageID = query.LanguageID == 0 ? _en : query.LanguageID;
            query.SearchNonSearchable = null;
            var titles = _content.Search(query).Select(x => x.Title);
            // With sort false the repository's own order is kept for tests that check ordering;
            // otherwise titles are sorted so the comparison does not depend on it.
            return (sort ? titles.OrderBy(x => x) : titles).ToArray();
        }

        #region Content

        [Fact]
        public void ADraftIsPublishedOverTheContentWhoseTextIsKeptAsAVersion()
        {
            var page = Insert("About");
            var draft = NewFolder("About us");
            draft.ID = page.ID;
            draft.IsDraft = true;
            // GetDraft below is asked for this draft with the same user ID, 7.
            draft.ModifiedByID = 7;
            _content.Insert(draft);
            Assert.Equal("About", _content.Get(page.ID, _en).Title);
            Assert.Equal("About us", _content.GetDraft(page.ID, _en, 7).Title);

            // As ContentService.Publish does it.
            using (var scope = new TransactionScope())
            {
                // The published row is stored again as version 1 before Publish overwrites it;
                // this produces the single version checked below.
                var original = _content.Get(page.ID, _en);
                original.Version = 1;
                _content.Insert(original);
                _content.Publish(draft);
                // Without Complete, disposing the scope rolls back both the version insert and the
                // publish.
                scope.Complete();
            }

            Assert.Equal("About us", _content.Get(page.ID, _en).Title);
            Assert.Null(_content.GetDraft(page.ID, _en, 7));
            Assert.Equal("About", _content.GetVersions(page.ID, _en).Single().Title);
            Assert.Equal("About", _content.GetVersion(page.ID, _en, 1).Title);
        }

        [Fact]
        public void EachContentComesInTheQuerysLanguageOrElseInTheSitesFirstLanguageThatHasIt()
        {
            // "Both" is English and "Bada" is its Swedish version under the same ID; "Svenska"
            // exists only in Swedish. Fallback in English gives Both and Svenska, and in Swedish
            // Bada and Svenska. NotTranslated gives only content lacking the query language,
            // Svenska. Always gives only content in it, Both.
            Insert("Bada", null, _sv, Insert("Both").ID);
            Insert("Svenska", null, _sv);

            Assert.Equal(new[] { "Both", "Svenska" }, Titles(new ContentQuery { LanguageMode = LanguageMode.Fallback }));
            Assert.Equal(new[] { "Bada", "Svenska" }, Titles(new ContentQuery { LanguageID = _sv, LanguageMode = LanguageMode.Fallback }));
            Assert.Equal(new[] { "Svenska" }, Titles(new ContentQuery { LanguageMode = LanguageMode.NotTranslated }));
            Assert.Equal(new[] { "Both" }, Titles(new ContentQuery { LanguageMode = LanguageMode.Always }));
        }

        [Fact]
        public void ContentIsFoundByItsSlugOrAnAliasInAnyLanguageOfItsSite()
        {
            var news = Insert("News");
            // The alias is set in English but found through Swedish, since both are languages of
            // one site. SharedID is not a language of that site, and "new" shows that a slug must
            // match whole, not as a prefix.
            _content.SetAliases(news.ID, _en, new[] { "old-news" });

            Assert.Equal(news.ID, _content.Get("news", _en).ID);
            Assert.Equal(news.ID, _content.Get("old-news", _sv).ID);
            Assert.Null(_content.Get("news", SiteService.SharedID));
            Assert.Null(_content.Get("new", _en));
        }

        [Fact]
        public void SearchReturnsTheRequestedPageInTheRequestedOrderAndTheTotal()
        {
            foreach (var title in new[] { "Delta", "Alpha", "Echo", "Charlie", "Bravo" })
            {
                Insert(title);
            }

            // PageIndex counts from zero. Sorted descending the titles run Echo, Delta, Charlie,
            // Bravo, Alpha, so the second page of two holds Charlie and Bravo, and Count is set on
            // the query to the total before paging, 5.
            var query = new ContentQuery { PageIndex = 1, PageSize = 2 };
            query.OrderBy.Add(new SortItem("Title DESC"));
            Assert.Equal(new[] { "Charlie", "Bravo" }, Titles(query, false));
            Assert.Equal(5, query.Count);
        }

        [Fact]
        public void FullTextSearchFindsContentHavingAllTheWordsBestMatchFirst()
        {
            Insert("Pears and apples");
            Insert("Plums");
            // "Apples" has the word in both title and description and ranks first, ahead of "Pears
            // and apples". "apples pears" needs every word, so only the latter matches.
            var apples = NewFolder("Apples");
            apples.Description = "<p>Red apples</p>";
            _content.Insert(apples);

            Assert.Equal(new[] { "Apples", "Pears and apples" }, Titles(new ContentQuery { Text = "apples" }, false));
            Assert.Equal(new[] { "Pears and apples" }, Titles(new ContentQuery { Text = "apples pears" }));
            Assert.Empty(Titles(new ContentQuery { Text = "cherries" }));
        }

        [Fact]
        public void TheArchiveCountsContentPerDayCreated()
        {
            // The first two fall on the same day, one early and one a second before midnight, so
            // they count together. Keys carry no time of day, which gives counts 2 and 1.
            foreach (var created in new[] { new DateTime(2009, 1, 31, 8, 0, 0), new DateTime(2009, 1, 31, 23, 59, 59), new DateTime(2010, 2, 3) })
            {
                var folder = NewFolder("Dated");
                folder.Created = created;
                _content.Insert(folder);
            }

            var archive = _content.GetArchive(new ContentQuery { LanguageID = _en, SearchNonSearchable = null });
            Assert.Equal(new[] { new DateTime(2009, 1, 31), new DateTime(2010, 2, 3) }, archive.Keys.OrderBy(x => x));
            Assert.Equal(new[] { 2, 1 }, archive.OrderBy(x => x.Key).Select(x => x.Value));
        }

        [Fact]
        public void ContentAndUsersAreFoundByAValueInTheirXml()
        {
            var users = new SqlUserRepository();
            foreach (var name in new[] { "Red", "Blue" })
            {
                var folder = NewFolder(name);
                // Both query kinds match a named value in the stored XML: MetaDataValue one of the
                // MetaData entries, and PropertyValue a property such as Description.
                folder.MetaData["color"] = name;
                folder.Description = name + " things";
                _content.Insert(folder);

                var user = new User { Username = name };
                user.MetaData["team"] = name;
                users.Insert(user);
            }

            Assert.Equal(new[] { "Red" }, Titles(new ContentQuery { MetaDataValue = new PersistedValue { Name = "color", Value = "Red" } }));
            Assert.Equal(new[] { "Blue" }, Titles(new ContentQuery { PropertyValue = new PersistedValue { Name = "Description", Value = "Blue things" } }));
            Assert.Equal("Red", users.Search(new UserQuery { MetaDataValue = new PersistedValue { Name = "team", Value = "Red" } }).Single().Username);
        }

        [Fact]
        public void DeleteRestoreAndRemoveReachTheWholeSubtree()
        {
            var root = Insert("Root");
            var child = Insert("Child", root.ID);
            var grandchild = Insert("Grandchild", child.ID);
            Insert("Other");

            // Delete marks the whole subtree, so Root, Child and Grandchild show up only with
            // SearchDeleted true and a default search keeps just Other. SearchDeleted null takes
            // both kinds.
            _content.Delete(root.ID);
            Assert.Equal(new[] { "Child", "Grandchild", "Root" }, Titles(new ContentQuery { SearchDeleted = true }));
            Assert.Equal(new[] { "Other" }, Titles(new ContentQuery()));
            // MinDepth 1 leaves out the parent itself, while 0 includes it.
            Assert.Equal(new[] { "Child", "Grandchild" }, Titles(new ContentQuery { ParentID = root.ID, MinDepth = 1, SearchDeleted = null }));
            Assert.Equal(new[] { "Child", "Grandchild", "Root" }, Titles(new ContentQuery { ParentID = root.ID, MinDepth = 0, SearchDeleted = null }));

            // Restore brings the whole subtree back, leaving nothing marked deleted.
            _content.Restore(root.ID);
            Assert.Empty(Titles(new ContentQuery { SearchDeleted = true }));

            // Remove deletes for good, taking the grandchild with the child, while Root stays.
            _content.Remove(child.ID);
            Assert.Null(_content.Get(grandchild.ID, _en));
            Assert.Equal(new[] { "Other", "Root" }, Titles(new ContentQuery()));
        }

        #endregion

        [Fact]
        public void ABlobIsWrittenInChunksAndReadBackWhole()
        {
            // Multiplying by 7 and casting wraps modulo 256, e.g. 37 gives 259, stored as 3, so
            // the 20000 bytes are not uniform.
            var data = Enumerable.Range(0, 20000).Select(x => (byte)(x * 7)).ToArray();
            var blobs = ServiceLocator.Get<BlobService>();
            var blob = new Blob { Name = "data.bin" };
            blobs.Insert(blob, new MemoryStream(data));

            var output = new MemoryStream();
            // Read back through the blob provider, not the repository, into a fresh stream.
            ServiceLocator.Get<IBlobProvider>().Get(blob.ID, output);
            Assert.Equal(data, output.ToArray());
            Assert.Equal(data.Length, new SqlBlobRepository().Get(blob.ID).Size);
            // The total is expected to equal this blob's length, so it must be the only blob
            // stored.
            Assert.Equal(data.Length, blobs.TotalSize);
        }

        #region Users, roles and comments

        [Fact]
        public void MembershipCreatesAndValidatesUsersAndTheRepositoriesKeepTheirRoles()
        {
            var membership = new SqlMembershipProvider();
            // The provider looks up its connection string by the name Lemoon.
            membership.Initialize("SqlMembershipProvider", new NameValueCollection { { "connectionStringName", "Lemoon" } });
            MembershipCreateStatus status;
            Assert.Equal("anna", membership.CreateUser("anna", "secret", "anna@example.com", null, null, true, null, out status).UserName);
            Assert.Equal(MembershipCreateStatus.Success, status);
            Assert.True(membership.ValidateUser("anna", "secret"));
            // The password check is case-sensitive, and an unknown user fails as well.
            Assert.False(membership.ValidateUser("anna", "Secret"));
            Assert.False(membership.ValidateUser("bert", "secret"));

            // As UserService.GetRolesByUser asks for them.
            var id = new SqlUserRepository().GetByUsername("anna", membership.Name, membership.ApplicationName).Value;
            var roles = new SqlRoleRepository();
            var editors = new Role { Name = "Editors" };
            roles.Insert(editors);
            roles.AddUserToRole(id, editors.ID);
            // IncludeSystemRoles adds the two built-in roles expected below, and Windows roles are
            // left out.
            var query = new RoleQuery { IncludeSystemRoles = true, SearchWindowsRoles = false };
            query.Users.Add(id);
            Assert.Equal(new[] { @"BUILT-IN\Authenticated", @"BUILT-IN\Everyone", "Editors" }, roles.Search(query).Select(x => x.Name).OrderBy(x => x));
        }

        [Fact]
        public void CommentsAreFoundOnlyOnContentTheUserMayAccess()
        {
            var open = Insert("Open");
            var comments = new SqlCommentRepository();
            comments.Insert(new Comment { ContentID = open.ID, LanguageID = _en, Body = "On open" });
            comments.Insert(new Comment { ContentID = Insert("Closed").ID, LanguageID = _en, Body = "On closed" });

            // The user's role may edit the one item; everyone may read all (Populate.sql).
            var user = new User { Username = "editor", IsApproved = true };
            new SqlUserRepository().Insert(user);
            var editors = new Role { Name = "Editors" };
            new SqlRoleRepository().Insert(editors);
            new SqlRoleRepository().AddUserToRole(user.ID, editors.ID);
            var acl = new List<AccessControlEntry> { new AccessControlEntry { RoleID = editors.ID, AllowMask = AccessMask.Edit } };
            // ItemOnly sets the list on Open alone, not on content below it.
            new SqlPermissionRepository().SetAccessControlList(EntityType.Content, open.ID, acl, RecursionMethod.ItemOnly);

            // Only the comment on Open passes the Edit check for this user. The anonymous user,
            // searching with the query's default mask, sees both comments.
            Assert.Equal("On open", comments.Search(new CommentQuery { LanguageID = _en, UserID = user.ID, AccessMask = AccessMask.Edit }).Single().Body);
            Assert.Equal(2, comments.Search(new CommentQuery { LanguageID = _en, UserID = UserService.AnonymousID }).Count);

            // by the depth of the commented content below a given item, or below the roots
            comments.Insert(new Comment { ContentID = Insert("Child", open.ID).ID, LanguageID = _en, Body = "On child" });
            // Depth counts from the given content: 1 to 1 gives only its children, and MinDepth 0
            // adds the content itself, so On open and On child. With no ContentID, MaxDepth 0
            // keeps root content only: Open and Closed, not Child.
            Assert.Equal("On child", comments.Search(new CommentQuery { LanguageID = _en, AccessMask = null, ContentID = open.ID, MinDepth = 1, MaxDepth = 1 }).Single().Body);
            Assert.Equal(2, comments.Search(new CommentQuery { LanguageID = _en, AccessMask = null, ContentID = open.ID, MinDepth = 0 }).Count);
            Assert.Equal(2, comments.Search(new CommentQuery { LanguageID = _en, AccessMask = null, ContentID = null, MaxDepth = 0 }).Count);
        }

        #endregion

        [Fact]
        public void AnExtensionIsRegisteredWithTheDefaultValuesOfItsSettings()
        {
            // The daemon is looked up by its full type name.
            var daemon = (Sysazo.Core.Daemons.ActiveDirectoryDaemon)ServiceLocator.Get<DaemonService>().Get(typeof(Sysazo.Core.Daemons.ActiveDirectoryDaemon).FullName);
            // Nothing in the test sets AutoImport, so true here is the setting's default value.
            Assert.True(daemon.AutoImport);
        }
    }
}
