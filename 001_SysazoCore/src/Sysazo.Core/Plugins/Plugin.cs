using System;
using System.Reflection;
using Sysazo.Core.Model;
using Sysazo.Core.Services;

namespace Sysazo.Core.Plugins
{
    /// <summary>
    /// An extension called by the services at their hooks: a plugin handles a Hook with a public
    /// method of the hook's name (e.g. <c>public void OnContentInsert(Content inserted)</c>).
    /// </summary>
    [Serializable]
    public abstract class Plugin : Extension
    {
        /// <summary>
        /// The plugin's method for a hook, or null if it does not handle the hook.
        /// </summary>
        public PluginMethod GetMethod(Hook hook)
        {
            MethodInfo method = GetType().GetMethod(hook.ToString(), BindingFlags.Public | BindingFlags.Instance);
            return method == null ? null : new PluginMethod(this, method);
        }

        #region Services

        protected ContentService ContentService
        {
            get { return ServiceLocator.Get<ContentService>(); }
        }

        protected ContentTypeService ContentTypeService
        {
            get { return ServiceLocator.Get<ContentTypeService>(); }
        }

        protected ImageService ImageService
        {
            get { return ServiceLocator.Get<ImageService>(); }
        }

        protected JobService JobService
        {
            get { return ServiceLocator.Get<JobService>(); }
        }

        #endregion
    }
}
