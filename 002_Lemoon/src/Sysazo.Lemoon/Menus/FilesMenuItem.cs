/*
 * Files menu item whose defaults point to ~/admin/file/default.aspx with the Files policy;
 * UpdateMenuItemTask reapplies these at startup, weight 30.
 */
using System;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Menus;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;

namespace Sysazo.Lemoon.Menus {
    [Serializable]
    [DefaultValues("Link", "~/admin/file/default.aspx", "Policy", Model.Policy.Files)]
    [Render(Name = "Menu_Files_Name", ResourceType = typeof(Resources), Weight = 30)]
    [Icon("file")]

    public class FilesMenuItem : MenuItemExtension {
    }
}
