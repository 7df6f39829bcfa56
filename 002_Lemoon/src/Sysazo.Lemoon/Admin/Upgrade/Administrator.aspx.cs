/*
 * Creates the first administrator and redirects to the admin start page as soon as any
 * administrator exists. Under Windows authentication it hides the form and offers YesClick, which
 * makes the current user an administrator. Otherwise SaveClick validates the form, rejects a
 * username that is already taken, inserts an approved admin user with the given password and sends
 * the browser to the login page.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using Sysazo.Core.Configuration;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Services;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.WebControls;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Button = Sysazo.Lemoon.Web.UI.Admin.WebControls.Button;
using Anchor = Sysazo.Lemoon.Web.UI.Admin.WebControls.Anchor;


namespace Sysazo.Lemoon.Admin.Upgrade
{
	public class Administrator : PageBase
	{
		protected Fieldset windows;
		protected Button yesButton;
		protected Anchor noButton;

		protected Fieldset forms;

		protected TextField username;
		protected PasswordField password;

		protected Button saveButton;
		protected Anchor cancelButton;

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			// has an administrator
			if (!UserService.GetAdministrators(0, 0, null).IsNullOrEmpty())
				Response.Redirect("~/admin/default.aspx");

			if (SysazoConfiguration.Current.WindowsAuthentication)
			{
				forms.Visible = false;
				// The description shows the current Windows username that YesClick would promote.
				windows.Description = string.Format(Properties.Resources.NoWindowsAdministratorAccount, User.Username);
			}
			else
				windows.Visible = false;
		}

		public void YesClick(object sender, EventArgs e)
		{
			User.IsAdmin = true;
			UserService.Update(User);

			// A ReturnUrl query value takes precedence over the admin start page.
			if (Request.QueryString["ReturnUrl"] != null)
				Response.Redirect(Request.QueryString["ReturnUrl"]);
			else
				Response.Redirect("~/admin/default.aspx");
		}

		public void SaveClick(object sender, EventArgs e)
		{
			if (!Page.IsValid)
			{
				SetMessage(Properties.Resources.ValidationError, "alert", 5000);
				return;
			}

			// Any existing user with this name blocks creation and shows the error on the username
			// field.
			var user = UserService.GetByUsername(username.Value);

			if (user != null)
			{
				username.ValidationError = string.Format(Properties.Resources.IsNotAUniqueUsername, username.Value);
				SetMessage(Properties.Resources.ValidationError, "alert", 5000);
				return;
			}

			user = new User
			{
				Username = username.Value,
				IsAdmin = true,
				IsApproved = true
			};
			UserService.Insert(user, password.Value);

			// The new account is not signed in here, so the user is sent to the login page.
			Response.Redirect("~/admin/login.aspx");
		}
	}
}
