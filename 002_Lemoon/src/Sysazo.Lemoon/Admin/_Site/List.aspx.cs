/*
 * Lists the sites an admin can switch to, always leaving out the shared site. An optional q value
 * filters titles by a lowercase substring match, with any '*' removed. Each row links to the
 * setlanguage API with the chosen language and a return URL, so picking a site changes the working
 * language and then goes back. When no sites match, the "nohits" row is shown.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Services;
using Sysazo.Lemoon.Web.UI;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Core.Helpers;
using MenuItem = Sysazo.Lemoon.Web.UI.Admin.WebControls.MenuItem;
using PageBase = Sysazo.Lemoon.Web.UI.Admin.PageBase;

namespace Sysazo.Lemoon.Admin._Site
{
	public class List : PageBase
	{
		private string _returnUrl;

		protected TextBox f;
		protected HtmlTableRow nohits;
		protected Repeater sites;

		protected override void OnPreInit(EventArgs e)
		{
			base.OnPreInit(e);
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			Heading = Properties.Resources.Sites;
            MainMenu.Selected = "site";
            BreadCrumbHelper.AddContentBreadCrumbItems(BreadCrumb);
            TabStrip.Items.Add(new MenuItem { Text = Properties.Resources.List });

			// A supplied returnurl is URL-encoded once here so it can sit inside the setlanguage
			// query string. The default admin content URL is only resolved.
			if (!string.IsNullOrEmpty(Request.QueryString["returnurl"]))
				_returnUrl = Server.UrlEncode(Request.QueryString["returnurl"]);
			else
				_returnUrl = ResolveUrl("~/admin/content/");

			if (!string.IsNullOrEmpty(Request.QueryString["q"]))
			{
				// Wildcards are stripped rather than treated as patterns. For example, "*News*"
				// becomes "news" and matches a site titled "Local News".
				var filter = Server.UrlDecode(Request.QueryString["q"]).ToLower().Replace("*", string.Empty);
				f.Text = filter;
				sites.DataSource =
					SiteService.GetAll().Where(s => s.ID != SiteService.SharedID && s.Title.ToLower().Contains(filter));
			}
			else
			{
				sites.DataSource = SiteService.GetAll().Where(s => s.ID != SiteService.SharedID);
			}
			sites.DataBind();

			// The empty-state row is decided from the bound repeater items, after the site query
			// has run.
			if (sites.Items.Count == 0)
				nohits.Visible = true;

			// Pressing Enter reloads the list with the typed filter and the same return URL, and
			// returning false stops a postback.
			f.Attributes["onkeydown"] = $"if (event.keyCode == 13) {{ window.location.href = '{ResolveUrl("~/admin/site/list.aspx")}?q=' + encodeURIComponent($('#{f.ClientID}').val()) + '&returnurl={_returnUrl}'; return false; }}";
		}

		protected void Sites_ItemDataBound(object sender, RepeaterItemEventArgs e)
		{
			if (e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.Item)
			{
				var item = (Sysazo.Core.Model.Site) e.Item.DataItem;
				var anchor = (HtmlAnchor) e.Item.FindControl("link");

				// The label reads "SystemName [LanguageCode]", so different languages of the same
				// site can be told apart.
				anchor.InnerHtml = string.Format("{0} [{1}]", item.SystemName, item.LanguageCode);
				anchor.Title = Properties.Resources.SelectSite;
				anchor.HRef =
					ResolveUrl(
						Core.Helpers.StringHelper.NamedFormat("~/admin/api/content/setlanguage?languageid={lid}&returnurl={url}", new { lid = item.LanguageID, url = _returnUrl }));

				var img = (HtmlAnchor) e.Item.FindControl("edit");

				// The edit icon uses the same setlanguage link as the site name.
				img.HRef = anchor.HRef;
			}
		}
	}
}
