/*
 * Edits the list of aliases for a content item in an admin form. LoadAliases binds the stored
 * aliases to a repeater, and on postback OnPreRender rebinds the posted "alias" values so rows the
 * user entered survive the round trip. SetAliases saves the cleaned posted values; a validation
 * failure rebinds them and rethrows so the caller can hand the exception to SetErrorMessages.
 */
using System;
using System.Linq;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Validation;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Content = Sysazo.Core.Model.Content;
using PageBase = Sysazo.Lemoon.Web.UI.Admin.PageBase;

namespace Sysazo.Lemoon.Admin.Controls
{
	public class Alias : UserControlBase
	{
		protected HtmlGenericControl f;
		protected Repeater aliasRpt;
		protected Literal e;

		protected void Page_Load(object sender, EventArgs e)
		{
			this.Page.ClientScript.RegisterClientScriptInclude("lemoon.alias", this.ResolveUrl("~/admin/js/lemoon.alias.js"));
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			// GetValues returns null when no input named "alias" was posted, so the repeater then
			// keeps whatever it already holds.
			if (this.Page.IsPostBack && (Request.Form.GetValues("alias") != null))
			{
				this.aliasRpt.DataSource = Request.Form.GetValues("alias").ToList();
				this.aliasRpt.DataBind();
			}
		}

		public void LoadAliases(Content content)
		{
			this.aliasRpt.DataSource = content.Aliases;
			this.aliasRpt.DataBind();
		}

		public void SetAliases(Content content)
		{
			if (Request.Form.GetValues("alias") == null)
			{
				// Passing null when no alias input was posted hands the service no aliases for
				// this content and language.
				this.ContentService.SetAliases(content.ID, content.LanguageID, null);
			}
			else
			{
				// Duplicates and empty entries are dropped before saving, e.g. posted ["home",
				// "home", ""] becomes ["home"].
				var arr = Request.Form.GetValues("alias").Distinct().ToList().Where(x => (!String.IsNullOrEmpty(x))).ToArray();

				try
				{
					this.ContentService.SetAliases(content.ID, content.LanguageID, arr);
				}
				catch (ValidationException ex)
				{
					this.aliasRpt.DataSource = arr;
					this.aliasRpt.DataBind();

					throw ex;
				}
			}
		}

		public void SetErrorMessages(ValidationException ex)
		{
			var tabMatch = false;

			foreach (var err in ex.Errors)
			{
				switch (err.PropertyName)
				{
					case "aliases":
						tabMatch = true;
						this.f.Attributes.Add("class", "field error");
						this.e.Text = String.Format("<div class=\"info\">{0}</div>", err.ErrorMessage);
						break;
				}
			}

			// The tab is flagged only when an aliases error was found and the control sits
			// directly inside a Fieldset, and the cast requires an admin PageBase.
			if (tabMatch && (this.Parent != null) && (this.Parent is Fieldset))
			{
				foreach (Web.UI.Admin.WebControls.MenuItem item in ((PageBase)this.Page).TabStrip.Items)
				{
					if (item.Text == Resources.Alias)
					{
						item.HasErrors = true;
					}
				}
			}
		}
	}
}
