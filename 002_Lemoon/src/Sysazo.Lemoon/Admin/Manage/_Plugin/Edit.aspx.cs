/*
 * Admin page for one plugin, chosen by the "eid" query value. It shows the plugin's name,
 * description and enabled flag, and builds form controls for the plugin's persisted fields that
 * are marked for editing. OnLoad rebuilds those controls on every request, including postbacks, so
 * Save_Click can find them again by field name. Save_Click copies the posted values onto the
 * plugin's persisted values, stores them together with the enabled flag through
 * PluginService.Update, and then redirects to the cancel link's target.
 */
using System;
using System.Linq;
using System.Web.UI;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Lemoon.Web.UI.WebControls;
using PlaceHolder = System.Web.UI.WebControls.PlaceHolder;

namespace Sysazo.Lemoon.Admin.Manage._Plugin
{
    public class Edit : PageBase
    {
        /// <summary>
        /// Set in OnLoad on every request, and Save_Click relies on it being loaded before the
        /// click event runs.
        /// </summary>
        private Core.Plugins.Plugin _plugin = null;

        protected Fieldset properties;
        protected LabelField name;
        protected LabelField description;
        protected PlaceHolder labelControls;
        protected BooleanField enabled;

        protected Fieldset settings;
        protected PlaceHolder editControls;

        protected Button save;
        protected Anchor cancel;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            CheckPolicy(Lemoon.Model.Policy.ManagePlugins, true);
            // Access is checked before the plugin is read, and an unknown id ends the request with
            // an exception instead of rendering an empty form.
            _plugin = PluginService.Get(Request.QueryString["eid"]);
            if (_plugin == null)
                throw new ArgumentException(string.Format("The plugin \"{0}\" could not be found.", Request.QueryString["eid"]));

            MainMenu.Selected = "manage";
            Heading = _plugin.DisplayName;

            BreadCrumb.Items.Add(new MenuItem { Text = Resources.Manage, HRef = "~/admin/manage/default.aspx" });
            BreadCrumb.Items.Add(new MenuItem { Text = Resources.Plugins, HRef = "~/admin/manage/plugin/default.aspx" });
            BreadCrumb.Items.Add(new MenuItem { Text = Resources.Edit });

            TabStrip.Items.Add(new MenuItem { Text = Resources.Properties, OnClick = "LemoonFieldset.ShowTab('properties', this);" });

            name.Value = string.Format("{0} ({1})", _plugin.DisplayName, _plugin.ID);
            description.Value = _plugin.Description;
            // The flag is set only on the first request, so on postback the posted checkbox state
            // is not replaced before Save_Click reads it.
            if (!Page.IsPostBack)
                enabled.Value = _plugin.IsEnabled;

            var editFields = PersistanceHelper.GetPersistedFields(_plugin).Where(x => x.ShowForEdit).ToList();
            // With no editable fields the settings fieldset is hidden, no Settings tab is added
            // and no field controls are created.
            if (editFields.IsNullOrEmpty())
            {
                settings.Visible = false;
                return;
            }

            TabStrip.Items.Add(new MenuItem { Text = Resources.Settings, OnClick = "LemoonFieldset.ShowTab('settings', this);" });

            // Read-only fields go into labelControls and editable ones into editControls, and
            // because Save_Click searches only editControls, read-only values are never
            // overwritten from the form.
            editFields.Where(x => x.IsReadOnly).ToList().CreateFormControls(false).Cast<Control>().ToList().ForEach(x => labelControls.Controls.Add(x));
            editFields.Where(x => !x.IsReadOnly).ToList().CreateFormControls(false).Cast<Control>().ToList().ForEach(x => editControls.Controls.Add(x));
        }

        protected void Save_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                IFormField formField = null;
                var persistedValues = PersistanceHelper.GetPersistedValues(_plugin);
                foreach (var persistedValue in persistedValues)
                {
                    // A persisted value with no matching control in editControls keeps its current
                    // value.
                    formField = editControls.FindControl(persistedValue.Name) as IFormField;
                    if (formField != null)
                        persistedValue.Value = formField.Value;
                }
                PersistanceHelper.SetPersistedValues(_plugin, persistedValues);
                _plugin.IsEnabled = enabled.Value;
                PluginService.Update(_plugin);

                Response.Redirect(cancel.HRef);
            }
            else
            {
                SetMessage(Resources.ValidationError, type: "alert", delay: 5000);
            }
        }
    }
}
