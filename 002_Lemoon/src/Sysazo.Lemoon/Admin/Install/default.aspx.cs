/*
 * Decides whether to offer the first-time setup form, and runs setup when it is submitted. The
 * form is offered when the site is already installed or when every installation check from the
 * bootstrapper passed; otherwise only the check button stays visible. check_Click restarts the
 * bootstrapper and reloads the page, so OnInit evaluates the checks again. setup_Click validates
 * the input, runs the bootstrapper install if it is still required, calls SetupService.Setup, and
 * then redirects the user to sign in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Security;
using Sysazo.Core;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Services;
using System.Web.Configuration;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Lemoon.Web.UI.WebControls;
using System.Threading;

namespace Sysazo.Lemoon.Admin.Install
{
    public class Default : PageBase
    {
        protected Web.UI.Admin.WebControls.Button checkButton;
        protected Web.UI.WebControls.TextField sitename;
        protected Web.UI.WebControls.SelectField language;
        protected Web.UI.WebControls.TextField username;
        protected Web.UI.WebControls.PasswordField password;
        protected Web.UI.WebControls.PasswordField repeatpassword;
        protected Web.UI.Admin.WebControls.Button setupButton;

        protected List<InstallationCheck> Checks { get; set; }
        protected Boolean Passed { get; set; }
        protected Boolean Installed { get; set; }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            Installed = ServiceLocator.Get<SetupService>().IsInstalled();
            Checks = BootStrapper.GetInstallationChecks();
            // All returns true for an empty list, so having no checks counts as passed.
            Passed = Checks.All(x => x.Status == CheckStatus.Passed); 
     
            // The result is decided on every request, so after a successful check the form appears
            // and the check button disappears.
            if (Installed || Passed)
            {
                checkButton.Visible = false;
                sitename.Focus();

                password.MinLength = Membership.MinRequiredPasswordLength;

                // Each list item shows the language's Value and submits its Key; the list is
                // sorted by the shown text.
                language.Items = GlobalizationService.GetAllLanguages().OrderBy(x => x.Value).ToList().ConvertAll<Web.UI.WebControls.ListItem<string>>(x => new Web.UI.WebControls.ListItem<string>(x.Value, x.Key));
                try
                {
                    // The language matching the browser's UI culture is preselected, as a
                    // lower-case two-letter code; if that assignment throws, "en" is used instead.
                    language.Value = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
                }
                catch
                {
                    language.Value = "en";
                }

                // Windows-authenticated users get no password fields; setup_Click skips its
                // password comparison for them to match.
                if (User.Identity.IsAuthenticated && User.IsWindowsUser)
                {
                    password.Visible = false;
                    repeatpassword.Visible = false;
                }
            }
            else
            {
                sitename.Visible = false;
                language.Visible = false;
                username.Visible = false;
                password.Visible = false;
                repeatpassword.Visible = false;
                setupButton.Visible = false;
            }
        }

        public void check_Click(object sender, EventArgs e)
        {
            // Stopping and then starting the bootstrapper reruns its startup, and the redirect
            // issues a fresh GET so OnInit reads the new check results.
            BootStrapper.Stop();
            BootStrapper.Start();
            Response.Redirect("~/admin/install/default.aspx");
        }

        public void setup_Click(object sender, EventArgs e)
        {
            try
            {
                if (!this.Page.IsValid)
                {
                    this.SetMessage(Resources.ValidationError, "alert", 5000);
                    return;
                }
                // Only the repeat field is marked, with a mismatch message, so the user sees which
                // field to correct.
                if (!User.IsWindowsUser && password.Value != repeatpassword.Value)
                {
                    repeatpassword.ValidationError = Resources.PasswordsDoNotMatch;
                    this.SetMessage(Resources.ValidationError, "alert", 5000);
                    return;
                }

                // Install runs only while the state is Required, so pressing setup again on an
                // installed system goes straight to Setup.
                if (BootStrapper.InstallationState == InstallationState.Required)
                {
                    BootStrapper.Install();
                }


                string error;
                // Failure comes back as a false result plus error text rather than an exception;
                // the error text is shown below.
                Boolean setup = ServiceLocator.Get<Lemoon.Services.SetupService>().Setup(sitename.Value, language.Value, username.Value, password.Value, null, out error);

                if (setup == false)
                {
                    this.SetMessage(Server.HtmlEncode(string.Format(Resources.InstallGenericError, error)), "alert", 0);
                }
                else
                {
                    if (User.Identity.IsAuthenticated && User.IsWindowsUser)
                    {
                        Response.Redirect("~/admin/default.aspx");
                    }
                    else
                    {
                        // The username is URL-encoded because it is placed in the login page's
                        // query string.
                        Response.Redirect("~/admin/login.aspx?uid=" + Server.UrlEncode(username.Value));
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported with the same HTML-encoded message format as a failed
                // Setup call.
                this.SetMessage(Server.HtmlEncode(string.Format(Resources.InstallGenericError, ex.Message)), "alert", 0);
            }
        }
    }
}
