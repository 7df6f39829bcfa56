/*
 * Dashboard menu item whose defaults point to ~/admin/default.aspx with the Dashboard policy;
 * UpdateMenuItemTask reapplies these at startup, weight 10.
 */
using System;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Menus;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;

namespace Sysazo.Lemoon.Menus {
    [Serializable]
    [DefaultValues("Link", "~/admin/default.aspx", "Policy", Model.Policy.Dashboard)]
    [Render(Name = "Menu_Dashboard_Name", ResourceType = typeof(Resources), Weight = 10)]
    [Icon("dashboard")]
    public class DashboardMenuItem : MenuItemExtension {
    }
}
