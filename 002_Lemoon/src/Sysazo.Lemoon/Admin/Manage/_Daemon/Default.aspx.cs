using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Core.Configuration;
using Sysazo.Core.Daemons;
using Sysazo.Core.Helpers;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using MenuItem = Sysazo.Lemoon.Web.UI.Admin.WebControls.MenuItem;
using Res = Sysazo.Lemoon.Properties.Resources;

namespace Sysazo.Lemoon.Admin.Manage._Daemon
{
    /// <summary>
    /// Lists all daemons. Action links from GetActionLinks post back to RaisePostBackEvent with an
    /// argument of the form "del-&lt;id&gt;" or "tog-&lt;id&gt;".
    /// </summary>
    public class Default : PageBase, IPostBackEventHandler
    {
        protected List<Daemon> Daemons { get; private set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            CheckPolicy(Policy.ManageDaemons, true);

            MainMenu.Selected = "manage";

            BreadCrumb.Items.Add(new MenuItem { Text = Res.Manage, HRef = "~/admin/manage/default.aspx" });
            BreadCrumb.Items.Add(new MenuItem { Text = Res.Daemons });

            Heading = Res.Daemons;

            TabStrip.Items.Add(new MenuItem { Text = Res.List });

            // OnLoad runs before RaisePostBackEvent, so this list is read before any action. The
            // redirect at the end of the action shows the changed list.
            Daemons = DaemonService.GetAll();
        }

        /// <summary>
        /// Called when we receive a post back event.
        /// </summary>
        /// <param name="eventArgument">The argument of the event.</param>
        public void RaisePostBackEvent(string eventArgument)
        {
            // Get daemon id.
            string id = StringHelper.RightAfter(eventArgument, "-");
            // The daemon is looked up before branching. The delete branch runs even when this
            // returns null.
            Daemon daemon = DaemonService.Get(id);

            // Instruct the service to do the right thing.
            if (eventArgument.StartsWith("del-"))
            {
                DaemonService.Remove(id);
            }
            else if (daemon != null)
            {
                // Any argument that does not start with "del-" toggles, for example "tog-5".
                daemon.IsEnabled = !daemon.IsEnabled;
                DaemonService.Update(daemon);
            }

            // Redirecting after the action means a browser refresh does not repeat the post back.
            Response.Redirect("~/admin/manage/daemon/default.aspx");
        }

        /// <summary>
        /// Gets the action icons that will show next to the name of the daemon item.
        /// </summary>
        protected string GetActionLinks(Daemon daemon)
        {
            // {0} is the href, {1} the title and {2} the icon classes. The leading space keeps
            // adjacent icons apart.
            string format = " <a href=\"{0}\" title=\"{1}\" class=\"icon-12 {2}\"></a>";
            string result = string.Format(format, this.ResolveUrl("~/admin/manage/daemon/edit.aspx?eid=" + daemon.ID), Res.Edit, "edit");

            // A daemon that is not loaded can only be deleted, a loaded one can be toggled.
            if (daemon.IsLoaded == false)
            {
                result += string.Format(format, this.Page.ClientScript.GetPostBackClientHyperlink(this, "del-" + daemon.ID), Res.Delete, "delete");
            }
            else if (daemon.IsEnabled)
            {
                result += string.Format(format, this.Page.ClientScript.GetPostBackClientHyperlink(this, "tog-" + daemon.ID), Res.EnabledToggle, "green enable");
            }
            else
            {
                result += string.Format(format, this.Page.ClientScript.GetPostBackClientHyperlink(this, "tog-" + daemon.ID), Res.DisabledToggle, "red disable");
            }

            return result;
        }
    }
}
