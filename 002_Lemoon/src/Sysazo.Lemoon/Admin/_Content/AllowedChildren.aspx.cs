/*
 * Admin page that chooses which content types may be created beneath the current content item.
 * Four modes, selected in the category radio list, are encoded in AllowedChildrenInternal. Default
 * is saved as null, and on load an empty list selects it. None is a single empty string, All is
 * the single full name of the Content type, and any other list is Custom. OnInit gathers the type
 * IDs that the AllowedChildrenPlugin currently allows. On the first load only, it renders the
 * checkboxes and picks the mode. save_Click turns the posted mode and checkbox values back into
 * that list and updates the content.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Security;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Modules.CoreModule;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Lemoon.Web.UI.WebControls;

namespace Sysazo.Lemoon.Admin._Content
{
    public partial class AllowedChildren : Web.UI.Admin.PageBase
    {
        /// <summary>
        /// IDs of the types the plugin reports as allowed under this content; AddContentTypes uses
        /// them to pre-check boxes.
        /// </summary>
        private List<string> _contentTypes;

        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            CheckPolicy(Policy.Content);
            // Needs Create permission on the current item, not only the Content policy.
            CheckAccess(Content, AccessMask.Create);

            MainMenu.Selected = "site";
            Web.UI.Admin.WebControls.BreadCrumbHelper.AddContentBreadCrumbItems(BreadCrumb);
            Heading = Resources.Edit;
            TabStrip.Items.Add(new MenuItem { Text = Resources.AllowedChildren });
            cancel.HRef = "~/admin/content/default.aspx?id={id}".NamedFormat(new { id = Content.ID });

            var options = new List<ListItem<string>>();
            // The values "0" to "3" are the mode codes that save_Click compares against.
            options.Add(new ListItem<string>(Resources.Default1, "0"));
            options.Add(new ListItem<string>(Resources.None, "1"));
            options.Add(new ListItem<string>(Resources.All, "2"));
            options.Add(new ListItem<string>(Resources.Custom, "3"));
            category.Items = options;

            AllowedChildrenPlugin plugin = PluginService.Get<AllowedChildrenPlugin>();
            _contentTypes = new List<string>();

            foreach (var allowed in plugin.GetAllowedChildren(Content))
            {
                _contentTypes.Add(allowed.ID);
            }

            // The checkboxes are plain HTML literals built only on the first load; a postback
            // reads their values straight from Request.Form.
            if (!Page.IsPostBack)
            {
                AddContentTypes();

                if (Content.AllowedChildrenInternal.Count == 0)
                {
                    // No stored entries selects Default.
                    category.Value = "0";
                }
                else if (Content.AllowedChildrenInternal.Count == 1 && Content.AllowedChildrenInternal[0] == String.Empty)
                {
                    // A lone empty string is the marker for None.
                    category.Value = "1";
                }
                else if (Content.AllowedChildrenInternal.Count == 1 && Content.AllowedChildrenInternal[0] == typeof(Content).FullName)
                {
                    // A lone entry equal to the Content base type's full name means All.
                    category.Value = "2";
                }
                else
                {
                    // Anything else, such as two type IDs, is shown as Custom.
                    category.Value = "3";
                }
            }
        }

        public void save_Click(object sender, EventArgs e)
        {
            List<string> contentTypes = new List<string>();

            // Unchecked boxes are not posted, so GetValues returns null when none are checked.
            if (category.Value == "3")
            {
                if (Request.Form.GetValues("allowedChildren") != null)
                {
                    for (int i = 0; i < Request.Form.GetValues("allowedChildren").Length; i++)
                    {
                        contentTypes.Add(Request.Form.GetValues("allowedChildren")[i]);
                    }
                }

                // Custom with nothing checked is stored as the None marker rather than as Default.
                if (contentTypes.Count == 0)
                {
                    contentTypes.Add(String.Empty);
                }

                Content.AllowedChildrenInternal = contentTypes;
            }
            else if (category.Value == "2")
            {
                contentTypes.Add(typeof(Content).FullName);
                Content.AllowedChildrenInternal = contentTypes;
            }
            else if (category.Value == "1")
            {
                contentTypes.Add(String.Empty);
                Content.AllowedChildrenInternal = contentTypes;
            }
            else
            {
                // Any other value, "0" included, stores null, which selects Default.
                Content.AllowedChildrenInternal = null;
            }

            ContentService.Update(Content);
            Response.Redirect(cancel.HRef);
        }

        void AddContentTypes()
        {
            string selected = String.Empty;
            // Lists enabled content-section types and leaves out form content types.
            var contentTypes = ContentTypeService.Get(ContentSection.Content).Where(x => x.IsEnabled && !typeof(Modules.FormModule.FormContent).IsAssignableFrom(x.Type)).ToList();

            foreach (ContentType ct in contentTypes)
            {
                // The leading space joins the attribute to the input tag; an empty string leaves
                // the box unchecked.
                selected = _contentTypes.Contains(ct.ID) ? " checked" : "";
                // Format slot 0 is the type ID, used as the value and, with an "id" prefix, to
                // link the label. Slot 1 is the label, which falls back to Name when DisplayName
                // is empty, and slot 2 is the checked attribute.
                allowedChildren.Controls.Add(new LiteralControl(String.Format("<li><input class=\"checkbox\" type=\"checkbox\" id=\"id{0}\" name=\"allowedChildren\" value=\"{0}\"{2} /> <label for=\"id{0}\">{1}</label></li>", ct.ID, String.IsNullOrEmpty(ct.DisplayName) ? ct.Name : ct.DisplayName, selected)));
            }

            allowedChildren.Controls.Add(new LiteralControl("<br />"));
        }
    }
}
