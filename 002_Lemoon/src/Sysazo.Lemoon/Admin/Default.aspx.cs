/*
 * Builds the admin dashboard page in two passes. OnInit sets up the chrome: the add-widget menu,
 * heading, breadcrumb, and the Shared and My dashboard tabs. OnLoad fills three column
 * placeholders with the widgets of the chosen dashboard. Both passes branch on the same two
 * inputs, the Dashboard policy and whether the "did" query value is empty; without the policy the
 * menu is hidden and no widget is rendered. Each widget becomes a literal list item whose numeric
 * id the admin tests read back, and widget scripts and styles are gathered into the page along the
 * way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Core.Helpers;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Services;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Menu = Sysazo.Lemoon.Web.UI.Admin.WebControls.Menu;
using MenuItem = Sysazo.Lemoon.Web.UI.Admin.WebControls.MenuItem;

namespace Sysazo.Lemoon.Admin
{
    /// <summary>
    /// Lemoon dashboard page.
    /// </summary>
    public class Default : PageBase
    {
        #region Controls

        /// <summary>
        /// Receives the CSS of each widget that has a style; OnLoad appends to it, one style per
        /// line.
        /// </summary>
        protected Literal style;
        protected Menu menu;
        /// <summary>
        /// Widgets are routed by their Column: 0 goes to col0, 1 to col1, and every other value,
        /// including negatives, to col2.
        /// </summary>
        protected PlaceHolder col0;
        protected PlaceHolder col1;
        protected PlaceHolder col2;

        #endregion

        #region Protected Methods

        /// <summary>
        /// Raises the System.Web.UI.Control.Init event.
        /// </summary>
        /// <param name="e">An System.EventArgs object that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            MainMenu.Selected = "dashboard";

            // check if page's access is allowed
            if (PolicyService.HasPolicy(Policy.Dashboard))
            {
                // On My dashboard the add-widget menu appears for anyone with the Dashboard
                // policy, but on the shared tab only for holders of ManageDashboard. Any non-empty
                // "did" counts here, not only "my".
                if (!String.IsNullOrEmpty(Request.QueryString["did"]) || PolicyService.HasPolicy(Policy.ManageDashboard))
                {
                    menu.Text = Resources.AddWidget;
                    menu.IconName = "white widget";
                    MenuItem item;

                    // Widgets are sorted by their localized title phrase, not by name, and each
                    // item calls the client function with the name, e.g.
                    // LemoonDashboard.addWidget('Feed');.
                    foreach (var widget in WidgetHelper.Get().Select(x => new { Name = x.Name, Title = WidgetHelper.GetPhrase(x.Name, "title") }).OrderBy(x => x.Title))
                    {
                        item = new MenuItem
                                   {
                                       Text = widget.Title,
                                       OnClick =
                                           String.Format("LemoonDashboard.addWidget('{0}');",
                                                         widget.Name)
                                   };
                        menu.Controls.Add(item);
                    }
                }
                else
                {
                    menu.Visible = false;
                }

                Heading = Resources.Dashboard;
                BreadCrumb.Items.Add(new MenuItem
                {
                    Text = Resources.Dashboard,
                    HRef = "~/admin/default.aspx",
                });
                // The two tabs exclude each other: an empty "did" selects Shared and anything else
                // selects My dashboard, the same test OnLoad uses to pick the dashboards.
                TabStrip.Items.Add(new MenuItem
                {
                    Text = Resources.Shared,
                    HRef = "~/admin/default.aspx",
                    IsSelected = String.IsNullOrEmpty(Request.QueryString["did"]),
                });
                TabStrip.Items.Add(new MenuItem
                {
                    Text = Resources.MyDashboard,
                    HRef = "~/admin/default.aspx?did=my",
                    IsSelected = !String.IsNullOrEmpty(Request.QueryString["did"]),
                });
            }
            else
            {
                menu.Visible = false;
            }
        }

        /// <summary>
        /// Raises the System.Web.UI.Control.Load event.
        /// </summary>
        /// <param name="e">An System.EventArgs object that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (PolicyService.HasPolicy(Policy.Dashboard))
            {
                List<Sysazo.Core.Model.Dashboard> dashboards;

                // The call without an argument serves the shared tab and the one with the user's
                // ID serves My dashboard; the hidden sharedTab field records which of the two the
                // page shows.
                if (String.IsNullOrEmpty(Request.QueryString["did"]))
                {
                    dashboards = DashboardService.GetDashboardsByUser();
                    Page.ClientScript.RegisterHiddenField("sharedTab", Boolean.TrueString);
                }
                else
                {
                    dashboards = DashboardService.GetDashboardsByUser(User.ID);
                    Page.ClientScript.RegisterHiddenField("sharedTab", Boolean.FalseString);
                }

                // NamedFormat fills {id}, {title}, {uisettings} and {content} from the anonymous
                // object's properties. The id appears twice, so each item carries both a "w{id}"
                // class and a numeric id attribute, e.g. class "widget w12" with id "12".
                var widgetHtml = "\r\n" +
                                 "<li class=\"widget w{id}\" id=\"{id}\">\r\n" +
                                 "    <div class=\"widget-head\"><h3>{title}</h3><input type=\"hidden\" value=\"{uisettings}\" /></div>\r\n" +
                                 "    <div class=\"widget-content\">\r\n" +
                                 "        {content}                                \r\n" +
                                 "    </div>\r\n" +
                                 "</li>";

                // Only the first dashboard returned is rendered; an empty list leaves all three
                // columns empty.
                if (dashboards.Count > 0)
                {
                    foreach (var widget in DashboardService.GetWidgetsByDashboard(dashboards[0].ID))
                    {
                        // check if this widget's policy is allowed, before trying to create the widget's content
                        if (WidgetHelper.Specification(widget) != null)
                        {
                            // The settings go inside a value attribute, so they are
                            // attribute-encoded: a double quote in a setting comes out as &quot;.
                            var newWidget = new LiteralControl(widgetHtml.NamedFormat(new
                            {
                                id = widget.ID,
                                title = WidgetHelper.Title(widget),
                                content = WidgetHelper.Content(widget),
                                uisettings = HttpUtility.HtmlAttributeEncode(WidgetHelper.GetUISettings(widget.Name, widget.ID))
                            }));

                            /*** Add column cells ***/
                            if (widget.Column == 0)  // first column
                                col0.Controls.Add(newWidget);
                            else if (widget.Column == 1) // second column
                                col1.Controls.Add(newWidget);
                            else // third (default) column 
                                col2.Controls.Add(newWidget);
                        }
                        // The script is registered under the widget's ID, so each widget adds at
                        // most one startup block; with addScriptTags false the text must bring its
                        // own script tags. Scripts and styles are looked up for each widget
                        // returned, outside the Specification check.
                        if (!String.IsNullOrEmpty(WidgetHelper.Script(widget)))
                            Page.ClientScript.RegisterStartupScript(GetType(), widget.ID.ToString(), WidgetHelper.Script(widget), false);
                        if (!String.IsNullOrEmpty(WidgetHelper.Style(widget)))
                            style.Text += WidgetHelper.Style(widget) + Environment.NewLine;
                    }
                }

                // Puts these localized texts into hidden fields of the page's form.
                Page.ClientScript.RegisterHiddenField("ConfirmRemoveWidget", Resources.ConfirmRemoveWidget);
                Page.ClientScript.RegisterHiddenField("ValidatorRequired", Resources.ValidatorRequired);
            }
        }

        #endregion
    }
}
