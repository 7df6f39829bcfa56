/*
 * Lists each language of the current site with the state of one content item in that language.
 * OnInit checks the Content policy and Administer access, sets up menu, breadcrumb, heading and
 * tab, and on first load binds the site's languages to a repeater. For each row,
 * Languages_ItemDataBound shows the language name, loads the item given by the "id" query string
 * in that language, and builds either a status-styled link plus an edit link or an "N/A" entry
 * with a link that starts a translation from the site's own language. The "operation" link is
 * disabled when another non-admin user holds the lock.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Sysazo.Core.Model;
using Sysazo.Core.Security;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Services;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Lemoon.Web.UI.WebControls;
using Content = Sysazo.Core.Model.Content;

namespace Sysazo.Lemoon.Admin._Content
{
	public class Translate : PageBase
	{
		/// <summary>
		/// Count of data rows bound so far; reset before binding and raised once per item row.
		/// </summary>
		private int _index;

		protected Fieldset fieldset;
		protected Repeater languages;

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			CheckPolicy(Policy.Content);
			CheckAccess(Content, AccessMask.Administer);

			MainMenu.Selected = "site";

			BreadCrumbHelper.AddContentBreadCrumbItems(BreadCrumb);

			Heading = Resources.Tools;

			TabStrip.Items.Add(new Web.UI.Admin.WebControls.MenuItem() { Text = Resources.Translate });

			// Binding only on the first request means ItemDataBound runs only then; on postback
			// the repeater is rebuilt from view state.
			if (!Page.IsPostBack)
			{
				_index = 0;

				this.languages.DataSource = this.SiteService.GetLanguages(this.Site.ID);
				this.languages.DataBind();
			}
		}

		protected void Languages_ItemDataBound(object sender, RepeaterItemEventArgs e)
		{
			// Header, footer and separator rows carry no Site data item, so only item rows are
			// filled.
			if ((e.Item.ItemType == ListItemType.Item) || (e.Item.ItemType == ListItemType.AlternatingItem))
			{
				_index++;

				var item = (Site)e.Item.DataItem;

				((HtmlTableCell)e.Item.FindControl("lang")).InnerHtml = GlobalizationService.GetLanguageName(item.LanguageCode);

				int id;

				// When "id" is missing or not an integer, the row shows only the language name.
				if (Int32.TryParse(Request.QueryString["id"], out id))
				{
					var content = ContentService.Get<Content>(id, item.LanguageID);

					// A result whose LanguageID differs from the row's language is treated the
					// same as no translation.
					if ((content != null) && (content.LanguageID == item.LanguageID))
					{
						((HtmlAnchor)e.Item.FindControl("title")).Attributes["class"] = GetCss(content);
						((HtmlAnchor)e.Item.FindControl("title")).InnerHtml = String.Concat("<span class=\"icon-12 ", content.ContentType.Icon ?? content.ContentType.Name.ToLower(), "\"></span><span class=\"title\">", Sysazo.Core.Helpers.HtmlHelper.HtmlSafe(ContentHelper.MenuTitle(content)), "</span>");
						((HtmlAnchor)e.Item.FindControl("title")).HRef = Sysazo.Core.Helpers.StringHelper.NamedFormat("~/admin/content/default.aspx?id={id}", new { id });
						((HtmlAnchor)e.Item.FindControl("operation")).Attributes["title"] = Resources.Edit;
						((HtmlAnchor)e.Item.FindControl("operation")).InnerHtml = "<span class=\"icon-12 edit\"></span>";

						// Editing is blocked only when the item is locked, the lock belongs to
						// someone else, and the current user is not an admin.
						if (content.IsLocked &&
							((content.LockedByID != Sysazo.Core.SysazoContext.Current.User.ID) && !Sysazo.Core.SysazoContext.Current.User.IsAdmin))
						{
							((HtmlAnchor)e.Item.FindControl("operation")).HRef = "javascript:void(0);";
							((HtmlAnchor)e.Item.FindControl("operation")).Disabled = true;
							((HtmlAnchor)e.Item.FindControl("operation")).Title = String.Format(Resources.PageIsCheckedOut, content.LockedBy.Username);
						}
						else
						{
							((HtmlAnchor)e.Item.FindControl("operation")).HRef = Sysazo.Core.Helpers.StringHelper.NamedFormat("~/admin/content/edit.aspx?id={id}&l={language}", new { id, language = item.LanguageID });
						}
					}
					else
					{
						((HtmlAnchor)e.Item.FindControl("title")).InnerHtml = Resources.NA;
						((HtmlAnchor)e.Item.FindControl("title")).HRef = "javascript:void(0);";
						((HtmlAnchor)e.Item.FindControl("title")).Disabled = true;
						((HtmlAnchor)e.Item.FindControl("operation")).Attributes["title"] = Resources.AddTranslation;
						((HtmlAnchor)e.Item.FindControl("operation")).InnerHtml = "<span class=\"icon-12 add\"></span>";
						((HtmlAnchor)e.Item.FindControl("operation")).HRef = PathHelper.ParseUrl(Content, Sysazo.Core.Helpers.StringHelper.NamedFormat("~/admin/content/edit.aspx?action=translate&id={id}&l={language}&originallanguage={originallanguageid}", new { id, language = item.LanguageID, originallanguageid = this.Site.LanguageID }));
					}
				}
			}
		}

		/// <summary>
		/// Index 0 of the status attributes is the CSS class; null becomes an empty string.
		/// </summary>
		protected string GetCss(Content item)
		{
			var result = ContentHelper.GetStatusAttributes(item, this.Site.LanguageID);

			return (String.IsNullOrEmpty(result[0]) ? String.Empty : result[0]);
		}

		/// <summary>
		/// Index 1 of the same status attributes, with null mapped to an empty string.
		/// </summary>
		protected string GetTitle(Content item)
		{
			var result = ContentHelper.GetStatusAttributes(item, this.Site.LanguageID);

			return (String.IsNullOrEmpty(result[1]) ? String.Empty : result[1]);
		}
	}
}
