/*
 * Admin page that converts the current content item to another content type. OnInit offers only
 * the types that are valid where the item sits. For an item with a parent, those are the types the
 * AllowedChildrenPlugin permits under the parent that are enabled, loaded, not abstract and in the
 * content section. For a root item, they are the enabled content-section types that are not form
 * content. save_Click passes the chosen type ID to ContentService.Convert and returns to the
 * item's admin page.
 */
using System;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Security;
using Sysazo.Lemoon.Modules.CoreModule;
using Sysazo.Lemoon.Modules.FormModule;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Lemoon.Web.UI.WebControls;
using System.Collections.Generic;
using System.Linq;

namespace Sysazo.Lemoon.Admin._Content
{
    public partial class Convert : Web.UI.Admin.PageBase
    {
        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);

            // The breadcrumb is filled in PreInit here, before OnInit does the access check.
            BreadCrumbHelper.AddContentBreadCrumbItems(BreadCrumb);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Converting needs Edit permission on the item.
            CheckAccess(Content, AccessMask.Edit);

            MainMenu.Selected = "site";
            Heading = Resources.ConvertContentType;
            // The description embeds a link to the admin edit page of the item's current content
            // type.
            fieldset.Description = String.Format(Resources.ConvertContentTypeDescription, "<a href=" + ResolveUrl("~/admin/manage/content/edit.aspx?ctid=" + Content.ContentTypeID) + ">" + Content.ContentType.DisplayName + "</a>");
            cancel.HRef = "~/admin/content/default.aspx?id={id}".NamedFormat(new { id = Content.ID });

            List<ContentType> contentTypes = new List<ContentType>();

            if (Content.ParentID != null)
            {
                // The parent is loaded in the item's own language.
                Content parent = ContentService.GetInternal(Content.ParentID.Value, Content.LanguageID);

                // When the parent is not found, the list stays empty and only the placeholder is
                // offered.
                if (parent != null)
                {
                    var plugin = PluginService.Get<AllowedChildrenPlugin>();

                    contentTypes = plugin.GetAllowedChildren(parent)
                        .Where(x => x.IsEnabled && x.IsLoaded && !x.IsAbstract && x.Section == ContentSection.Content)
                        .ToList();
                }
            }
            else
            {
                contentTypes = ContentTypeService.Get(ContentSection.Content).Where(x => x.IsEnabled && !typeof(FormContent).IsAssignableFrom(x.Type)).ToList();
            }

            var list = new List<ListItem<string>>();

            // The placeholder comes first and carries an empty value.
            list.Add(new ListItem<string>(Resources.SelectFromList, ""));

            foreach (ContentType ct in contentTypes)
            {
                list.Add(new ListItem<string>(ct.DisplayName, ct.ID));
            }

            destination.Items = list;
        }

        public void save_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                // Runs only when validation passed; destination.Value is the chosen content type
                // ID.
                ContentService.Convert(Content.ID, destination.Value);
                Response.Redirect(cancel.HRef);
            }
        }
    }
}
