using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Sysazo.Core.Plugins;

namespace Sysazo.Core.Services
{
    /// <summary>
    /// The plugins, and the calls of their hook methods. A hook runs the enabled plugins that handle it in
    /// Weight order; an exception thrown by a plugin stops the hook and the service operation that raised it.
    /// </summary>
    public class PluginService
    {
        private readonly ExtensionService _extensionService;

        public PluginService(ExtensionService extensionService)
        {
            _extensionService = extensionService;
        }

        public Plugin Get(string id)
        {
            return _extensionService.Get<Plugin>(id);
        }

        public T Get<T>() where T : Plugin
        {
            return _extensionService.Get<T>();
        }

        public List<Plugin> GetAll()
        {
            return _extensionService.GetExtensions().OfType<Plugin>().ToList();
        }

        public void Update(Plugin plugin)
        {
            _extensionService.Update(plugin);
        }

        public void Remove(string id)
        {
            _extensionService.Remove(id);
        }

        /// <summary>
        /// Calls every enabled plugin's method for the hook with the arguments.
        /// </summary>
        public void Execute(Hook hook, params object[] args)
        {
            foreach (var method in GetMethods(hook))
            {
                Invoke(method, args);
            }
        }

        /// <summary>
        /// Calls the first enabled plugin's method for the hook and returns its result; default(T) when no plugin handles it.
        /// </summary>
        public T ExecuteFirst<T>(Hook hook, params object[] args)
        {
            var method = GetMethods(hook).FirstOrDefault();
            return method == null ? default(T) : (T)Invoke(method, args);
        }

        private IEnumerable<PluginMethod> GetMethods(Hook hook)
        {
            return _extensionService.GetAllInternal().OfType<Plugin>()
                .Where(x => x.IsEnabled && x.IsLoaded)
                .OrderBy(x => x.Weight ?? int.MaxValue).ThenBy(x => x.ID)
                .Select(x => x.GetMethod(hook))
                .Where(x => x != null)
                .ToList();
        }

        private static object Invoke(PluginMethod method, object[] args)
        {
            try
            {
                return method.Method.Invoke(method.Plugin, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrow what the plugin threw, e.g. the refusal of an insert.
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
