/*
 * Tests that users and groups in the directory file reach the site's users and roles.
 * PrincipalContext reads the file anew on each query. The daemon searches the file, and
 * UserService imports a group with its members or a single user by name. A later daemon Run
 * carries file changes into the stored users: a new email, an enabled flag, a user gone from the
 * file. Directory rewrites the whole file before each step, so every step sees only the users
 * passed to it. The last test checks that a missing file, or a domain name other than the file's,
 * makes the context throw, while the name matches ignoring case.
 */
using System;
using System.IO;
using System.Linq;
using System.DirectoryServices.AccountManagement;
using Sysazo.Core.Daemons;
using Sysazo.Core.Services;
using Xunit;

namespace Sysazo.Tests
{
    /// <summary>
    /// Users and roles imported from Active Directory (the stand-in's directory file) through the daemon and UserService.
    /// </summary>
    [Collection("BootStrapper")]
    public class ActiveDirectoryTests : DatabaseFixture
    {
        /// <summary>
        /// The group's guid in the file; SynchronizeRole finds the group by it.
        /// </summary>
        private const string Writers = "0f8fad5b-d9cb-469f-a165-70867728950e";
        /// <summary>
        /// The same path PrincipalContext opens: ActiveDirectory.xml under the data directory.
        /// </summary>
        private static string File => Path.Combine((string)AppDomain.CurrentDomain.GetData("DataDirectory"), "ActiveDirectory.xml");

        private void Directory(string users)
        {
            // Domain "example", the given user elements, then one group listing two members; a
            // member whose user element was left out stays listed.
            System.IO.File.WriteAllText(File, "<directory domain=\"example\">" + users
                + "<group name=\"Writers\" description=\"They write\" guid=\"" + Writers + "\"><member sam=\"jdoe\" /><member sam=\"asmith\" /></group></directory>");
        }

        [Fact]
        public void ARoleImportsItsMembersAndTheDaemonBringsTheirChanges()
        {
            // Only the first user matches "john*"; the second is enabled="false", so once imported
            // it must not be approved.
            Directory("<user sam=\"jdoe\" name=\"John Doe\" email=\"jdoe@example.com\" guid=\"7c9e6679-7425-40de-944b-e07fc1f90ae7\" />"
                + "<user sam=\"asmith\" name=\"Ann Smith\" guid=\"16fd2706-8baf-433b-82eb-8c7fada847da\" enabled=\"false\" />");
            var daemon = ServiceLocator.Get<DaemonService>().Get<ActiveDirectoryDaemon>();
            Assert.Equal(new[] { "jdoe" }, daemon.Search("john*", 0, 10).Select(x => x.Username));
            Assert.Equal("Writers", daemon.SearchRoles("*", 0, 10).Single().Name);

            var users = ServiceLocator.Get<UserService>();
            // Importing the group brings its description and creates its members as users.
            var role = users.SynchronizeRole(new Guid(Writers));
            Assert.Equal("They write", role.Description);
            var jdoe = users.GetByUsername("jdoe", null);
            Assert.True(jdoe.IsWindowsUser);
            Assert.Equal("jdoe@example.com", jdoe.Email);
            Assert.False(users.GetByUsername("asmith", null).IsApproved);
            // System roles are filtered out, leaving only roles that came from directory groups.
            Assert.Equal(new[] { "Writers" }, users.GetRolesByUser(jdoe.ID).Where(x => !x.IsSystemRole).Select(x => x.Name));

            // The second file changes the first user's email and drops the second user's enabled
            // attribute, which the assertions below expect to count as enabled.
            Directory("<user sam=\"jdoe\" name=\"John Doe\" email=\"john@example.com\" guid=\"7c9e6679-7425-40de-944b-e07fc1f90ae7\" />"
                + "<user sam=\"asmith\" name=\"Ann Smith\" guid=\"16fd2706-8baf-433b-82eb-8c7fada847da\" />");
            daemon.Run();
            Assert.Equal("john@example.com", users.Get(jdoe.ID).Email);
            Assert.True(users.GetByUsername("asmith", null).IsApproved);

            // The first user is gone from the file; after Run the stored user still exists but is
            // marked deleted.
            Directory("<user sam=\"asmith\" name=\"Ann Smith\" guid=\"16fd2706-8baf-433b-82eb-8c7fada847da\" />");
            daemon.Run();
            Assert.True(users.Get(jdoe.ID).IsDeleted);
            // With no group left in the file, SynchronizeRole returns null.
            System.IO.File.WriteAllText(File, "<directory domain=\"example\" />");
            Assert.Null(users.SynchronizeRole(new Guid(Writers)));
        }

        // LemoonModule.AuthenticateRequest imports a Windows user it does not know yet with SynchronizeUser(sam, null).
        [Fact]
        public void SigningInImportsAnUnknownDirectoryUserWithItsGroup()
        {
            Directory("<user sam=\"jdoe\" name=\"John Doe\" email=\"jdoe@example.com\" guid=\"7c9e6679-7425-40de-944b-e07fc1f90ae7\" />");
            var users = ServiceLocator.Get<UserService>();
            // A name absent from the file imports nothing and stores no user.
            Assert.Null(users.SynchronizeUser("nobody", null));
            Assert.Null(users.GetByUsername("nobody", null));

            // Importing one user also gives them the groups the file lists them in.
            users.SynchronizeUser("jdoe", null);
            var jdoe = users.GetByUsername("jdoe", null);
            Assert.Equal("John Doe", jdoe.Name);
            Assert.Equal("jdoe@example.com", jdoe.Email);
            Assert.Equal(new[] { "Writers" }, users.GetRolesByUser(jdoe.ID).Where(x => !x.IsSystemRole).Select(x => x.Name));
        }

        [Fact]
        public void AnotherDomainOrNoDirectoryDoesNotAnswer()
        {
            var daemon = ServiceLocator.Get<DaemonService>().Get<ActiveDirectoryDaemon>();
            // The test expects no directory file at this point, so the context fails as if no
            // server answered.
            Assert.Throws<PrincipalServerDownException>(() => daemon.Search("*", 0, 10));
            Directory("");
            // The file's domain is "example", so a context for "other" fails too.
            daemon.Domain = "other";
            Assert.Throws<PrincipalServerDownException>(() => daemon.Search("*", 0, 10));
            // A fresh daemon from the service with "EXAMPLE" matches "example" ignoring case; the
            // file holds only the group, so the search finds no users.
            daemon = ServiceLocator.Get<DaemonService>().Get<ActiveDirectoryDaemon>();
            daemon.Domain = "EXAMPLE";
            Assert.Empty(daemon.Search("*", 0, 10));
        }
    }
}
