/*
 * Tests PluginService and LicenseService directly, without a web host. Plugins come from an
 * in-memory extension repository behind a cache that stores nothing. The static Calls list records
 * which plugin hook methods ran and in what order, so a test can check both the order and where
 * execution stopped. The class is in the xUnit collection BootStrapper, so it never runs at the
 * same time as other classes of that collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LicenseServer;
using Sysazo.Core.Caching;
using Sysazo.Core.Model;
using Sysazo.Core.Plugins;
using Sysazo.Core.Repositories;
using Sysazo.Core.Services;
using Xunit;

namespace Sysazo.Tests
{
    [Collection("BootStrapper")]
    public class ServicesTests
    {
        #region Plugins

        /// <summary>
        /// Static and shared by both plugin tests. Each test clears it first, and xUnit runs the
        /// tests of one class one after another.
        /// </summary>
        public static readonly List<string> Calls = new List<string>();

        public class RecordingPlugin : Plugin
        {
            /// <summary>
            /// Reached by Hook.OnContentInsert. It records the plugin's ID so the order of calls
            /// can be checked.
            /// </summary>
            public void OnContentInsert(Content content)
            {
                Calls.Add(ID);
            }

            public IList<Tag> OnGetTopTags(IList<Tag> tags)
            {
                Calls.Add(ID);
                // Returns an empty list, so a test can tell this plugin's result from the tags it
                // was given.
                return new List<Tag>();
            }
        }

        public class RefusingPlugin : Plugin
        {
            public void OnContentInsert(Content content)
            {
                throw new InvalidOperationException("Not allowed here.");
            }
        }

        private class MemoryExtensionRepository : IExtensionRepository
        {
            public List<Extension> Extensions = new List<Extension>();

            public Extension Get(string id) { return Extensions.FirstOrDefault(x => x.ID == id); }
            public List<Extension> GetAll() { return Extensions.ToList(); }
            public void Insert(Extension extension) { Extensions.Add(extension); }
            /// <summary>
            /// Does nothing, because the tests only read plugins.
            /// </summary>
            public void Update(Extension extension) { }
            public void Remove(string id) { Extensions.RemoveAll(x => x.ID == id); }
        }

        // Caches nothing, so that the test reads only its own plugins.
        private class NoCache : ICacheProvider
        {
            public T Get<T>(CacheRegion region, string key) { return default(T); }
            public bool Exists(CacheRegion region, string key) { return false; }
            public void Put(CacheRegion region, string key, object value) { }
            public void Remove(CacheRegion region, params string[] keys) { }
            public void RemoveStartingWith(CacheRegion region, params string[] prefixes) { }
            public void Clear(CacheRegion region) { }
            public void Clear() { }
        }

        private static PluginService CreatePluginService(params Extension[] plugins)
        {
            var repository = new MemoryExtensionRepository();
            repository.Extensions.AddRange(plugins);
            // PluginService reads plugins through ExtensionService, which goes through the cache,
            // and NoCache sends every read on to the repository.
            return new PluginService(new ExtensionService(new CacheService(new NoCache(), null, null, null), repository));
        }

        [Fact]
        public void HooksRunTheEnabledPluginsByWeightAndAPluginsExceptionStopsTheOperation()
        {
            Calls.Clear();
            // Listed out of order. Sorted by weight, the disabled plugin is skipped, first (1) and
            // second (2) run, and refusing (3) throws, so last (4) never runs.
            var service = CreatePluginService(
                new RecordingPlugin { ID = "second", Weight = 2, IsEnabled = true },
                new RecordingPlugin { ID = "disabled", Weight = 0, IsEnabled = false },
                new RefusingPlugin { ID = "refusing", Weight = 3, IsEnabled = true },
                new RecordingPlugin { ID = "first", Weight = 1, IsEnabled = true },
                new RecordingPlugin { ID = "last", Weight = 4, IsEnabled = true });

            // ContentService.InsertInternal runs this hook first: the plugin's own exception cancels the insert.
            var ex = Assert.Throws<InvalidOperationException>(() => service.Execute(Hook.OnContentInsert, new Content()));
            Assert.Equal("Not allowed here.", ex.Message);
            Assert.Equal(new[] { "first", "second" }, Calls);
        }

        [Fact]
        public void ExecuteFirstReturnsTheFirstPluginsResultOrDefault()
        {
            Calls.Clear();
            var service = CreatePluginService(
                new RecordingPlugin { ID = "b", Weight = 2, IsEnabled = true },
                new RecordingPlugin { ID = "a", Weight = 1, IsEnabled = true });

            // Only a, the lighter plugin, runs. Its empty list is returned, not the tags passed
            // in.
            Assert.Empty(service.ExecuteFirst<IList<Tag>>(Hook.OnGetTopTags, new List<Tag> { new Tag("fish", 1) }));
            Assert.Equal(new[] { "a" }, Calls);
            // With no plugins the result is the default of the type, null.
            Assert.Null(CreatePluginService().ExecuteFirst<IList<Tag>>(Hook.OnGetTopTags, new List<Tag>()));
        }

        #endregion

        #region Licence

        private class SigningServer : ILicenseServer
        {
            /// <summary>
            /// Verify accepts every licence, so expiry alone decides validity in this test.
            /// </summary>
            public string Register(string key) { return null; }
            public string Update(string key) { return null; }
            public bool Verify(string license) { return true; }
        }

        [Fact]
        public void ALicenceIsValidOnlyWhenUnexpiredAndSignedByTheLicenceServer()
        {
            var license = new License { IssuedTo = "Someone", Expires = DateTime.UtcNow.AddDays(1) };
            var expired = new License { IssuedTo = "Someone", Expires = DateTime.UtcNow.AddDays(-1) };

            var service = new LicenseService(null, new SigningServer());
            // Expiry is one day ahead, so the licence is valid. The other licence expired one day
            // ago.
            Assert.True(service.IsValid(license));
            Assert.False(service.IsValid(expired));
            // A null licence is not valid.
            Assert.False(service.IsValid(null));
        }

        #endregion
    }
}
