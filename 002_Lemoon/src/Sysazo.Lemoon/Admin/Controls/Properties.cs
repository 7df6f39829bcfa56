/*
 * Edits a content item's general properties in the admin editor: slug, creation and modification
 * info, commenting mode and template. OnInit reads the action query parameter to decide which
 * fields apply, then fills the commenting and template choices. When adding, it takes the content
 * type from the ctid parameter; otherwise it takes it from the current content. LoadProperties
 * copies a content item into the fields and SetProperties writes them back. SetErrorMessages maps
 * validation errors onto fields; it and OnPreRender flag the Properties tab, which needs Page to
 * be the admin PageBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Core.Validation;
using Sysazo.Lemoon.Web.UI;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Helpers;
using System.Web.UI.HtmlControls;
using Sysazo.Lemoon.Web.UI.WebControls;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Core.Helpers;
using Content = Sysazo.Core.Model.Content;
using PageBase = Sysazo.Lemoon.Web.UI.Admin.PageBase;

namespace Sysazo.Lemoon.Admin.Controls
{
	public class Properties : UserControlBase
	{
		private string _action;

		protected TextField slug;
		protected LabelField createdby;
		protected DateTimeField createdDate;
		protected LabelField modifiedby;
		protected LabelField modifieddate;
		protected RadioButtonsField commenting;
		protected SelectField template;

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			_action = Request.QueryString["action"];

			// For files, folders and Documents the slug is always required. For other content it
			// is optional when adding or translating, and otherwise keeps the Required value it
			// already had.
			if (_action != "file" && _action != "folder" && (Content == null || Content is Sysazo.Core.Model.Document == false))
			{
				commenting.Visible = true;
				template.Visible = true;
				commenting.Visible = true;	

				if (_action == "add" || _action == "translate")
				{
					slug.Required = false;
				}
			}

			else
			{
				slug.Required = true;
			}

			ContentType contentType = null;

			// For any action other than add, Content is dereferenced directly, so an existing
			// content item must be present.
			if (_action == "add")
			{
				if (!string.IsNullOrEmpty(Request.QueryString["ctid"]))
					contentType = ContentTypeService.Get(Request.QueryString["ctid"]);
			}
			else
				contentType = Content.ContentType;

			if (contentType != null)
			{
				// The first item has a null value, meaning no override. Its label shows the
				// content type's own setting, looked up as the resource "Commenting_" plus that
				// enum value's name.
				commenting.Items = new List<ListItem<string>>
				{
					new ListItem<string>(string.Format(Resources.Default, Resources.ResourceManager.GetString("Commenting_" + contentType.Commenting)), null),
					new ListItem<string>(Resources.Commenting_ReadWrite, PersistanceHelper.ConvertToString(Commenting.ReadWrite)),
					new ListItem<string>(Resources.Commenting_ReadOnly, PersistanceHelper.ConvertToString(Commenting.ReadOnly)),
					new ListItem<string>(Resources.Commenting_Disabled, PersistanceHelper.ConvertToString(Commenting.Disabled))
				};
				// Null selects the inheriting default until LoadProperties or LoadCommenting
				// assigns a stored value.
				commenting.Value = null;
			}

			var templates = TemplateHelper.GetTemplates().Select(x => new ListItem<string>(x.Value, x.Key)).ToList();
			// The empty first entry lets the template be left unset; SetProperties turns that
			// empty string into null.
			templates.Insert(0, new ListItem<string>(string.Empty, string.Empty));
			template.Items = templates;
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			if (Page.IsPostBack)
			{
				// The tab is found by comparing its text with the Properties resource string, so
				// renaming one without the other stops the error flag from showing.
				if (!slug.IsValid || !createdDate.IsValid || !modifieddate.IsValid)
				{
					foreach (Web.UI.Admin.WebControls.MenuItem item in ((PageBase)Page).TabStrip.Items)
					{
						if (item.Text == Resources.Properties)
							item.HasErrors = true;
					}
				}
			}
		}
        
		public void LoadCommenting(ContentType contentType)
		{
			commenting.Value = PersistanceHelper.ConvertToString(contentType.Commenting);
		}

		public void LoadProperties(Content content, bool loadForTranslate = false)
		{
			// When loading for translation, the slug and the created and modified info are not
			// copied. Only commenting and template carry over to the new item.
			if (!loadForTranslate)
			{
                slug.Text = content.Slug;

			    createdby.Visible = modifiedby.Visible = modifieddate.Visible = true;
				modifiedby.Value = content.ModifiedBy.DisplayName;
				modifieddate.Value = content.Modified.ToLocal().ToString("g");
				createdDate.Value = content.Created.ToLocal();
				createdby.Value = content.CreatedBy.DisplayName;
			}
			commenting.Value = PersistanceHelper.ConvertToString(content.CommentingInternal);
            // Any exception from selecting the stored template is ignored, and the template field
            // keeps its previous selection.
            try
            {
                template.Value = content.Template;
            }
            catch (Exception)
            {                
            }
		}

		public void SetProperties(Content content)
		{
			content.Slug = slug.Text;
            
			// The null default item stores no override, so commenting follows the content type.
			content.CommentingInternal = PersistanceHelper.ConvertFromString<Commenting?>(commenting.Value);
			// An empty date leaves Created unchanged. A set date is converted from local time to
			// UTC, reversing ToLocal in LoadProperties.
			if (createdDate.Value.HasValue)
			{
				content.Created = createdDate.Value.Value.ToUniversalTime();
			}
			content.Template = template.Value == string.Empty ? null : template.Value;
		}

		public void SetErrorMessages(ValidationException ex)
		{
			bool error = false;
			foreach (Core.Validation.ValidationError pError in ex.Errors)
			{
				IFormField formField = null;

				// Only errors for Created, Template and Slug are shown on this control; errors for
				// other properties are ignored.
				switch (pError.PropertyName)
				{
					case "Created":
						formField = createdDate;
						break;
					case "Template":
						formField = template;
						break;
					case "Slug":
						formField = slug;
						break;
				}

				if (formField != null)
				{
					error = true;
					formField.ValidationError = pError.ErrorMessage;
				}
			}

			// The tab is flagged only when this control's direct parent is a Fieldset.
			if (error && Parent != null && Parent is Web.UI.Admin.WebControls.Fieldset)
			{
				foreach (Web.UI.Admin.WebControls.MenuItem item in ((PageBase)Page).TabStrip.Items)
				{
					if (item.Text == Resources.Properties)
						item.HasErrors = true;
				}
			}
		}
	}
}
