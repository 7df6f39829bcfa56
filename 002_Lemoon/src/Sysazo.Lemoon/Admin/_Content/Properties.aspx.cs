/*
 * Edits the properties, visibility and metadata of a content item or file, and for ordinary
 * content also its aliases, SEO and feed settings. OnPreInit picks breadcrumbs from the action
 * query value. OnInit checks edit access, builds tabs and menus for that action, sets the return
 * URL and loads each editor control from Content. Save_Click writes the controls back and then
 * redirects, or on a ValidationException hands the errors to the controls and stays on the page.
 */
using System;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;

namespace Sysazo.Lemoon.Admin._Content
{
	public partial class Properties : Web.UI.Admin.PageBase
	{
		/// <summary>
		/// Set in OnInit, which runs on every request including postbacks, so it is filled before
		/// Save_Click redirects to it.
		/// </summary>
		private string _returnUrl;
		private string _action;

		protected Fieldset general;
		protected Controls.Properties properties;

		protected RadioField applyto;

		protected Fieldset visibilitytab;
		protected Controls.Visibility visibility;

		protected Fieldset metadatatab;
		protected Controls.MetaData metadata;

		protected Fieldset aliastab;
		protected Controls.Alias alias;

		protected Fieldset seotab;
		protected Controls.SEO seo;

		protected Fieldset feedtab;
		protected Controls.Feed feed;

		protected Button save;
		protected Anchor cancel;

		protected override void OnPreInit(EventArgs e)
		{
			base.OnPreInit(e);

			// Any non-empty action, not only "file" or "folder", gets the file breadcrumbs.
			_action = Request.QueryString["action"];
			if (string.IsNullOrEmpty(_action))
				BreadCrumbHelper.AddContentBreadCrumbItems(BreadCrumb);
			else
				BreadCrumbHelper.AddFileBreadCrumbItems(BreadCrumb);
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			CheckAccess(Content, Core.Security.AccessMask.Edit);
			Heading = Resources.Properties;
			TabStrip.Items.Add(new MenuItem { Text = Resources.Properties, OnClick = "LemoonFieldset.ShowTab('general', this);", IsSelected = true });
			TabStrip.Items.Add(new MenuItem { Text = Resources.Visibility, OnClick = "LemoonFieldset.ShowTab('visibilitytab', this);" });
			TabStrip.Items.Add(new MenuItem { Text = Resources.MetaData, OnClick = "LemoonFieldset.ShowTab('metadatatab', this);" });

			applyto.Items.Add(new System.Web.UI.WebControls.ListItem(Resources.ThisLanguageVersion, "0"));
			applyto.Items.Add(new System.Web.UI.WebControls.ListItem(Resources.AllLanguageVersions, "1"));


			// Index 0 is the value "0", so by default only this language version is saved.
			applyto.SelectedIndex = 0;

			// A folder returns to its own listing, while a file returns to its parent folder, or
			// to the language root when it has no parent.
			if (_action == "folder")
			{
				((Lemoon.Admin.Master.Main)Master).HelpIDSuffix = "folder";
				MainMenu.Selected = "file";

				CheckPolicy(Model.Policy.Files);
				SubMenu.Controls.AddAt(0, new FileMenu());

				_returnUrl = Core.Helpers.StringHelper.NamedFormat("~/admin/file/?id={id}", new { Content.ID });

				cancel.HRef = _returnUrl;
			}
			else if (_action == "file")
			{
				((Lemoon.Admin.Master.Main)Master).HelpIDSuffix = "file";
				MainMenu.Selected = "file";

				CheckPolicy(Model.Policy.Files);
				SubMenu.Controls.AddAt(0, new FileMenu());

				if (Content.ParentID == null)
					_returnUrl = Core.Helpers.StringHelper.NamedFormat("~/admin/file/?lid={languageid}", new { Content.LanguageID });	
				else
					_returnUrl = Core.Helpers.StringHelper.NamedFormat("~/admin/file/?id={id}", new { ID = Content.ParentID });
				cancel.HRef = _returnUrl;
			}
			else
			{
				MainMenu.Selected = "site";

				CheckPolicy(Model.Policy.Content);
				SubMenu.Controls.AddAt(0, new ContentMenu());
				// The apply-to choice is offered only for ordinary content, and the check below
				// hides it again on single-language sites.
				applyto.Visible = true;

				_returnUrl = Core.Helpers.StringHelper.NamedFormat("~/admin/content/?id={id}", new { Content.ID });

				TabStrip.Items.Add(new MenuItem { Text = Resources.Alias, OnClick = "LemoonFieldset.ShowTab('aliastab', this);" });
				TabStrip.Items.Add(new MenuItem { Text = Resources.Seo, OnClick = "LemoonFieldset.ShowTab('seotab', this);" });
				TabStrip.Items.Add(new MenuItem { Text = Resources.Feed_Name, OnClick = "LemoonFieldset.ShowTab('feedtab', this);" });
			}

			if (!Content.Site.IsMultiLanguage)
			{
			    applyto.Visible = false;
			}

			// Every editor is loaded whatever the action, including alias, SEO and feed, whose
			// tabs exist only for ordinary content.
			metadata.LoadMetaData(Content);
			alias.LoadAliases(Content);
			seo.LoadSEO(Content);
			feed.LoadFeed(Content);
			properties.LoadProperties(Content, false);
			visibility.LoadVisibility(Content);
		}

		public void Save_Click(object sender, EventArgs e)
		{
			if (Page.IsValid)
			{
				try
				{
					// Checking Visible keeps file and single-language pages on the single-item
					// path.
					if (applyto.Visible && applyto.SelectedValue == "1")
					{
						// Each translation gets the same posted values. If a later one throws, the
						// earlier ones have already passed through Update.
						foreach (Core.Model.Content c in ContentService.GetTranslations(Content.ID))
						{
							SetProperties(c);
						}
					}
					else
					{
						SetProperties(Content);
					}
					// Only ValidationException is caught, so any other exception propagates.
					Response.Redirect(_returnUrl);
				}
				catch(Core.Validation.ValidationException ex)
				{
					SetErrorMessages(ex);
				}
			}
		}

		private void SetProperties(Core.Model.Content content)
		{
			// Metadata is assigned from a return value, while the other editors change the item in
			// place. Aliases are written only after Update has run.
			content.MetaData = metadata.SetMetaData(content);
			seo.SetSEO(content);
			feed.SetFeed(content);
			properties.SetProperties(content);
			visibility.SetVisibility(content);
			ContentService.Update(content, false);
			alias.SetAliases(content);
		}

		private void SetErrorMessages(Core.Validation.ValidationException ex)
		{
			// Errors go to four editors. Metadata and feed receive none, and a timed alert is
			// shown as well.
			properties.SetErrorMessages(ex);
			visibility.SetErrorMessages(ex);
			seo.SetErrorMessages(ex);
			alias.SetErrorMessages(ex);
			SetMessage(Resources.ValidationError, "alert", 5000);
		}
	}
}
