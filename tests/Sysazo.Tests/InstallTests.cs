/*
 * Covers the program's first start on an empty database and the setup that follows it.
 * InstallTests checks that the installation checks pass and that installing sets the database
 * version from the assembly. It also checks that installing creates the built-in site, role and
 * content types, and that a restart then reports the installation complete. SetupTests calls the
 * internal setup service by reflection, first without an issuing licence server, where every
 * affected table keeps its row count. It then calls it with IssuingServer registered, where the
 * administrator, the Editors role, the site, the dashboard and the licence all appear. Both
 * classes are in one xUnit collection, so their use of BootStrapper never runs in parallel.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Web.Security;
using LicenseServer;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Sysazo.Core;
using Sysazo.Core.Model;
using Sysazo.Core.Repositories;
using Sysazo.Core.Repositories.SqlServer;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Modules.CoreModule;
using Sysazo.Lemoon.Services;
using Unity;
using Xunit;
using SqlMembershipProvider = Sysazo.Core.Repositories.SqlServer.SqlMembershipProvider;

namespace Sysazo.Tests
{
    // A licence server that issues a licence for every key: the test's own double, never the program's.
    public class IssuingServer : ILicenseServer
    {
        /// <summary>
        /// Every key gets the same licence, issued to Test, the name the second setup test checks.
        /// </summary>
        public string Register(string key) { return new License { Key = "ABCDE-12345-FGHIJ-67890", IssuedTo = "Test" }.ToXml().ToString(); }
        public string Update(string key) { return null; }
        /// <summary>
        /// Every licence passes, and Update returns nothing.
        /// </summary>
        public bool Verify(string license) { return true; }
    }

    [Collection("BootStrapper")]
    public class InstallTests : DatabaseFixture
    {
        public InstallTests() : base(false)
        {
        }

        [Fact]
        public void TheChecksPassOnAnEmptyDatabaseAndInstallRunsTheScripts()
        {
            var provider = ServiceLocator.Get<IRepositoryProvider>();
            // On the empty database, the state before Install is Required.
            Assert.Equal(InstallationState.Required, BootStrapper.InstallationState);
            Assert.All(BootStrapper.GetInstallationChecks(), x => Assert.Equal(CheckStatus.Passed, x.Status));

            Install();

            var version = typeof(BootStrapper).Assembly.GetName().Version;
            // Only the major, minor and build of the assembly version are compared; the revision
            // is dropped.
            Assert.Equal(new Version(version.Major, version.Minor, version.Build), provider.Version);
            Assert.True(provider.TotalSize > 0);
            // Once the database is installed, the provider's last installation check is expected
            // to fail.
            Assert.Equal(CheckStatus.Failed, provider.GetInstallationChecks().Last().Status);
            Assert.Equal(SiteService.SharedID, new SqlSiteRepository().GetAll().Single().ID);
            Assert.Equal(@"BUILT-IN\Creators", new SqlRoleRepository().Get(UserService.CreatorsID).Name);
            Assert.NotNull(ServiceLocator.Get<ContentTypeService>().Get(typeof(Folder).FullName));

            // The next start finds the database's version equal to the assembly's.
            BootStrapper.Stop();
            BootStrapper.Start();
            Assert.Equal(InstallationState.Complete, BootStrapper.InstallationState);
        }
    }

    /// <summary>
    /// The install page's setup: BootStrapper installs the database, then SetupService creates the administrator,
    /// the Editors role, the site and the shared dashboard in one transaction that ends with the licence registration.
    /// </summary>
    [Collection("BootStrapper")]
    public class SetupTests : DatabaseFixture
    {
        // SetupService is internal to Lemoon: the page's call goes by reflection.
        private static readonly Type _setupService;

        // Runs before the fixture starts BootStrapper, which registers the content types of the loaded assemblies: load Lemoon's.
        static SetupTests()
        {
            _setupService = typeof(PolicyService).Assembly.GetType("Sysazo.Lemoon.Services.SetupService");
        }

        // Outside ASP.NET, Mono's Membership reads the machine's configuration alone: give it the program's provider.
        public SetupTests()
        {
            var provider = new SqlMembershipProvider();
            provider.Initialize("SysazoSqlMembershipProvider", new NameValueCollection { { "connectionStringName", "Lemoon" } });
            // Both the provider collection and the default provider are replaced through
            // Membership's private static fields, so the setup's membership calls reach the
            // program's SQL provider.
            typeof(Membership).GetField("providers", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new MembershipProviderCollection { provider });
            typeof(Membership).GetField("provider", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, provider);
        }

        private static bool Setup(out string error)
        {
            // Site title, language, user name and password come first; the method fills the last
            // two slots, and the error is read from index 5.
            var args = new object[] { "My site", "en", "admin", "secret1", null, null };
            // Resolved through the container, so it gets its dependencies injected, including any
            // LicenseService a test has registered.
            var setup = ServiceLocator.Get<IUnityContainer>().Resolve(_setupService);
            // Setup is non-public, hence the binding flags; reflection copies out parameters back
            // into args.
            var done = (bool)_setupService.GetMethod("Setup", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(setup, args);
            error = (string)args[5];
            SysazoContext.Current.User = UserService.GetAnonymous(); // the request that signed the administrator in ends here
            return done;
        }

        private static int Count(string table)
        {
            var database = DatabaseFactory.CreateDatabase();
            // The name is bracketed because User is a reserved word in SQL Server.
            return (int)database.ExecuteScalar(database.GetSqlStringCommand("SELECT COUNT(*) FROM dbo.[" + table + "]"));
        }

        [Fact]
        public void ARefusedLicenceFailsTheSetupAndLeavesNothingBehind()
        {
            // The tables the setup writes to, whose row counts must all stay the same.
            var tables = new[] { "User", "Role", "UserRole", "AccessControlEntry", "Site", "Content", "Dashboard", "Widget", "Setting" };
            var before = tables.Select(Count).ToList();

            string error;
            Assert.False(Setup(out error));

            // Without IssuingServer registered, setup reports the registration failure.
            Assert.Equal("Failed to register lemoon.", error);
            // Unchanged counts in all nine tables show that nothing the setup wrote was kept.
            Assert.Equal(before, tables.Select(Count).ToList());
        }

        [Fact]
        public void BehindTheLicenceCheckSetupCreatesTheAdministratorEditorsSiteAndDashboard()
        {
            var settings = ServiceLocator.Get<SettingService>();
            // Registering this instance makes later resolutions of LicenseService use
            // IssuingServer.
            ServiceLocator.Get<IUnityContainer>().RegisterInstance(new LicenseService(settings, new IssuingServer()));

            string error;
            // If setup fails, its error becomes the assertion message.
            Assert.True(Setup(out error), error);

            var users = ServiceLocator.Get<UserService>();
            var admin = users.Authenticate("admin", "secret1");
            Assert.True(admin.IsAdmin && admin.IsApproved);

            var editors = users.GetRole(Sysazo.Lemoon.Properties.Resources.Role_Editors_Name);
            var policies = new PolicyService(ServiceLocator.Get<PermissionService>());
            // Editors are expected to be allowed each of the four policies, checked with no
            // content item.
            Assert.All(new[] { Policy.Content, Policy.Dashboard, Policy.EditorialLogin, Policy.Files }, x => Assert.Equal(AllowDenyMask.Allow, policies.HasPolicy(editors.ID, null, x)));

            var site = ServiceLocator.Get<SiteService>().GetDefault();
            Assert.Equal("My site", site.Title);
            var content = ServiceLocator.Get<ContentService>();
            Assert.Equal("Home", Assert.IsType<Page>(content.Get(site.DefaultContentID.Value)).Title);
            // The Images folder is found by its slug in the site's language.
            Assert.Equal("Images", Assert.IsType<Folder>(content.GetBySlug("images", site.LanguageID)).Title);

            var dashboards = ServiceLocator.Get<DashboardService>();
            var shared = dashboards.GetDashboardsByUser(null).Single();
            // The shared dashboard is the one with no user, holding these five widgets in this
            // order.
            Assert.Equal(new[] { "Locked", "Recent", "Comments", "Statistics", "Support" }, dashboards.GetWidgetsByDashboard(shared.ID).Select(x => x.Name));

            // IssuedTo comes from the licence that IssuingServer returned.
            Assert.Equal("Test", ServiceLocator.Get<LicenseService>().Get().IssuedTo);
        }
    }
}
