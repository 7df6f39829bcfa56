/*
 * Lists Active Directory roles that match a search phrase and imports the ones ticked on the form.
 * OnInit requires the ManageRoles policy and Windows authentication. It then builds the breadcrumb
 * and binds the daemon's paged search results to the repeater, or shows a help or no-result text.
 * Pressing Enter in the phrase box reloads the page with the phrase as the q query value, so each
 * search is a GET and no postback is involved. Import_Click reads each posted roleitem value as a
 * Guid, synchronizes that role through UserService, and reports how many were imported.
 */
using System;
using Sysazo.Core.Collections;
using Sysazo.Core.Daemons;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.Admin;
using MenuItem = Sysazo.Lemoon.Web.UI.Admin.WebControls.MenuItem;
using System.Web;
using Sysazo.Core.Configuration;

namespace Sysazo.Lemoon.Admin.Manage._Role
{
  public class Import : PageBase
  {
    private ActiveDirectoryDaemon _activeDirectoryDaemon;

    protected Sysazo.Lemoon.Web.UI.Admin.WebControls.Fieldset fieldset;
    protected System.Web.UI.WebControls.TextBox phrase;
    protected Sysazo.Lemoon.Web.UI.Admin.WebControls.BulkButton import;
    protected System.Web.UI.HtmlControls.HtmlTableRow noresult;
    protected System.Web.UI.WebControls.Literal noresulttext;
    protected System.Web.UI.WebControls.Repeater users;
    protected Sysazo.Lemoon.Web.UI.Admin.WebControls.PageNumbers pagenumbers;
    protected Sysazo.Lemoon.Web.UI.Admin.WebControls.PageSizer pagesizer;
    protected Sysazo.Lemoon.Web.UI.Admin.WebControls.Anchor cancel;

    protected override void OnInit(EventArgs e)
    {
      base.OnInit(e);

      // ScriptTimeout is in seconds, so this allows the request up to fifteen minutes.
      Server.ScriptTimeout = 900;

      // The policy check runs before the authentication-mode check, so a user without ManageRoles
      // is refused first.
      CheckPolicy(Policy.ManageRoles, true);

      if (!SysazoConfiguration.Current.WindowsAuthentication)
        throw new HttpException(403, "The import roles form is not available when in forms authentication mode.");

      _activeDirectoryDaemon = DaemonService.Get<ActiveDirectoryDaemon>();

      MainMenu.Selected = "manage";
      BreadCrumb.Items.Add(new MenuItem {Text = Resources.Manage, HRef = "~/admin/manage/"});
      BreadCrumb.Items.Add(new MenuItem {Text = Resources.SearchRoles, HRef = "~/admin/manage/role/"});
      BreadCrumb.Items.Add(new MenuItem {Text = Resources.ImportRoles});

      Heading = Resources.ImportRoles;

      fieldset.Description = Resources.ImportRolesDescription;

      // The doubled braces are format escapes. The handler navigates to import.aspx?q= followed by
      // the encoded box text and returns false, so Enter does not submit the form.
      phrase.Attributes["onkeydown"] = String.Format("if (event.keyCode == 13) {{ window.location.href = '{0}?q=' + encodeURIComponent($('#{1}').val()); return false; }}", ResolveUrl("~/admin/manage/role/import.aspx"), phrase.ClientID);

      import.Attributes.Add("disabled", "disabled");

      // An empty q means no search has been made yet, so help text is shown instead of results.
      var q = Request.QueryString["q"];

      if (String.IsNullOrEmpty(q))
      {
        noresulttext.Text = Resources.ImportRolesHelpText;
        noresult.Visible = true;
      }
      else
      {
        // The page index and size come from the paging controls, so changing pages reruns the
        // directory search for that slice.
        var list = _activeDirectoryDaemon.SearchRoles(q, pagenumbers.PageIndex, pagesizer.PageSize);

        if (list.Count > 0)
        {
          pagenumbers.List = list;
          pagesizer.Visible = list.TotalItemCount > 0;
          users.DataSource = list;
          users.DataBind();
        }
        else
        {
          noresult.Visible = true;
          noresulttext.Text = Resources.NoRolesFound;
        }
      }
    }

    protected void Import_Click(Object sender, EventArgs e)
    {
      int count = 0;

      // GetValues returns null when no roleitem box was ticked, which leaves count at 0.
      if (Request.Form.GetValues("roleitem") != null)
      {
        foreach (var item in Request.Form.GetValues("roleitem"))
        {
          // A posted value that is not in Guid format throws here, after any earlier roles in the
          // loop have already been synchronized.
          var guid = new Guid(item);

          UserService.SynchronizeRole(guid);

          ++count;
        }
      }

      // NbRolesImported is a format string that receives the number of roles synchronized.
      if (count > 0)
        SetMessage(String.Format(Resources.NbRolesImported, count), "info", 5000);
      else
        SetMessage(Resources.NoRolesImported, "alert", 5000);
    }
  }
}
