/*
 * Exposes a Unity container as a static lookup: Initialize stores the container, and the Get and
 * GetAll methods resolve types from it, so Initialize must run before any resolution, since the
 * container field starts null.
 */
using System.Collections.Generic;
using System.Reflection;

using log4net;

using Unity;

namespace Sysazo.Core.Services
{
    public static class ServiceLocator
    {
        private static IUnityContainer _container;

        internal static void Initialize(IUnityContainer container)
        {
            _container = container;
        }

        public static T Get<T>()
        {
            return _container.Resolve<T>();
        }

        public static T Get<T>(string name)
        {
            return _container.Resolve<T>(name);
        }

        public static IEnumerable<T> GetAll<T>()
        {
            return _container.ResolveAll<T>();
        }

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
