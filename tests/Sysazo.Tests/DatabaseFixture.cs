using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using Sysazo.Core;
using Sysazo.Core.Caching;
using Sysazo.Core.Services;
using Xunit;

namespace Sysazo.Tests
{
    [CollectionDefinition("BootStrapper")]
    public class BootStrapperCollection : ICollectionFixture<ClientConfiguration>
    {
    }

    /// <summary>
    /// Mono's System.Web, once started (the cache, HostingEnvironment), answers ConfigurationManager from the
    /// machine's web configuration alone, without the App.config's connection string and provider: start it
    /// before the collection's tests, then give ConfigurationManager its client configuration back.
    /// </summary>
    public class ClientConfiguration
    {
        public ClientConfiguration()
        {
            // Only replaces the configuration system when the cache exists outside a hosted
            // application; under hosting, the web configuration is the one wanted and is left
            // alone.
            var started = HttpRuntime.Cache != null && !HostingEnvironment.IsHosted;
            // configSystem is a private static field of ConfigurationManager; where the runtime
            // has no such field, nothing is replaced and the tests read whatever configuration is
            // already there.
            var field = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
            if (started && field != null)
            {
                // The true argument lets Activator use the client configuration system's
                // non-public constructor.
                field.SetValue(null, Activator.CreateInstance(typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem"), true));
            }
        }
    }

    /// <summary>
    /// A fresh database for each test: the application directory is a new temporary folder with a copy of the
    /// web root's install scripts and the database file in its App_Data; BootStrapper starts on it.
    /// </summary>
    public abstract class DatabaseFixture : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps each fixture's folder apart from every other run. The trailing
        /// separator makes ApplicationDirectory read as a directory.
        /// </summary>
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "sysazo-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        protected DatabaseFixture(bool install = true)
        {
            var scripts = Directory.CreateDirectory(Path.Combine(_directory, "App_Data", "Scripts")).FullName;
            foreach (var file in Directory.GetFiles(Path.Combine(WebRoot(), "App_Data", "Scripts"), "*.sql"))
            {
                File.Copy(file, Path.Combine(scripts, Path.GetFileName(file)));
            }

            // Set before Start, so a connection string using |DataDirectory| opens this test's
            // database file.
            AppDomain.CurrentDomain.SetData("DataDirectory", Path.Combine(_directory, "App_Data"));
            BootStrapper.Start();
            // Cleared after Start and before Install, so entries from the previous test's database
            // are gone before this one is written.
            ClearCache();
            if (install)
            {
                Install();
            }
        }

        // The web root (002_Lemoon/web) above the test assembly's folder.
        internal static string WebRoot()
        {
            // Walks from the test assembly's folder up to the drive root; if no web root is found
            // at any level, the constructor throws.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var web = Path.Combine(dir.FullName, "002_Lemoon", "web");
                if (Directory.Exists(web)) return web;
            }
            throw new DirectoryNotFoundException("002_Lemoon/web");
        }

        // SysazoContext is the thread's: set the application directory on the thread that installs.
        protected void Install()
        {
            SysazoContext.Current.ApplicationDirectory = _directory;
            BootStrapper.Install();
        }

        // The cache (HttpRuntime.Cache) outlives a test: what one database held must not show in the next.
        protected static void ClearCache()
        {
            ServiceLocator.Get<ICacheProvider>().Clear();
        }

        public void Dispose()
        {
            BootStrapper.Stop();
            // Reset so a later fixture cannot reach this database through DataDirectory.
            AppDomain.CurrentDomain.SetData("DataDirectory", null);
            try
            {
                // A delete that fails with an IOException leaves the folder in the temp path
                // rather than failing the test.
                Directory.Delete(_directory, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
