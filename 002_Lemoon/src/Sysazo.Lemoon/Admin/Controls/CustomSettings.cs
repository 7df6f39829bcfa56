/*
 * Edits the free-form settings of one site, or the global settings when no site id is given.
 * LoadSettings binds the visible settings to a repeater, and repeater_ItemDataBound writes a type
 * dropdown for each row. SaveSettings replaces every visible setting in that scope with the rows
 * posted back from the form. Keys starting with "_" are hidden from this editor, are never removed
 * by it, and cannot be created through it.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Helpers;

namespace Sysazo.Lemoon.Admin.controls
{
    public class CustomSettings : Web.UI.UserControlBase
    {
        protected Localize Localize1;
        protected Localize Localize5;
        protected Repeater repeater;

        protected void Page_Load(object sender, EventArgs e)
        {
            Page.ClientScript.RegisterClientScriptInclude("lemoon.metadata", ResolveUrl("~/admin/js/lemoon.metadata.js"));
        }

        /// <summary>
        /// A null siteID loads the global settings. Keys beginning with "_" are left out of the
        /// list.
        /// </summary>
        public void LoadSettings(int? siteID)
        {
            repeater.DataSource = SettingService.Get(siteID).Where(x => !x.Key.StartsWith("_")).ToList();
            repeater.DataBind();
        }

        /// <summary>
        /// Every visible setting in the scope is deleted first and then re-created from the posted
        /// rows, so a row removed in the browser disappears from storage.
        /// </summary>
        public void SaveSettings(int? siteID)
        {
            foreach (var setting in SettingService.Get(siteID).Where(x => !x.Key.StartsWith("_")).ToList())
            {
                if (!siteID.HasValue)
                {
                    SettingService.RemoveGlobalSetting(setting.Key);
                }
                else
                {
                    SettingService.RemoveSiteSetting(siteID.Value, setting.Key);
                }
            }

            // The key, type and value fields are posted as parallel arrays and matched by index i,
            // so row i uses the i-th entry of each array.
            if (Request.Form.GetValues("mkeycustomsettings") != null)
            {
                for (var i = 0; i < Request.Form.GetValues("mkeycustomsettings").Length; i++)
                {
                    var key = Request.Form.GetValues("mkeycustomsettings")[i];
                    var typ = Request.Form.GetValues("mtypcustomsettings")[i];
                    var val = Request.Form.GetValues("mvalcustomsettings")[i];

                    // Leading underscores are stripped so a posted key cannot create a hidden
                    // setting; "__x" is saved as "x". A key made only of underscores becomes empty
                    // and is skipped.
                    key = key.TrimStart('_');

                    if (key != string.Empty)
                    {
                        // The parsed value's runtime type is stored with the setting. The store
                        // calls run inside the try below, and a failure there is ignored so the
                        // remaining rows are still saved.
                        var type = FormHelper.Parse(typ, val).GetType();
                        try
                        {
                            if (!siteID.HasValue)
                            {
                                SettingService.SetGlobalSetting(key, FormHelper.Parse(typ, val), type);
                            }
                            else
                            {
                                SettingService.SetSiteSetting(siteID.Value, key, FormHelper.Parse(typ, val), type);
                            }
                        }
                        catch { }
                    }
                }
            }
        }

        protected void repeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.Item)
            {
                // Each data item is a key/value pair of setting name and persisted value.
                var setting = (System.Collections.Generic.KeyValuePair<string, PersistedValue>)e.Item.DataItem;
                var control = (Literal)e.Item.FindControl("options");
                // The option whose type matches the stored value's runtime type is marked
                // selected. "String" carries no selected attribute; it comes first, so it is what
                // the browser shows when no other option is marked.
                control.Text = "<option value=\"string\">String</option>";
                control.Text += string.Format("<option value=\"int\"{0}>Integer</option>", setting.Value.Value is int ? " selected=\"selected\"" : string.Empty);
                control.Text += string.Format("<option value=\"double\"{0}>Double</option>", setting.Value.Value is double ? " selected=\"selected\"" : string.Empty);
                control.Text += string.Format("<option value=\"bool\"{0}>Boolean</option>", setting.Value.Value is bool ? " selected=\"selected\"" : string.Empty);
            }
        }
    }
}
