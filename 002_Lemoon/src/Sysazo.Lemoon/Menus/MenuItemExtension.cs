/*
 * Abstract base for admin menu items: an extension with a persisted link, an optional policy and a
 * shortcut, which UpdateMenuItemTask overwrites from DefaultValues.
 */
using System;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Model;
using System.Xml.Serialization;


namespace Sysazo.Lemoon.Menus {
    [Serializable]
    public abstract class MenuItemExtension : Extension {

        [Persisted]
        public string Link {
            get;
            set;
        }

        [Persisted]
        public Policy? Policy {
            get;
            set;
        }

        [Persisted]
        public string Shortcut {
            get;
            set;
        }
    }
}
