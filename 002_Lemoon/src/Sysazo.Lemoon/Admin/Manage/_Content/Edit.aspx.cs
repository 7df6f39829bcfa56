/*
 * Backs the edit page for a content type or form, identified by the ctid query value. OnInit
 * checks the manage policy, loads the type, and chooses form or content mode and the active tab.
 * On first load it fills the fields from the stored type, including a checkbox list of allowed
 * child types built by AddContentTypes from GetContentTypes. Save_Click writes the posted values
 * back onto the same _contentType loaded in OnInit, updates it through ContentTypeService, and
 * redirects to the cancel link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using log4net;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.Admin;
using Content = Sysazo.Core.Model.Content;
using MenuItem = Sysazo.Lemoon.Web.UI.Admin.WebControls.MenuItem;
using WebControls = Sysazo.Lemoon.Web.UI.WebControls;

namespace Sysazo.Lemoon.Admin.Manage._Content
{
    public partial class Edit : PageBase
    {
        /// <summary>
        /// One logger is shared by every instance of the page and is named after the declaring
        /// type.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Loaded once in OnInit, then modified and saved by Save_Click.
        /// </summary>
        private ContentType _contentType;
        private bool _isForm;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            
            CheckPolicy(Policy.ManageContentTypes, true);

            if(Request.QueryString["ctid"] != null)
            {
                _contentType = ContentTypeService.Get(Request.QueryString["ctid"]);
                // When ctid is given but no type matches, the request ends with a plain message
                // before any controls are filled.
                if(_contentType == null)
                {
                    Response.Write("Could not load content type.");
                    Response.End();
                }
            }

            // Form mode hides the template, commenting, child type, menu display, indexing and
            // tagging options, and points cancel back to the forms list.
            if (Request.QueryString["action"] == "form")
            {
                _isForm = true;
                properties.Description = Resources.EditFormDescription;
            }
            else
            {
                properties.Description = Resources.EditContentTypeDescription;
            }

            MainMenu.Selected = "manage";
            BreadCrumb.Items.Add(new MenuItem { Text = Resources.Manage, HRef = "~/admin/manage/" });
            
            if (_isForm)
            {
                Heading = Resources.EditForm;
                BreadCrumb.Items.Add(new MenuItem { Text = Resources.Forms, HRef = "~/admin/manage/content/default.aspx?action=form" });
                BreadCrumb.Items.Add(new MenuItem { Text = Resources.EditForm});
                template.Visible = false;
                commenting.Visible = false;
                allowedChildrenContainer.Visible = false;
                displayinmenu.Visible = false;
                displayintree.Visible = false;
                displayinsitemap.Visible = false;
                indexed.Visible = false;
                tagging.Visible = false;
                
                cancel.HRef = "~/admin/manage/content/default.aspx?action=form";
            }
            else
            {
                Heading = Resources.EditContentType;
                BreadCrumb.Items.Add(new MenuItem { Text = Resources.ContentTypes, HRef = "~/admin/manage/content/" });
                BreadCrumb.Items.Add(new MenuItem { Text = Resources.EditContentType });
            }

			// The category values mean none (0), all (1) and custom (2). They are mapped to and
			// from AllowedChildren below and in Save_Click.
			var categories = new List<WebControls.ListItem<string>>();
			categories.Add(new WebControls.ListItem<string>(Resources.None, "0"));
			categories.Add(new WebControls.ListItem<string>(Resources.All, "1"));
			categories.Add(new WebControls.ListItem<string>(Resources.Custom, "2"));
			category.Items = categories;

            // Only the fieldset for the requested tab is enabled; any tab value other than
            // definition or code falls back to properties.
            if (Request.QueryString["tab"] == "definition")
            {
                properties.Enabled = false;
                definition.Enabled = true;
                codeField.Enabled = false;
            }
            else if(Request.QueryString["tab"] == "code")
            {
                properties.Enabled = false;
                definition.Enabled = false;
                codeField.Enabled = true;
            }
            else
            {
                properties.Enabled = true;
                definition.Enabled = false;
                codeField.Enabled = false;
            }

			// Set TabStrip
            TabStrip.Items.Add(new MenuItem { Text = Resources.Properties, OnClick = "LemoonFieldset.ShowTab('properties', this);", IsSelected = Request.QueryString["tab"] == "properties" || String.IsNullOrEmpty(Request.QueryString["tab"])});
            TabStrip.Items.Add(new MenuItem { Text = Resources.Definition, OnClick = "LemoonFieldset.ShowTab('definition', this);", IsSelected = Request.QueryString["tab"] == "definition"});
			
			// The Source code and Design tabs are only offered for generated types. Design is a
			// separate page, linked with the same action and ctid.
			if(_contentType.IsGenerated)
			{
                TabStrip.Items.Add(new MenuItem { Text = Resources.SourceCode, OnClick = "LemoonFieldset.ShowTab('codeField', this);", IsSelected = Request.QueryString["tab"] == "code"});
                TabStrip.Items.Add(new MenuItem { Text = Resources.Design, HRef = "~/admin/manage/content/design.aspx?action=" + Request.QueryString["action"] + "&ctid=" + Request.QueryString["ctid"]});
			}

            // Values are only copied from the stored type on the first request, so a postback
            // keeps what the user entered.
            if(!Page.IsPostBack)
            {
                // The template is hidden for any type in the Form section, even outside form mode.
                template.Visible = (_contentType.Section != ContentSection.Form);

                if(template.Visible)
                {
                    var templates = TemplateHelper.GetTemplates().Select(x => new WebControls.ListItem<string>(x.Value, x.Key)).ToList();
                    templates.Insert(0, new WebControls.ListItem<string>(String.Empty, String.Empty));
                    template.Items = templates;
                }

                foreach(var item in Enum.GetNames(typeof (Commenting)))
                {
                    commenting.Items.Add(new ListItem(Resources.ResourceManager.GetString("Commenting_" + item), item));
                }
                commenting.SelectedIndex = 0;

                category.Visible = (_contentType.Section == ContentSection.Content);
                allowedChildrenContainer.Visible = (_contentType.Section == ContentSection.Content);

                if(category.Visible)
                {
                    // Section is nullable, and null falls back to Content, though this branch only
                    // runs when Section is Content.
                    AddContentTypes(_contentType.Section ?? ContentSection.Content);

                    // All is recognised only when the list holds exactly one entry, the full name
                    // of Content, which is the value Save_Click stores for option 1.
                    if (_contentType.AllowedChildren.IsNullOrEmpty())
                        category.Value = "0";
                    else if (_contentType.AllowedChildren.Count == 1 && _contentType.AllowedChildren[0] == typeof(Content).FullName)
                        category.Value = "1";
                    else
                        category.Value = "2";
                }

                name.Value = String.Format("{0} ({1})", _contentType.DisplayName, _contentType.ID);
                description.Value = _contentType.Description;
                enabled.Value = _contentType.IsEnabled;

                // DisplayInMenu is read as bit flags: 1 for menu, 2 for tree and 4 for sitemap. A
                // value of 3 checks menu and tree but not sitemap.
                displayinmenu.Value = ((int) _contentType.DisplayInMenu & 1) == 1;
                displayintree.Value = ((int) _contentType.DisplayInMenu & 2) == 2;
                displayinsitemap.Value = ((int) _contentType.DisplayInMenu & 4) == 4;

                indexed.Value = _contentType.IsSearchable;
                tagging.Value = _contentType.IsTaggingEnabled;

                // Setting a selected value that is not in the list throws, and the error is
                // swallowed. Because both assignments share the block, a failing commenting value
                // also skips the template.
                try
                {
                    commenting.SelectedValue = _contentType.Commenting.ToString();
                    template.Value = _contentType.Template;
                }
                catch (Exception){} // can't set a selected value

                // The source is escaped before it goes into a Literal, so it shows as text.
                code.Text = HtmlHelper.HtmlSafe(_contentType.Code);

                // The definition needs a live instance, so types that are not loaded only get a
                // log entry and an empty definition.
                if(_contentType.IsLoaded)
                {
                    var contentTypeInstance = ServiceLocator.Get<Content>(_contentType.ID);
                    def.DataSource = PersistanceHelper.GetPersistedFields(contentTypeInstance);
                    def.DataBind();
                }
                else
                {
                    _log.Error("Unable to display definition of " + _contentType.ID);
                }
            }
        }

        /// <summary>
        /// Emits a raw checkbox for each enabled type in the section, all named allowedChildren, so
        /// Save_Click can read them straight from the posted form without rebuilding these
        /// controls. A box is checked when its ID is in AllowedChildren, and the label falls back
        /// to Name when DisplayName is empty.
        /// </summary>
        private void AddContentTypes(ContentSection section)
        {
            var isChecked = String.Empty;

            foreach (var item in GetContentTypes(section).Where(x => x.IsEnabled))
            {
                isChecked = (_contentType != null && !_contentType.AllowedChildren.IsNullOrEmpty() && _contentType.AllowedChildren.Contains(item.ID) ? " checked" : "");

                allowedChildren.Controls.Add(new LiteralControl(String.Format("<input class=\"checkbox\" type=\"checkbox\" id=\"id{0}\" name=\"allowedChildren\" value=\"{0}\"{2} /><label for=\"id{0}\">{1}</label><br />", item.ID, String.IsNullOrEmpty(item.DisplayName) ? item.Name : item.DisplayName, isChecked)));
            }
        }

        private List<ContentType> GetContentTypes(ContentSection section)
        {
            // For the Content section, types whose Type is a FormContent are left out, so forms
            // are not offered as child types.
            if(section == ContentSection.Content)
                return ContentTypeService.Get(ContentSection.Content).Where(x => (!typeof(Modules.FormModule.FormContent).IsAssignableFrom(x.Type))).ToList(); 

            return ContentTypeService.Get(section);
        }

        protected void Save_Click(object sender, EventArgs e)
        {
            var contentType = _contentType;
            var allowedChildrenList = new List<String>();

            if (Page.IsValid && contentType != null)
            {
                // Menu and tree map to bits 1 and 2, and the sitemap choice adds SitemapOnly or
                // Never. With menu and tree ticked, the first part is 3.
                contentType.DisplayInMenu = (DisplayInMenu) ((displayinmenu.Value ? 1 : 0) | (displayintree.Value ? 2 : 0)) | (displayinsitemap.Value ? DisplayInMenu.SitemapOnly : DisplayInMenu.Never);

                contentType.IsEnabled = enabled.Value;
                contentType.IsSearchable = indexed.Value;
                contentType.Commenting = (Commenting) Enum.Parse(typeof (Commenting), commenting.SelectedValue);

                // The template only applies when the field is visible, and an empty choice stores
                // null.
                if (template.Visible)
                {
                    contentType.Template = (template.Value == String.Empty ? null : template.Value);
                }

                contentType.IsTaggingEnabled = tagging.Value;

                if(category.Visible)
                {
                    // Custom reads the posted allowedChildren checkbox values. With none ticked it
                    // stores null, the same as None.
                    if (category.Value == "2")
                    {
                        if (Request.Form.GetValues("allowedChildren") != null)
                        {
                            for (int i = 0; i < Request.Form.GetValues("allowedChildren").Length; i++)
                            {
                                allowedChildrenList.Add(Request.Form.GetValues("allowedChildren")[i]);
                            }
                        }

                        if (allowedChildrenList.Count == 0)
                        {
                            contentType.AllowedChildren = null;
                        }
                        else
                        {
                            contentType.AllowedChildren = allowedChildrenList;
                        }
                    }
                    else if (category.Value == "1")
                    {
                        contentType.AllowedChildren = new List<String>() {typeof(Content).FullName};
                    }
                    else if (category.Value == "0")
                    {
                        contentType.AllowedChildren = null;
                    }
                }

                // Changes are written through ContentTypeService only after every field has been
                // copied onto the loaded type.
                ContentTypeService.Update(contentType);
                                
                // The redirect goes to the cancel link, which form mode points at the forms list.
                Response.Redirect(cancel.HRef);
            }
            else
            {
                // Reached when validation fails or no content type was loaded; nothing is saved in
                // that case.
                SetMessage(Resources.ValidationError, "alert", 5000);
            }
        }
    }
}
