using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using LicenseServer;
using log4net;
using log4net.Config;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Sysazo.Core.Blobs;
using Sysazo.Core.Caching;
using Sysazo.Core.Daemons;
using Sysazo.Core.Model;
using Sysazo.Core.Repositories;
using Sysazo.Core.Repositories.SqlServer;
using Sysazo.Core.Services;

namespace Sysazo.Core
{
    /// <summary>
    /// Starts the application: logging, the container with the services, repositories and content types,
    /// and, once the database is installed, the extensions, the start-up tasks and the daemons.
    /// </summary>
    public static class BootStrapper
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // Services that the container creates once.
        private static readonly Type[] _services =
        {
            typeof(CacheService), typeof(ExtensionService), typeof(PluginService), typeof(ContentTypeService),
            typeof(DaemonService), typeof(UserService), typeof(PermissionService), typeof(SiteService),
            typeof(SettingService), typeof(TagService), typeof(ContentService), typeof(CommentService),
            typeof(BlobService), typeof(ImageService), typeof(DashboardService), typeof(JobService),
            typeof(MailService), typeof(LicenseService)
        };

        private static IUnityContainer _container;
        private static IRepositoryProvider _repositoryProvider;
        private static Dictionary<string, Type> _extensionTypes;
        private static readonly List<IBootStrapperTask> _tasks = new List<IBootStrapperTask>();
        private static readonly List<DaemonExecutor> _executors = new List<DaemonExecutor>();

        public static InstallationState InstallationState { get; private set; }

        public static void Start()
        {
            XmlConfigurator.Configure();
            _log.Info("Starting");

            _extensionTypes = FindExtensionTypes();
            _container = new UnityContainer();

            _repositoryProvider = new SqlRepositoryProvider();
            _repositoryProvider.Initialize(new NameValueCollection());
            _repositoryProvider.Register(_container);
            _container.RegisterInstance(_repositoryProvider);

            var blobProvider = new SqlBlobProvider();
            blobProvider.Initialize(new NameValueCollection());
            _container.RegisterInstance<IBlobProvider>(blobProvider);
            _container.RegisterType<ICacheProvider, HttpCacheProvider>(new ContainerControlledLifetimeManager());
            _container.RegisterType<ILicenseServer, LicenseServerClient>();

            foreach (var service in _services)
            {
                _container.RegisterType(service, new ContainerControlledLifetimeManager());
            }

            // A new instance of a content class for each ServiceLocator.Get<Content>(contentTypeID).
            foreach (var type in _extensionTypes.Values.Where(x => typeof(Content).IsAssignableFrom(x) && !x.IsAbstract))
            {
                _container.RegisterType(typeof(Content), type, type.FullName, new InjectionConstructor());
            }

            ServiceLocator.Initialize(_container);

            InstallationState = _repositoryProvider.IsInstalled ? InstallationState.Complete : InstallationState.Required;
            if (InstallationState == InstallationState.Complete)
            {
                Run();
            }
            _log.InfoFormat("Started, installation {0}", InstallationState);
        }

        public static void Stop()
        {
            _tasks.ForEach(x => x.Shutdown());
            _tasks.Clear();
            _executors.ForEach(x => x.Stop());
            _executors.Clear();
            _log.Info("Stopped");
        }

        public static List<InstallationCheck> GetInstallationChecks()
        {
            return _repositoryProvider.GetInstallationChecks();
        }

        /// <summary>
        /// Installs the database, then starts what needs it.
        /// </summary>
        public static void Install()
        {
            _repositoryProvider.Install();

            if (_repositoryProvider.IsInstalled)
            {
                InstallationState = InstallationState.Complete;
                Run();
            }
        }

        /// <summary>
        /// The class of an extension (or content type) by its ID, or null when it is not loaded.
        /// </summary>
        public static Type GetExtensionType(string id)
        {
            Type type;
            var types = _extensionTypes ?? (_extensionTypes = FindExtensionTypes());
            return id != null && types.TryGetValue(id, out type) ? type : null;
        }

        // Registers the extensions in the database, runs the start-up tasks and starts one executor per daemon.
        private static void Run()
        {
            _container.Resolve<ExtensionService>().Register(_extensionTypes.Values);

            foreach (var type in GetTypes(x => typeof(IBootStrapperTask).IsAssignableFrom(x) && !x.IsAbstract && !x.IsInterface))
            {
                var task = (IBootStrapperTask)_container.Resolve(type);
                task.Startup();
                _tasks.Add(task);
            }

            foreach (var daemon in _container.Resolve<DaemonService>().GetAll())
            {
                var executor = new DaemonExecutor(daemon);
                executor.Start();
                _executors.Add(executor);
            }
        }

        // Content classes (each one a content type) and the other extension classes, by full name.
        private static Dictionary<string, Type> FindExtensionTypes()
        {
            var types = new Dictionary<string, Type>();
            foreach (var type in GetTypes(x => !x.IsGenericTypeDefinition && (typeof(Content).IsAssignableFrom(x) || (typeof(Extension).IsAssignableFrom(x) && !typeof(ContentType).IsAssignableFrom(x) && !x.IsAbstract))))
            {
                types[type.FullName] = type;
            }
            return types;
        }

        // The matching classes of Sysazo.Core and of the loaded assemblies that use it (under ASP.NET: bin
        // and App_Code); a class that cannot be loaded here (e.g. its framework assembly is missing) is left out.
        private static IEnumerable<Type> GetTypes(Func<Type, bool> predicate)
        {
            var core = typeof(BootStrapper).Assembly;

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(x => x == core || x.GetReferencedAssemblies().Any(n => n.Name == core.GetName().Name)))
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(x => x != null).ToArray();
                }

                foreach (var type in types.Where(x => x.IsClass))
                {
                    bool match;
                    try
                    {
                        match = predicate(type);
                    }
                    catch (TypeLoadException ex)
                    {
                        _log.Warn("Class " + type.FullName + " cannot be loaded.", ex);
                        match = false;
                    }

                    if (match)
                    {
                        yield return type;
                    }
                }
            }
        }
    }
}
