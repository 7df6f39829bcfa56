/*
 * Creates or edits a file folder. The query value action=add means a new folder; any other value
 * edits the current content, which is cast to Folder. OnInit reads "lid" and "id", checks access,
 * builds the tabs and fills the fields when an existing folder is first shown. save_Click copies
 * the field values onto the folder. It then either inserts the folder and inherits permissions
 * from the language root or parent, or updates it, and finally redirects to the folder.
 */
using System;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Sysazo.Core;
using Sysazo.Lemoon.Web.UI;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Core.Configuration;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Core.Security;
using Sysazo.Core.Search;
using Sysazo.Lemoon.Model;
using Model = Sysazo.Core.Model;

namespace Sysazo.Lemoon.Admin._File
{
	public class _Folder : Web.UI.Admin.PageBase
	{
		/// <summary>
		/// Query values read in OnInit. TryParse leaves the two ints at 0 when "lid" or "id" is
		/// missing or not a number.
		/// </summary>
		private string _action;
		private int _languageID;
		private int _parentID;

		protected Fieldset edit;
		protected Web.UI.WebControls.TextField title;
		protected Web.UI.WebControls.TextField description;

		protected Fieldset general;
		protected Controls.Properties properties;

		protected RadioField applyto;

		protected Fieldset visibilitytab;
		protected Controls.Visibility visibility;

		protected Fieldset metadatatab;
		protected Controls.MetaData metadata;

		protected Button save;
		protected Anchor cancel;

		
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			CheckPolicy(Policy.Files);

			this._action = this.Request.QueryString["action"];
			int.TryParse(this.Request.QueryString["lid"], out this._languageID);
			int.TryParse(this.Request.QueryString["id"], out this._parentID);
			
			this.MainMenu.Selected = "file";
			
			Web.UI.Admin.WebControls.BreadCrumbHelper.AddFileBreadCrumbItems(this.BreadCrumb);
			this.Heading = Properties.Resources.EditFolder;

			// Editing needs Edit on the current content; adding only changes the heading, since
			// Create is checked below.
			if (this._action != "add")
				this.CheckAccess(this.Content, AccessMask.Edit);
			else
				this.Heading = Properties.Resources.CreateFolder;

			// With a language id, Create is checked on that language's site, or on the current
			// site when the lookup returns null; without one, Create is checked on the current
			// content.
			if (this._languageID != 0)
			{
				Core.Model.Site site = this.SiteService.Get(this._languageID);
				if (site == null)
					site = this.Site;

				this.CheckAccess(site, AccessMask.Create);

				this.cancel.HRef = StringHelper.NamedFormat("~/admin/file/?lid={languageid}", new
				{
					languageid = this._languageID
				});
			}
			else
				this.CheckAccess(this.Content, AccessMask.Create);

			this.TabStrip.Items.Add(new Web.UI.Admin.WebControls.MenuItem { Text = Properties.Resources.Edit, OnClick = "LemoonFieldset.ShowTab('edit', this);", IsSelected = true });
			this.TabStrip.Items.Add(new Web.UI.Admin.WebControls.MenuItem { Text = Properties.Resources.Properties, OnClick = "LemoonFieldset.ShowTab('general', this);" });
			this.TabStrip.Items.Add(new Web.UI.Admin.WebControls.MenuItem { Text = Properties.Resources.Visibility, OnClick = "LemoonFieldset.ShowTab('visibilitytab', this);" });
			this.TabStrip.Items.Add(new Web.UI.Admin.WebControls.MenuItem { Text = Properties.Resources.MetaData, OnClick = "LemoonFieldset.ShowTab('metadatatab', this);" });

			// Stored values are loaded only on the first request for an existing folder, so a
			// postback keeps what the user typed.
			if (!this.Page.IsPostBack && this._action != "add")
			{
				this.title.Text = this.Content.Title;
				this.description.Text = ((Folder)this.Content).Description;

				this.properties.LoadProperties(this.Content, false);
				this.visibility.LoadVisibility(this.Content);
				this.metadata.LoadMetaData(this.Content);
			}

			this.title.Focus();
		}

		public void save_Click(object sender, EventArgs e)
		{
			if (!this.Page.IsValid)
			{
				this.SetMessage(Properties.Resources.ValidationError, "alert", 5000);
				return;
			}

			Folder folder;

			if (this._action == "add")
			{
				folder = new Folder();

				// Without "id" the folder sits at the root of the given language. With "id" it
				// becomes a child, and it takes the parent's language when the parent is in the
				// shared site.
				if (this.Request.QueryString["id"] == null)
					folder.LanguageID = this._languageID;
				else
				{
					folder.ParentID = this._parentID;

					Content parent = this.ContentService.Get(this._parentID);
					if (parent != null && parent.Site.ID == SiteService.SharedID)
						folder.LanguageID = parent.LanguageID;
				}
			}
			else
				folder = (Folder)this.Content;

			folder.Title = this.title.Text;
			folder.Description = this.description.Text;

			this.properties.SetProperties(folder);
			this.visibility.SetVisibility(folder);
			// SetMetaData returns the metadata, which is stored back on the folder.
			folder.MetaData = this.metadata.SetMetaData(folder);

			if (this._action == "add")
			{
				this.ContentService.Insert(folder);

				// Inheritance runs after Insert and passes folder.ID. A non-empty, parsable lid
				// inherits from that language root; otherwise it inherits from the parent id,
				// which is 0 when "id" was missing.
				int lid = 0;
				if (!string.IsNullOrEmpty(this.Request.QueryString["lid"]) && int.TryParse(this.Request.QueryString["lid"], out lid))
				{
					Helpers.ContentHelper.InheritPermissions(lid, null, folder.ID);
				}
				else
				{
					Helpers.ContentHelper.InheritPermissions(null, this._parentID, folder.ID);
				}
			}
			else
				this.ContentService.Update(folder, true);

			this.Response.Redirect(StringHelper.NamedFormat("~/admin/file/?id={id}", new
			{
				id = folder.ID
			}));
		}

	}
}
