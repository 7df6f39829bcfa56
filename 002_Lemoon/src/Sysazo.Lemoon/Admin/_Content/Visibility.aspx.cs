/*
 * Lets an administrator show or hide a content item and, if chosen, its descendants. Access is
 * checked in both OnPreInit and OnInit, and on first load OnInit fills the scope and action
 * choices and preselects Show or Hide from the item's current published state. Save_Click turns
 * the selections into a boolean and a RecursionMethod, calls SetVisibility for the site's
 * language, then redirects to the content page.
 */
using System;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using System.Web.UI.WebControls;
using Sysazo.Core.Model;
using Sysazo.Core.Helpers;
using Sysazo.Core.Security;

namespace Sysazo.Lemoon.Admin._Content
{
	public class Visibility : PageBase
	{
		protected Fieldset fieldset;
		protected RadioField action;
		protected RadioField method;
		protected Web.UI.Admin.WebControls.Button save;

		protected override void OnPreInit(EventArgs e)
		{
			base.OnPreInit(e);
			PageHelper.CheckPageAccess(this, Content, false);
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			CheckPolicy(Policy.Content);
			CheckAccess(Content, AccessMask.Administer);

			MainMenu.Selected = "site";

			BreadCrumbHelper.AddContentBreadCrumbItems(BreadCrumb);

			Heading = Resources.Edit;

			TabStrip.Items.Add(new Web.UI.Admin.WebControls.MenuItem() { Text = Resources.Visibility });

			if (!Page.IsPostBack)
			{
				// Option values are numeric RecursionMethod values; screen order is 1, 3, 2, so
				// "descendants only" is value 2.
				this.method.Items.Add(new ListItem(Resources.ItemOnly, "1"));
				this.method.Items.Add(new ListItem(Resources.ItemAndDescendants, "3"));
				this.method.Items.Add(new ListItem(Resources.DescendantsOnly, "2"));
				this.method.SelectedIndex = 0;

				// bool.TrueString and bool.FalseString are exactly what bool.Parse in Save_Click
				// accepts.
				this.action.Items.Add(new ListItem(Resources.Show, bool.TrueString));
				this.action.Items.Add(new ListItem(Resources.Hide, bool.FalseString));

				if (Content.IsPublished)
				{
					this.action.SelectedIndex = 0;
				}
				else
				{
					this.action.SelectedIndex = 1;
				}
			}
		}

		public void Save_Click(object sender, EventArgs e)
		{
			// For example, the "Item and descendants" option gives "3", parsed as byte 3 and
			// converted to the RecursionMethod with value 3.
			this.ContentService.SetVisibility(Content.ID, Site.LanguageID, bool.Parse(this.action.SelectedValue), null, null, (RecursionMethod)Enum.ToObject(typeof(RecursionMethod), Byte.Parse(this.method.SelectedValue)));

			Response.Redirect(StringHelper.NamedFormat("~/admin/content/?id={id}", new { id = Content.ID }));
		}
	}
}
