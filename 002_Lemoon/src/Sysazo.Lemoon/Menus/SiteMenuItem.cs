/*
 * Site menu item pointing at ~/admin/content/default.aspx with the Content policy;
 * UpdateMenuItemTask reapplies these defaults at startup, weight 20.
 */
using System;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Menus;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;


namespace Sysazo.Lemoon.Menus {
    [Serializable]
    [DefaultValues("Link", "~/admin/content/default.aspx", "Policy", Model.Policy.Content)]
    [Render(Name = "Menu_Site_Name", ResourceType = typeof(Resources), Weight = 20)]
    [Icon("site")]
    public class SiteMenuItem : MenuItemExtension {
    }
}
