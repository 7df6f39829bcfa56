/*
 * Manage menu item whose defaults point to ~/admin/manage/default.aspx with the Manage policy;
 * UpdateMenuItemTask reapplies these at startup, weight 40.
 */
using System;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Menus;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;

namespace Sysazo.Lemoon.Menus {
    [Serializable]
    [DefaultValues("Link", "~/admin/manage/default.aspx", "Policy", Model.Policy.Manage)]
    [Render(Name = "Menu_Manage_Name", ResourceType = typeof(Resources), Weight = 40)]
    [Icon("manage")]
    public class ManageMenuItem : MenuItemExtension {
    }
}
