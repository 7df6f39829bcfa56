/*
 * Shared base for admin pages, built on the content-aware page base. It finds the main menu,
 * breadcrumb, tab strip and sub menu on the master page by fixed IDs. It also offers permission
 * checks that abort with HTTP 401, a Heading setter that also sets the browser title, and a helper
 * that queues a client message script. OnInit registers two hidden fields and the LemoonResources
 * and LemoonProperties script blocks, which carry localized strings and the current language and
 * content IDs. OnError keeps the last server error in session.
 */
using System;
using System.Linq;
using System.Text;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;
using Sysazo.Core.Helpers;
using System.Web.UI;
using System.Web;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Lemoon.Services;
using Sysazo.Core.Security;

namespace Sysazo.Lemoon.Web.UI.Admin
{
    /// <summary>
    /// Fixes the content type to Content, so Content here is any current content item.
    /// </summary>
    public class PageBase : UI.PageBase<Content>
    {
        private string _heading;
        public string Heading
        {
            get { return _heading; }
            set
            {
                _heading = value;
                // Setting Heading to "Edit" gives a title of "edit | " followed by the LemoonR
                // resource text, all lowercased.
                Title = (_heading + " | " + Resources.LemoonR).ToLower();
            }
        }

        public MainMenu MainMenu
        {
            get
            {
                // Each master accessor returns null when the page has no master or the master is
                // not a MasterPageBase; pages that use the result directly need such a master.
                Web.UI.MasterPageBase master = Master as Web.UI.MasterPageBase;

                if (master == null)
                {
                    return null;
                }

                // Also null when no control with ID "mainmenu" exists or it is not a MainMenu.
                return master.FindControl("mainmenu") as MainMenu;
            }
        }

        public BreadCrumb BreadCrumb
        {
            get
            {
                Web.UI.MasterPageBase master = Master as Web.UI.MasterPageBase;

                if (master == null)
                {
                    return null;
                }

                return master.FindControl("breadcrumb") as BreadCrumb;
            }
        }

         public TabStrip TabStrip
        {
            get
            {
                Web.UI.MasterPageBase master = Master as Web.UI.MasterPageBase;

                if (master == null)
                {
                    return null;
                }

                return master.FindControl("tabstrip") as TabStrip;
            }
        }

        /// <summary>
        /// A plain property, not taken from the master page.
        /// </summary>
        public MenuItem TabAction
        {
            get;
            set;
        }

        public System.Web.UI.WebControls.ContentPlaceHolder SubMenu
        {
            get
            {
                Web.UI.MasterPageBase master = Master as Web.UI.MasterPageBase;

                if (master == null)
                {
                    return null;
                }

                return master.FindControl("submenu") as System.Web.UI.WebControls.ContentPlaceHolder;
            }
        }
        
        protected void CheckPolicy(Policy policy)
        {
            CheckPolicy(policy, false);
        }

        protected void CheckPolicy(Policy policy, bool isManage)
        {
            // With isManage true, both the Manage policy and the given policy are required; a user
            // with Content but not Manage passes CheckPolicy(Content) but fails
            // CheckPolicy(Content, true).
            if ((isManage && !PolicyService.HasPolicy(User, Policy.Manage)) || !PolicyService.HasPolicy(User, policy))
            {
                throw new HttpException(401, Resources.PolicyException);
            }
        }

        protected void CheckAccess(Content content, AccessMask mask)
        {
            // A null content skips the check entirely, so no exception is thrown.
            if (content != null && !PermissionService.HasPermission(EntityType.Content, content.ID, mask))
            {
                throw new HttpException(401, Resources.AccessException);
            }
        }

        protected void CheckAccess(Site site, AccessMask mask)
        {
            // As with content, a null site skips the check.
            if (site != null && !PermissionService.HasPermission(EntityType.Site, site.ID, mask))
            {
                throw new HttpException(401, Resources.AccessException);
            }
        }

