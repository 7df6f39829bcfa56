/*
 * Lists all plugins in a repeater, styling each row and giving it one action button that depends
 * on the plugin's state. A plugin that failed to load gets a delete button with a confirm dialog,
 * a disabled one gets enable, and an enabled one gets disable. Extra_OnCommand runs the chosen
 * command for the plugin ID stored on the button, then redirects to this list so it reloads with
 * the change. With no plugins, the repeater is left unbound and the "no items" panel is shown
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Sysazo.Core.Plugins;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using LinkButton = System.Web.UI.WebControls.LinkButton;
using MenuItem = Sysazo.Lemoon.Web.UI.Admin.WebControls.MenuItem;

namespace Sysazo.Lemoon.Admin.Manage._Plugin
{
    public partial class Default : PageBase
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            CheckPolicy(Policy.ManagePlugins, true);

            MainMenu.Selected = "manage";
            BreadCrumb.Items.Add(new MenuItem { Text = Properties.Resources.Manage, HRef = "~/admin/manage/" });
            BreadCrumb.Items.Add(new MenuItem { Text = Properties.Resources.Plugins });
            Heading = Properties.Resources.Plugins;

            TabStrip.Items.Add(new MenuItem { Text = Properties.Resources.List });


            List<Plugin> plugins = PluginService.GetAll();
            if (plugins.Count > 0)
            {
                this.plugins.DataSource = plugins;
                this.plugins.DataBind();
            }
            else
            {
                pnoitems.Visible = true;
            }
        }

        /// <summary>
        /// Only data rows (items and alternating items) are changed, not header or footer rows.
        /// </summary>
        protected void Plugins_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if ((e.Item.ItemType == ListItemType.Item) || (e.Item.ItemType == ListItemType.AlternatingItem))
            {
                var plugin = (Plugin) e.Item.DataItem;

                var row = (HtmlTableRow) e.Item.FindControl("row");

                // Even indexes start with no class and odd ones with "alt", so rows 0, 1, 2 give
                // "", "alt", "".
                string classname = (e.Item.ItemIndex%2==0)
                    ? string.Empty
                    : "alt";

                var extra = (LinkButton)e.Item.FindControl("extra");
                // The plugin ID travels as the command argument, and Extra_OnCommand uses it to
                // find the plugin.
                extra.CommandArgument = plugin.ID;

                ((HtmlAnchor) e.Item.FindControl("edit")).HRef = "~/admin/manage/plugin/edit.aspx?eid=" + plugin.ID;
                ((HtmlAnchor) e.Item.FindControl("name")).HRef = ((HtmlAnchor) e.Item.FindControl("edit")).HRef;

                
                // Load failure is checked before enabled state, so a plugin that is not loaded
                // always gets delete, whatever IsEnabled says.
                if (plugin.IsLoaded == false)
                {
                    // The suffix is appended: row 1 that failed to load gets "alt error", row 0
                    // gets " error".
                    classname += " error";

                    extra.Text = "<span class=\"icon-12 delete\"></span>";
                    extra.CommandName = "delete";
                    extra.ToolTip = Resources.Delete;
                    extra.OnClientClick =
                        string.Format("return confirm(\"{0}\");", Resources.ConfirmDeletePlugin);
                }
                else if (plugin.IsEnabled == false)
                {
                    classname += " disabled";
                    extra.CommandName = "enable";
                    extra.Text = "<span class=\"icon-12 red disable\"></span>";
                    extra.ToolTip = Resources.Enable;
                }
                else
                {
                    extra.CommandName = "disable";
                    extra.Text = "<span class=\"icon-12 green enable\"></span>";
                    extra.ToolTip = Resources.Disable;
                }

                // The class attribute is written only when some class applies.
                if (string.IsNullOrEmpty(classname) == false)
                    row.Attributes.Add("class", classname);
            }
        }

        protected void Extra_OnCommand(object sender, CommandEventArgs e)
        {
            Plugin plugin = null;

            // Unknown command names fall through to the redirect with no change.
            switch (e.CommandName.ToString())
            {
                case "delete":
                    PluginService.Remove(e.CommandArgument.ToString());
                    break;

                case "enable":
                    // A plugin that can no longer be found is skipped, and the list just reloads.
                    plugin = PluginService.Get(e.CommandArgument.ToString());
                    if (plugin != null)
                    {
                        plugin.IsEnabled = true;
                        PluginService.Update(plugin);
                    }
                    break;

                case "disable":
                    plugin = PluginService.Get(e.CommandArgument.ToString());
                    if (plugin != null)
                    {
                        plugin.IsEnabled = false;
                        PluginService.Update(plugin);
                    }
                    break;
            }

            // The redirect rebuilds the list from the service, so the row shows the new state and
            // its new action.
            Response.Redirect("~/admin/manage/plugin/default.aspx");
        }
    }
}
