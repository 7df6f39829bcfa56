/*
 * Ends the forms authentication session and sends the browser to the admin login page; under
 * Windows authentication there is no session to end, so the request is answered with 403.
 */
using System;
using System.Web;
using System.Web.Security;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Core.Configuration;

namespace Sysazo.Lemoon.Admin
{
  public class Logout : System.Web.UI.Page
  {
    protected override void OnInit(EventArgs e)
    {
      if (!SysazoConfiguration.Current.WindowsAuthentication)
      {
        FormsAuthentication.SignOut();
        Response.Redirect("~/admin/login.aspx");
      }
      else
      {
        throw new HttpException(403, "You cannot logout from lemoon when running in windows authentication.");
      }
    }
  }
}
