/*
 * Admin page where a user asks for a new password by email. OnInit throws when the global
 * "_lemoon_allowpasswordreset" setting is off (it defaults to on). reset_Click finds the user by
 * address, resets the password, mails the new one and shows the result as a page message or a
 * field error.
 */
using System;
using System.Net.Mail;
using Sysazo.Core.Helpers;
using Sysazo.Core.Services;
using Sysazo.Core.Validation;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Web.UI.WebControls;

namespace Sysazo.Lemoon.Admin
{
    public class PasswordReset : PageBase
    {
        protected Fieldset fieldset;
        protected EmailField email;
        protected Button reset;
        protected Anchor cancel;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (!SettingService.GetGlobalSetting("_lemoon_allowpasswordreset", true))
            {
                // Throwing here stops the page from being served at all.
                throw new Exception("Access denied");
            }
        }


        public void reset_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                var u = UserService.GetByEmail(email.Text);
                if (u != null)
                {
                    // The password is changed before the mail is sent, so if sending fails the old
                    // password no longer works.
                    var password = UserService.ResetPassword(u.ID);
                    var mail = ServiceLocator.Get<MailService>();
                    var mess = new MailMessage("noreply@cms.example", u.Email) { Subject = Resources.PasswordResetSubject, Body = StringHelper.NamedFormat(Resources.PasswordResetBody, new { Username = u.Username, Password = password }) };
                    try
                    {
                        mail.Send(mess);
                    }
                    catch (Exception ex)
                    {
                        // Shows the error for 5000 ms and returns so that the success message is
                        // skipped.
                        SetMessage(string.Format(Resources.PasswordSendError, ex.Message), "alert", 5000);
                        return;
                    }
                    SetMessage(Resources.PasswordIsSent, "info", 0);
                }
                else
                {
                    // An unknown address is shown as a validation error on the email field.
                    email.ValidationError = Resources.NoUserWithEmail;
                }
            }
        }

    }
}
