/*
 * Shows the current site's overview in the admin area. OnInit sets the menu, breadcrumb and tab,
 * and configures the content tree through LoadTree. When a site is present it shows a permalink,
 * the language name, whether the site is enabled and one line per host binding, and it remembers
 * the page URL in session per language. Without a site the edit button is hidden.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Core.Collections;
using Sysazo.Core.Configuration;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Search;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Services;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Lemoon.Web.UI.WebControls;
using log4net;
using log4net.Appender;
using Content = Sysazo.Core.Model.Content;
using Site = Sysazo.Core.Model.Site;
using MenuItem = Sysazo.Lemoon.Web.UI.Admin.WebControls.MenuItem;
using TreeView = Sysazo.Lemoon.Web.UI.Admin.WebControls.TreeView;
using HtmlButton = Sysazo.Lemoon.Web.UI.Admin.WebControls.HtmlButton;

namespace Sysazo.Lemoon.Admin._Site
{
	public class Default : PageBase
	{
		protected Literal permalink;
		protected Buttons buttons;
		protected HtmlButton edit;
		protected Literal lang;
		protected PlaceHolder bindings;
		protected Literal enabled;
		protected TreeView tree;

		protected override void OnPreInit(EventArgs e)
		{
			base.OnPreInit(e);
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
            MainMenu.Selected = "site";
            BreadCrumbHelper.AddContentBreadCrumbItems(BreadCrumb);
			TabStrip.Items.Add(new MenuItem { Text = Properties.Resources.TreeView, IsSelected = true });

			LoadTree();

			Heading = Properties.Resources.Site;
			if (Site != null)
			{
				// The href adds "~" plus the language ID to the site URL, while the link text
				// shows the plain site URL.
				permalink.Text = string.Format("<a href=\"{0}\">{1}</a>", ContentHelper.Url(Site) + "~" + Site.LanguageID, ContentHelper.Url(Site));
				edit.HRef = "~/admin/manage/site/edit.aspx?lid=" + Site.LanguageID + "&source=site";

				// The button bar is shown only to users with the ManageSite policy.
				buttons.Visible = PolicyService.HasPolicy(Policy.ManageSite);

				lang.Text = GlobalizationService.GetLanguageName(Site.LanguageCode);
				enabled.Text = (Site.IsEnabled) ? Properties.Resources.SiteIsEnabled : Properties.Resources.SiteIsDisabled;
				// Each host name binding for this site and language is written on its own line.
				foreach (var item in SiteService.GetBindings(Site.ID, Site.LanguageID))
				{
					bindings.Controls.Add(new LiteralControl(item.HostName + "<br />"));
				}
			}
			else
			{
				edit.Visible = false;
			}
			if (Site != null)
				Session["content_" + Site.LanguageID] = Request.Url + "";
		}

		/// <summary>
		/// The tree always gets the content link template and is set to non-file mode. A selection
		/// is made only when there is a site and no sid query value: the current content if there
		/// is one, otherwise the site's default content.
		/// </summary>
		private void LoadTree()
		{
			if (Site != null)
				tree.LanguageID = Site.LanguageID;
			tree.RootPath = "~/admin/content/default.aspx?id={id}";
			tree.IsFileArchive = false;
			if (!string.IsNullOrEmpty(Request.QueryString["sid"]) || Site == null)
				return;

			if (Content == null)
				tree.SelectedID = Site.DefaultContentID;
			else
				tree.SelectedID = Content.ID;
		}
	}
}