        /// <summary>
        /// Sets a JavaScript message in base admin pages.
        /// </summary>
        /// <param name="message">Alert message</param>
        /// <param name="type">Message type</param>
        /// <param name="delay">Delay</param>
        public void SetMessage(string message, string type, int delay = 5000)
        {
            // Only null is ignored; an empty message still registers a script.
            if (message == null)
            {
                return;
            }

            // The fixed key means one message per request reaches the page, since
            // ClientScriptManager registers a type and key pair once. Line breaks become <br />
            // after JsSafe escaping.
            Page.ClientScript.RegisterStartupScript(GetType(), "setmessage", String.Format("$(document).ready(function(){{ Lemoon.ShowMessage('{0}', '{1}', {2}) }});", HtmlHelper.JsSafe(message).Replace("\r\n", "<br />"), type, delay), true);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Register root hidden field & javascript variables
            Page.ClientScript.RegisterHiddenField("lemoon.rooturl", this.ResolveUrl("~/"));
            // Client script can read the theme address from this hidden field, alongside the root
            // address registered above.
            Page.ClientScript.RegisterHiddenField("lemoon.themeurl", ThemeService.CurrentThemeUrl);

            // Resources
            StringBuilder sb = new StringBuilder();
            // Builds a JavaScript object literal of localized strings, each escaped with JsSafe;
            // the last entry has no trailing comma.
            sb.Append("var LemoonResources = {\n");
            sb.AppendFormat("Search:'{0}', ", HtmlHelper.JsSafe(Resources.Search));
            sb.AppendFormat("Filter:'{0}', ", HtmlHelper.JsSafe(Resources.Filter));
            sb.AppendFormat("CloseMessage:'{0}', ", HtmlHelper.JsSafe(Resources.CloseMessage));
            // The Remove key carries the Delete resource text.
            sb.AppendFormat("Remove:'{0}', ", HtmlHelper.JsSafe(Resources.Delete));
            sb.AppendFormat("None:'{0}', ", HtmlHelper.JsSafe(Resources.None));
            sb.AppendFormat("Allow:'{0}', ", HtmlHelper.JsSafe(Resources.Allow));
            sb.AppendFormat("Deny:'{0}', ", HtmlHelper.JsSafe(Resources.Deny));
            sb.AppendFormat("Save:'{0}', ", HtmlHelper.JsSafe(Resources.Save));
            sb.AppendFormat("ClickToSelect:'{0}', ", HtmlHelper.JsSafe(Resources.ClickToSelect));
            sb.AppendFormat("ConfirmCopyPage:'{0}', ", HtmlHelper.JsSafe(Resources.ConfirmCopyPage));
            sb.AppendFormat("ConfirmMovePage:'{0}', ", HtmlHelper.JsSafe(Resources.ConfirmMovePage));
            sb.AppendFormat("ConfirmCopySubpages:'{0}'", HtmlHelper.JsSafe(Resources.ConfirmCopySubpages));
            sb.Append("};");
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "lemoon.resources", sb.ToString(), true);
            
            // Properties
            sb = new StringBuilder();
            sb.Append("var LemoonProperties = {\n");
            int languageID;
            // For example "lid=3" gives LanguageID 3, while a missing or non-numeric "lid" falls
            // back to the site's language.
            string lid = Int32.TryParse(Request.QueryString["lid"], out languageID) ? languageID.ToString() : Site.LanguageID.ToString();
            sb.AppendFormat("LanguageID:{0}, ", lid);
            // ContentID is 0 when there is no current content.
            sb.AppendFormat("ContentID:{0}", Content != null ? Content.ID : 0);
            sb.Append("};");
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "lemoon.properties", sb.ToString(), true);
        }

        protected override void OnError(EventArgs e)
        {
            // Keeps the exception in session under "lemoon.last_error"; base.OnError is not
            // called, so the page's Error event is not raised.
            Session["lemoon.last_error"] = Server.GetLastError();
        }
    }
}
