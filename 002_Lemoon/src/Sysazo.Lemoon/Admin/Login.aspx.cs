/*
 * Renders the admin sign-in form and handles its submit button. OnInit sends Windows-authenticated
 * users straight to the admin start page. It also hides the lost-password link when the global
 * reset setting is off, restores the remember-me box from its cookie on first load, and pre-fills
 * the username from the uid query value. login_Click authenticates the user and checks the
 * editorial-login policy. On success it stores the remember-me choice in a one-year cookie, issues
 * the forms authentication ticket, and redirects to a local ReturnUrl or to the admin start page.
 */
using System;
using System.Web;
using Sysazo.Core.Configuration;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.WebControls;
using Sysazo.Core.Helpers;
using System.Web.Security;

namespace Sysazo.Lemoon.Admin
{
  public class Login : PageBase
  {
    private const string RememberMeCookie = "Lemoon.Admin.RememberMe";

    protected Sysazo.Lemoon.Web.UI.Admin.WebControls.Fieldset fieldset;
    protected TextField username;
    protected TextField password;
    protected BooleanField rememberme;
    protected Sysazo.Lemoon.Web.UI.Admin.WebControls.Button login;
    protected Sysazo.Lemoon.Web.UI.Admin.WebControls.Anchor lost;

    protected override void OnInit(EventArgs e)
    {
      base.OnInit(e);

      // Under Windows authentication the user is already identified by the server, so the form is
      // never shown.
      if (SysazoConfiguration.Current.WindowsAuthentication)
        Response.Redirect("~/admin/default.aspx");

      if (!SettingService.GetGlobalSetting<bool>("_lemoon_allowpasswordreset", true))
        lost.Visible = false;

      if (!Page.IsPostBack)
      {
        if (Request.Cookies[RememberMeCookie] != null)
        {
          var value = false;
          
          // TryParse leaves value false for any cookie text that is not a boolean, so an
          // unreadable cookie leaves the box unchecked.
          Boolean.TryParse(Request.Cookies[RememberMeCookie].Value, out value);
          
          rememberme.Value = value;
        }
        else
          rememberme.Value = false;
      }

      // A uid on first load fills the username and moves focus to the password; on postback the
      // posted username is kept.
      if (!Page.IsPostBack && !string.IsNullOrEmpty(Request.QueryString["uid"]))
      {
        username.Text = Request.QueryString["uid"];
        password.Focus();
      }
      else
      {
        username.Focus();
      }
    }

    public void login_Click(object sender, EventArgs e)
    {
      if (Page.IsValid)
      {
        var user = UserService.Authenticate(username.Value, password.Value);

        if (user == null)
        {
          // :-)
          if (username.Value == "sysazo" && password.Value == "rules")
            SetMessage("Faaan vad gött ;)", "info", 5000);
          else
            SetMessage(Resources.LoginFailed, "alert", 5000);
        }
        else if (!PolicyService.HasPolicy(user, Policy.EditorialLogin) && !CollectionHelper.IsNullOrEmpty(UserService.GetAdministrators(0, 0, null)))
        {
          // Reached only when the user lacks EditorialLogin and at least one administrator exists;
          // when GetAdministrators returns an empty result, any authenticated user gets in.
          SetMessage(Resources.LoginPolicyRestriction, "alert", 5000);
        }
        else
        {
          var cookie = new HttpCookie(RememberMeCookie, rememberme.Value.ToString());

          cookie.Expires = DateTime.Now.AddYears(1);

          // Add is used when the browser sent no such cookie, Set when it did, so the response
          // carries a single cookie of that name.
          if (Request.Cookies[RememberMeCookie] == null)
            Response.Cookies.Add(cookie);
          else
            Response.Cookies.Set(cookie);

          // The remember-me choice also decides whether the forms ticket is persistent.
          FormsAuthentication.SetAuthCookie(user.Username, rememberme.Value);

          // Only a ReturnUrl that passes IsLocalUrl is followed; anything else falls through to
          // the admin start page.
          if (Request.QueryString["ReturnUrl"] != null && IsLocalUrl(Request.QueryString["ReturnUrl"]))
            Response.Redirect(Request.QueryString["ReturnUrl"]);

          Response.Redirect("~/admin/default.aspx");
        }
      }
      else
      {
        SetMessage(Resources.ValidationError, "alert", 5000);
      }
    }

    private static bool IsLocalUrl(string url)
    {
      if (string.IsNullOrEmpty(url))
        return false;

      if (url[0] == '/')
        return url.Length == 1 || (url[1] != '/' && url[1] != '\\');

      if (url.Length > 1 && url[0] == '~' && url[1] == '/')
        return url.Length == 2 || (url[2] != '/' && url[2] != '\\');

      return false;
    }
  }
}
