/*
 * Edits whether a content item appears in menus, sitemaps and search, and whether and when it is
 * published. OnInit picks the content type: from the ctid query parameter when adding, otherwise
 * from the current content. It then builds the menu and search choices, each led by a null-valued
 * default labelled with the content type's own setting. LoadVisibility maps the item's stored
 * overrides and publishing window into the fields, converting times to local. SetVisibility writes
 * them back in UTC and keeps the content type's ShowAlways flag. SetErrorMessages and OnPreRender
 * flag the Visibility tab on the admin PageBase tab strip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Core;
using Sysazo.Core.Model;
using Sysazo.Core.Validation;
using Sysazo.Core.Helpers;
using Sysazo.Lemoon.Web.UI;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.WebControls;
using Content = Sysazo.Core.Model.Content;
using PageBase = Sysazo.Lemoon.Web.UI.Admin.PageBase;

namespace Sysazo.Lemoon.Admin.Controls
{
	public class Visibility : UserControlBase
	{
		private string _action;

		protected RadioButtonsField showinmenu;
		protected RadioButtonsField searchable;
		protected DateTimeField from;
		protected DateTimeField to;
		protected BooleanField visible;

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			_action = Request.QueryString["action"];

			// The menu choice and publishing window are made visible only for content that is not
			// a file, folder or Document.
			if (_action != "file" && _action != "folder" && (Content == null || Content is Sysazo.Core.Model.Document == false))
			{
				showinmenu.Visible = true;
				from.Visible = true;
				to.Visible = true;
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
				string text = string.Empty;
				// DisplayInMenu is tested as bit flags. Both MenuOnly and SitemapOnly set gives
				// "Yes", MenuOnly alone gives the menu label, SitemapOnly alone gives the sitemap
				// label, and neither gives "No".
				if ((contentType.DisplayInMenu & DisplayInMenu.MenuOnly) == DisplayInMenu.MenuOnly && ((contentType.DisplayInMenu & DisplayInMenu.SitemapOnly) == DisplayInMenu.SitemapOnly))
				{
					text = Resources.Yes;
				}
				else if ((contentType.DisplayInMenu & DisplayInMenu.MenuOnly) == DisplayInMenu.MenuOnly)
				{
					text = Resources.DisplayInMenu_Menu;
				}
				else if ((contentType.DisplayInMenu & DisplayInMenu.SitemapOnly) == DisplayInMenu.SitemapOnly)
				{
					text = Resources.DisplayInMenu_Sitemap;
				}
				else
				{
					text = Resources.No;
				}

				// The null default item means no override. The other items store the enum value as
				// a string through PersistanceHelper, which SetVisibility parses back.
				showinmenu.Items = new List<ListItem<string>>
				{
					new ListItem<string>(string.Format(Resources.Default, text), null),
					new ListItem<string>(Resources.Yes, PersistanceHelper.ConvertToString(DisplayInMenu.AutoInclude)),
					new ListItem<string>(Resources.No, PersistanceHelper.ConvertToString(DisplayInMenu.Never)),
					new ListItem<string>(Resources.DisplayInMenu_MenuOnly, PersistanceHelper.ConvertToString(DisplayInMenu.MenuOnly)),
					new ListItem<string>(Resources.DisplayInMenu_SitemapOnly, PersistanceHelper.ConvertToString(DisplayInMenu.SitemapOnly))
				};
				showinmenu.Value = null;

				// The default label shows the content type's IsSearchable, and null again means no
				// override on the item.
				searchable.Items = new List<ListItem<string>>
				{
					new ListItem<string>(string.Format(Resources.Default, (contentType.IsSearchable ? Resources.Yes : Resources.No)), null),
					new ListItem<string>(Resources.Yes, PersistanceHelper.ConvertToString(true)),
					new ListItem<string>(Resources.No, PersistanceHelper.ConvertToString(false))
				};
				searchable.Value = null;
			}

		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			if (Page.IsPostBack)
			{
				if (!from.IsValid || !to.IsValid)
				{
					foreach (Web.UI.Admin.WebControls.MenuItem item in ((PageBase)Page).TabStrip.Items)
					{
						if (item.Text == Resources.Visibility)
							item.HasErrors = true;
					}
				}
			}
		}

		public void LoadVisibility(Content content)
		{
			// The flags are tested in this order and the first match decides the selection. A
			// stored value with none of the three flags shows as Never.
			if (content.DisplayInMenuInternal == null)
				showinmenu.Value = null;
			else if ((content.DisplayInMenuInternal & DisplayInMenu.AutoInclude) == DisplayInMenu.AutoInclude)
				showinmenu.Value = PersistanceHelper.ConvertToString(DisplayInMenu.AutoInclude);
            else if ((content.DisplayInMenuInternal & DisplayInMenu.MenuOnly) == DisplayInMenu.MenuOnly)
                showinmenu.Value = PersistanceHelper.ConvertToString(DisplayInMenu.MenuOnly);            
		    else if ((content.DisplayInMenuInternal & DisplayInMenu.SitemapOnly) == DisplayInMenu.SitemapOnly)
		        showinmenu.Value = PersistanceHelper.ConvertToString(DisplayInMenu.SitemapOnly);
		    else
			    showinmenu.Value = PersistanceHelper.ConvertToString(DisplayInMenu.Never);            

			// A null IsSearchableInternal should select the default item, matching how
			// SetVisibility stores that choice.
			searchable.Value = PersistanceHelper.ConvertToString(content.IsSearchableInternal);
			visible.Value = content.IsPublished;
			// Publishing times are stored in UTC and shown in local time; SetVisibility converts
			// them back.
			from.Value = content.PublishedFrom.HasValue ? content.PublishedFrom.Value.ToLocal() : default(DateTime?);
			to.Value = content.PublishedTo.HasValue ? content.PublishedTo.Value.ToLocal() : default(DateTime?);
		}


		public void SetVisibility(Content content)
		{
			var displayInMenu = PersistanceHelper.ConvertFromString<DisplayInMenu?>(showinmenu.Value);
			// Choosing the default stores null, so the content type's setting applies. Any other
			// choice is combined with the content type's ShowAlways bit. For example, MenuOnly on
			// a type that has ShowAlways stores MenuOnly|ShowAlways, so this form cannot set or
			// clear ShowAlways.
			content.DisplayInMenuInternal = displayInMenu == null ? (DisplayInMenu?)null : displayInMenu | (content.ContentType.DisplayInMenu & DisplayInMenu.ShowAlways);
			
			content.IsSearchableInternal = PersistanceHelper.ConvertFromString<bool?>(searchable.Value);
			content.IsPublished = visible.Value;
			// An empty date stores null, which removes that end of the publishing window.
			content.PublishedFrom = from.Value.HasValue ? from.Value.Value.ToUniversalTime() : default(DateTime?);
			content.PublishedTo = to.Value.HasValue ? to.Value.Value.ToUniversalTime() : default(DateTime?);
		}

		public void SetErrorMessages(ValidationException ex)
		{
			bool error = false;
			foreach (Core.Validation.ValidationError pError in ex.Errors)
			{
				IFormField formField = null;
				// Only PublishedFrom, PublishedTo and IsPublished errors are shown here; errors
				// for other properties are ignored.
				switch (pError.PropertyName)
				{
					case "PublishedFrom":
						formField = from;
						break;

					case "PublishedTo":
						formField = to;
						break;

					case "IsPublished":
						formField = visible;
						break;
				}

				if (formField != null)
				{
					error = true;
					formField.ValidationError = pError.ErrorMessage;
				}
			}

			// The tab is flagged only when this control's direct parent is a Fieldset; the tab is
			// found by its Visibility resource text.
			if (error && Parent != null && Parent is Web.UI.Admin.WebControls.Fieldset)
			{
				foreach (Web.UI.Admin.WebControls.MenuItem item in ((PageBase)Page).TabStrip.Items)
				{
					if (item.Text == Resources.Visibility)
						item.HasErrors = true;
				}
			}
		}

	}
}
