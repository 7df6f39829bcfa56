/*
 * Searches the directory for users and imports the ones the administrator ticks, available only
 * under Windows authentication. OnInit checks the user-management policy and authentication mode,
 * builds the page chrome, then runs the search from the q query value with the pager's index and
 * size on every request. Found users are marked with the last sync time of any matching local
 * user. Import_Click synchronizes each posted user value and reports how many were processed.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Sysazo.Core.Daemons;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Model;

namespace Sysazo.Lemoon.Admin.Manage._User
{
    public partial class Import : Lemoon.Web.UI.Admin.PageBase
    {
        /// <summary>
        /// Set in OnInit and used for the search. The lookup happens after the authentication
        /// check.
        /// </summary>
        private ActiveDirectoryDaemon _activeDirectoryDaemon;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Raises the request execution limit to 900 seconds for the search and import this
            // page performs.
            Server.ScriptTimeout = 900;

            CheckPolicy(Policy.ManageUsers, true);
            
            // Any request in forms-authentication mode gets HTTP 403 here, before the daemon is
            // fetched or the UI is built.
            if (!Core.Configuration.SysazoConfiguration.Current.WindowsAuthentication)
            {
                throw new HttpException(403, "The import user form is not available when in forms authentication mode.");                
            }

            _activeDirectoryDaemon = DaemonService.Get<ActiveDirectoryDaemon>();

            // Set menu to manage
            MainMenu.Selected = "manage";

            // Breadcrumb
            BreadCrumb.Items.Add(new Lemoon.Web.UI.Admin.WebControls.MenuItem { Text = Lemoon.Properties.Resources.Manage, HRef = "~/admin/manage/" });
            BreadCrumb.Items.Add(new Lemoon.Web.UI.Admin.WebControls.MenuItem { Text = Lemoon.Properties.Resources.SearchUsers, HRef = "~/admin/manage/user/" });
            BreadCrumb.Items.Add(new Lemoon.Web.UI.Admin.WebControls.MenuItem { Text = Lemoon.Properties.Resources.ImportUsers });

            Heading = Lemoon.Properties.Resources.ImportUsers;
            
            // Set description
            fieldset.Description = Lemoon.Properties.Resources.ImportUsersDescription;

            // Attribs
            phrase.Attributes["onkeydown"] = string.Format(
                "if (event.keyCode == 13) {{ window.location.href = '{0}?q=' + encodeURIComponent($('#{1}').val()); return false; }}", 
                ResolveUrl("~/admin/manage/user/import.aspx"), 
                phrase.ClientID
            );
                        
            // Disable import button by default
            import.Attributes.Add("disabled", "disabled");

            // A missing or non-numeric p leaves page at 0.
            var query = Request.QueryString["q"];
            var page = 0;
            int.TryParse(Request.QueryString["p"], out page);

            // An empty or missing query shows the help text instead of searching.
            if (string.IsNullOrEmpty(query))
            {
                noresulttext.Text = Lemoon.Properties.Resources.ImportUsersHelpText;
                noresult.Visible = true;
            }
            else
            {
                var results = _activeDirectoryDaemon.Search(query, pagenumbers.PageIndex, pagesizer.PageSize);
        
                if (results.Count > 0)
                {
                    // Config pager
                    pagenumbers.List = results;

                    // Check page size
                    pagesizer.Visible = results.TotalItemCount > 0;

                    // Find last sync for user
                    foreach (var result in results)
                    {
                        // Users not found locally keep the LastSync value the search result
                        // already had.
                        var user = UserService.GetByUsername(result.Username);
                        if (user != null) result.LastSync = user.LastSync;
                    }

                    // Bind results
                    users.DataSource = results;
                    users.DataBind();
                }
                else
                {
                    noresulttext.Text = Lemoon.Properties.Resources.NoUsersFound;
                    noresult.Visible = true;
                }
            }
        }

        /// <summary>
        /// Each value posted under "useritem" is passed to SynchronizeUser and counted. If no
        /// values are posted, the alert message is shown. There is no redirect, so the page renders
        /// again with the results OnInit bound.
        /// </summary>
        protected void Import_Click(object sender, EventArgs e)
        {
            var nb = 0;

            if (Request.Form.GetValues("useritem") != null)
            {
                foreach (var value in Request.Form.GetValues("useritem"))
                {
                    UserService.SynchronizeUser(value, null);
                    nb++;
                }
            }

            if (nb > 0)
            {
                SetMessage(string.Format(Lemoon.Properties.Resources.NbUsersImported, nb), "info", 5000);
            }
            else
            {
                SetMessage(Lemoon.Properties.Resources.NoUsersImported, "alert", 5000);
            }
        }
    }
}
