/*
 * Admin page for changing a password: the current user's own, or, when a uid query value is given,
 * that user's. OnInit refuses with HTTP 403 under Windows authentication and finds the target
 * user. save_Click checks that the two new entries match, asks UserService to change the password
 * given the old one, and redirects to the admin home on success.
 */
using System;
using System.Web;
using System.Web.UI;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.WebControls;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using System.Web.UI.WebControls;
using Fieldset = Sysazo.Lemoon.Web.UI.Admin.WebControls.Fieldset;
using MenuItem = Sysazo.Lemoon.Web.UI.Admin.WebControls.MenuItem;
using Button = Sysazo.Lemoon.Web.UI.Admin.WebControls.Button;


using Sysazo.Core.Configuration;
using Sysazo.Core.Model;
using Sysazo.Core.Services;

namespace Sysazo.Lemoon.Admin.Manage._User
{
    public class ChangePassword : PageBase
    {
        private User _user;

        protected Fieldset fieldset;
        protected PasswordField oldpassword;
        protected PasswordField password;
        protected PasswordField verifypassword;

        protected Button save;
        protected Anchor cancel;


        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

			if(SysazoConfiguration.Current.WindowsAuthentication)
			{
                throw new HttpException(403, "You cannot change your password when running in windows authentication.");
			}

            MainMenu.Selected = "dashboard";

            BreadCrumb.Items.Add(new MenuItem { Text = Resources.Dashboard, HRef = "~/admin/" });
            BreadCrumb.Items.Add(new MenuItem { Text = Resources.ChangePassword });

			Heading = Resources.ChangePassword;

			// An empty or missing uid means the signed-in user.
			if(string.IsNullOrEmpty(Request.QueryString["uid"]))
			{
				_user = User;
			}
			else
			{
				int uid;
				// A non-numeric uid leaves 0, and that 0 is passed to the lookup.
				Int32.TryParse(Request.QueryString["uid"], out uid);
			    _user = UserService.Get(uid);
				if(_user == null)
				{
					Response.Write("User not found.");
					// Ends the request after writing the message, so the page is not rendered.
					Response.End();
				}
			}
        }

        protected void save_Click(object sender, EventArgs e)
        {
            if (!Page.IsValid)
                return;

            if(password.Text != verifypassword.Text)
            {
                SetMessage(Resources.PasswordsDoNotMatch, "alert");
                return;
            }

            try
            {
                // A false result means the old password was rejected. An exception is shown
                // together with the password strength notice and its own message.
                if(!UserService.ChangePassword(_user.ID, oldpassword.Text, password.Text))
                {
                    SetMessage("Old password not correct. Please try again.", "alert");
                    return;
                }
            }
            catch (Exception ex)
            {
                SetMessage(Resources.PasswordNotStrongEnough + "<br />" + ex.Message, "alert");
                return;
            }

			Response.Redirect(ResolveUrl("~/admin"));
        }
    }
}
