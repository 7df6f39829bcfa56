/*
 * Startup task that brings each registered menu item extension in line with the Link, Policy and
 * Shortcut pairs declared in its class's DefaultValues attribute. It reads all extensions from
 * ExtensionService and keeps the MenuItemExtension ones. For each, it compares every declared
 * value with the stored one and calls Update once, only when at least one value differed. As a
 * result, stored changes to these three properties are replaced on each startup wherever the
 * attribute names them.
 */
namespace Sysazo.Lemoon.Menus
{
    using System;
    using System.Linq;
    using System.Reflection;

    using Sysazo.Core;
    using Sysazo.Core.Model;
    using Sysazo.Core.Services;

    using log4net;
    [Serializable]
    public class UpdateMenuItemTask : IBootStrapperTask
    {
        #region Constructors and Destructors

        public UpdateMenuItemTask(ExtensionService extensionService)
        {
            this._extensionService = extensionService;
        }

        #endregion

        #region Public Methods

        public void Startup()
        {
            var extensions = from x in this._extensionService.GetExtensions() where x is MenuItemExtension select x;
            foreach (var extension in extensions.Cast<MenuItemExtension>())
            {
                // Returns null for classes without the attribute; those items are left as stored.
                var defaultValuesAttribute =
                    (DefaultValuesAttribute)
                    Attribute.GetCustomAttribute(extension.GetType(), typeof(DefaultValuesAttribute));

                if (defaultValuesAttribute != null)
                {
                    var modified = false;
                    object value;
                    // The casts assume the attribute holds a string for Link and Shortcut and a
                    // Policy for Policy; any other type throws InvalidCastException and stops the
                    // loop.
                    if (defaultValuesAttribute.Values.TryGetValue("Link", out value) && extension.Link != (string)value)
                    {
                        extension.Link = (string)value;
                        modified = true;
                    }

                    if (defaultValuesAttribute.Values.TryGetValue("Policy", out value)
                        && extension.Policy != (Model.Policy?)value)
                    {
                        extension.Policy = (Model.Policy?)value;
                        modified = true;
                    }

                    if (defaultValuesAttribute.Values.TryGetValue("Shortcut", out value)
                        && extension.Shortcut != (string)value)
                    {
                        extension.Shortcut = (string)value;
                        modified = true;
                    }

                    // One Update per item, and none when nothing changed.
                    if (modified)
                    {
                        this._extensionService.Update(extension);
                    }
                }
            }
        }

        public void Shutdown()
        {
        }
        #endregion

        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ExtensionService _extensionService;

        #endregion
    }
}
