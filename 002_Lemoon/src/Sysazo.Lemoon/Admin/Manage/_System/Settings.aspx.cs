/*
 * Admin page for global system settings: a password-reset flag stored under
 * "_lemoon_allowpasswordreset", which defaults to true when unset, plus a CustomSettings control.
 * OnInit checks the ManageSettings policy, builds navigation and loads both values, and Save_Click
 * writes them back and redirects to the cancel link's target.
 */
using System;
using Sysazo.Lemoon.Admin.controls;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Lemoon.Web.UI.WebControls;
using Sysazo.Lemoon.Services;

namespace Sysazo.Lemoon.Admin.Manage._System
{
    public class Settings : PageBase
    {
        protected Fieldset settingsTab;
        protected BooleanField allowPasswordReset;

        protected Fieldset customTab;
        protected CustomSettings customSettings;

        protected Button save;
        protected Anchor cancel;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            CheckPolicy(Lemoon.Model.Policy.ManageSettings, true);
            MainMenu.Selected = "manage";

            BreadCrumb.Items.Add(new MenuItem { Text = Resources.Manage, HRef = "~/admin/manage/" });
            BreadCrumb.Items.Add(new MenuItem { Text = Resources.Settings });

            Heading = Resources.System;

            TabStrip.Items.Add(new MenuItem { Text = Resources.Settings, OnClick = "LemoonFieldset.ShowTab('settingsTab', this);" });
            TabStrip.Items.Add(new MenuItem { Text = Resources.CustomSettings, OnClick = "LemoonFieldset.ShowTab('customTab', this);" });

            allowPasswordReset.Value = SettingService.GetGlobalSetting<Boolean>("_lemoon_allowpasswordreset", true);

            // Custom settings are loaded on every request, while SaveSettings runs only after the
            // page passes validation.
            customSettings.LoadSettings(null);
        }

        protected void Save_Click(object sender, EventArgs e)
        {
            // An invalid form returns without saving or redirecting, so the page is shown again.
            if (!Page.IsValid)
                return;

            // Uses the same key that OnInit reads.
            SettingService.SetGlobalSetting<Boolean>("_lemoon_allowpasswordreset", allowPasswordReset.Value);

            customSettings.SaveSettings(null);

            Response.Redirect(cancel.HRef);
        }
    }
}
