/*
 * Lets the signed-in user choose the admin language and toggle developer mode. OnInit fills the
 * language choices from configuration and preselects the current UI culture. On first load it also
 * reads the developer flag from the user's metadata. save_Click writes the language to a cookie
 * and the flag to metadata, saves the user, and returns to the dashboard.
 */
using System;
using System.Linq;
using System.Threading;
using System.Web;
using Sysazo.Core.Configuration;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Web.UI.WebControls;

namespace Sysazo.Lemoon.Admin.Manage._User
{
    public partial class UserProfile : Lemoon.Web.UI.Admin.PageBase
    {        
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            MainMenu.Selected = "dashboard";
            BreadCrumb.Items.Add(new Lemoon.Web.UI.Admin.WebControls.MenuItem { Text = Lemoon.Properties.Resources.Dashboard, HRef = "~/admin/" });
            BreadCrumb.Items.Add(new Lemoon.Web.UI.Admin.WebControls.MenuItem { Text = Lemoon.Properties.Resources.UserProfile });

            Heading = Lemoon.Properties.Resources.UserProfile;

            // Languages
            languages.Items = SysazoConfiguration.Current.Languages.Cast<LanguageConfiguration>().Select((item) =>
            {
                return new ListItem<string>(item.Name, item.Code);
            }).ToList();
            // The preselection matches only if a configured language Code equals the two-letter
            // code, for example "en".
            languages.Value = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            // On postback the flag is not overwritten, so the value the user posted survives until
            // save_Click.
            if (!Page.IsPostBack)
            {
                developerMode.Value = User.MetaData.Get<bool>("_lemoon_developermode");
            }
        }

        /// <summary>
        /// Does nothing when validation fails. The cookie lasts one year. Add is used when the
        /// request had no such cookie, and Set replaces an existing one.
        /// </summary>
        protected void save_Click(object sender, EventArgs e)
        {
            if (!Page.IsValid) return;

            // Save language in cookie
            var cookie = new HttpCookie("Lemoon.Admin.Language", languages.Value) { Expires = DateTime.Now.AddYears(1) };
            if (Request.Cookies["Lemoon.Admin.Language"] == null)
            {
                Response.Cookies.Add(cookie);
            }
            else
            {
                Response.Cookies.Set(cookie);
            }

            // Save developer mode
            User.MetaData["_lemoon_developermode"] = developerMode.Value;

            UserService.Update(User);
            Response.Redirect("~/admin/default.aspx");
        }
    }
}
