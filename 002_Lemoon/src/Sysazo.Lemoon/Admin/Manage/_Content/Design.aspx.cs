/*
 * Builds the designer page for a content type or a form. OnInit reads the action and ctid query
 * values, sets up breadcrumbs, tabs and which option panels show, then binds two repeaters. The
 * controls repeater lists the available field kinds as palette items. The fields repeater renders
 * the loaded type's persisted fields. Each fields row bumps the shared _index counter, and its
 * final value is handed to the client script so that new fields get the next number. Hidden fields
 * pass the form type, resource strings and control ids to that script.
 */
using System;
using System.Linq;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Modules.FormModule;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.Admin;
using Content = Sysazo.Core.Model.Content;
using WebControls = Sysazo.Lemoon.Web.UI.Admin.WebControls;

namespace Sysazo.Lemoon.Admin.Manage._Content
{
    public partial class Design : PageBase
    {
        /// <summary>
        /// These fields are read by the markup. _name and _namespace come from the loaded type, and
        /// _displayName and _description from its RenderAttribute. They stay null when no type
        /// loads, except _namespace, which always gets a default.
        /// </summary>
        protected string _name;
        protected string _displayName;
        protected string _description;
        protected string _namespace;
        protected string _alignment;
        protected string _stageClass;
        private string _contentTypeID;
        /// <summary>
        /// Counts persisted field rows as fields_ItemDataBound runs, so its value is only final
        /// after fields.DataBind.
        /// </summary>
        private short _index = 0;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            _contentTypeID = Request.QueryString["ctid"];

            BreadCrumb.Items.Add(new WebControls.MenuItem { Text = Resources.Manage, HRef = "~/admin/manage/" });

            // Form Design
            if(Request.QueryString["action"] == "form")
            {
				cancel.HRef = "~/admin/manage/content/default.aspx?action=form";
                Heading = Resources.EditForm;
                BreadCrumb.Items.Add(new WebControls.MenuItem { Text = Resources.FormTemplates, HRef = "~/admin/manage/content/default.aspx?action=form"});
				BreadCrumb.Items.Add(new WebControls.MenuItem { Text = Resources.Design });
                // This is the namespace used when no type loads; it is replaced by the loaded
                // type's own namespace when ctid resolves.
                _namespace = "Sysazo.Lemoon.Generated.Form";

                showForDisplay.Visible = false;
                showForEdit.Visible = false;
            }
            
            // Content/page/block design
            else
            {
				Heading = Resources.EditContentType;
                BreadCrumb.Items.Add(new WebControls.MenuItem { Text = Resources.ContentTypes, HRef = "~/admin/manage/content/"});
				BreadCrumb.Items.Add(new WebControls.MenuItem { Text = Resources.Design });
                _namespace = "Sysazo.Lemoon.Generated.ContentType";

                labelPlacement.Visible = false;
                alignment.Visible = false;
                cssName.Visible = false;
                layoutCss.Visible = false;
                exportTitle.Visible = false;
            }
			
            // Clears the active TinyMCE editor and hides the html editor panel, then returns false
            // so the link does not navigate.
            cancelPopup.Attributes["onclick"] = "tinyMCE.activeEditor.setContent('');$('.htmleditor').hide();return false;";
            popup.Title = Resources.EditTextTitle;
            Page.ClientScript.RegisterHiddenField("lemoon.popupid", popup.ClientID);

            MainMenu.Selected = "manage";

            // Field kinds with no Area appear in both designers; the rest appear only in the
            // designer whose area matches.
            if (Request.QueryString["action"] == "form")
                controls.DataSource = DesignHelper.GetDesignFields().Where(x => String.IsNullOrEmpty(x.Attribute.Area) || x.Attribute.Area == "form");
            else
                controls.DataSource = DesignHelper.GetDesignFields().Where(x => String.IsNullOrEmpty(x.Attribute.Area) || x.Attribute.Area == "contenttype");
			
            controls.DataBind();

			// Set TabStrip
			if(!String.IsNullOrEmpty(_contentTypeID))
			{
                TabStrip.Items.Add(new WebControls.MenuItem { Text = Resources.Properties, HRef = "~/admin/manage/content/edit.aspx?tab=properties&action=" + Request.QueryString["action"] + "&ctid=" + _contentTypeID});
                TabStrip.Items.Add(new WebControls.MenuItem { Text = Resources.Definition, HRef = "~/admin/manage/content/edit.aspx?tab=definition&action=" + Request.QueryString["action"] + "&ctid=" + _contentTypeID });
                TabStrip.Items.Add(new WebControls.MenuItem { Text = Resources.SourceCode, HRef = "~/admin/manage/content/edit.aspx?tab=code&action=" + Request.QueryString["action"] + "&ctid=" + _contentTypeID });
			}
			
			// The Design tab is always added and selected; with no ctid it links with an empty
			// ctid value.
			TabStrip.Items.Add(new WebControls.MenuItem { Text = Resources.Design, HRef = "~/admin/manage/content/design.aspx?action=" + Request.QueryString["action"] + "&ctid=" + _contentTypeID, IsSelected = true});

            // Load content type
            Content contentTypeInstance;
            if(!String.IsNullOrEmpty(_contentTypeID))
            {
                contentTypeInstance = ServiceLocator.Get<Content>(_contentTypeID);
                if(contentTypeInstance != null)
                {
                    _name = contentTypeInstance.GetType().Name;
                    _namespace = contentTypeInstance.GetType().Namespace;

                    if (Request.QueryString["action"] == "form")
                    {
                        // With action=form the loaded instance must be a FormContent, or this cast
                        // throws. Its label alignment also serves as the stage CSS class.
                        _alignment = ((FormContent) contentTypeInstance).LabelAlignment;
                        _stageClass = _alignment;
                    }

                    // SingleOrDefault gives null when the type has no RenderAttribute, which
                    // leaves the display name and description null.
                    var propertyAttribute = (RenderAttribute) contentTypeInstance.GetType().GetCustomAttributes(typeof (RenderAttribute), false).SingleOrDefault();
                    if(propertyAttribute != null)
                    {
                        _displayName = propertyAttribute.Name;
                        _description = propertyAttribute.Description;
                    }

                    // Binding here runs fields_ItemDataBound once per persisted field, so the
                    // script block below sees the final count. With 3 fields the rows get ids
                    // field_1 to field_3 and the client receives "_index = 4;".
                    fields.DataSource = PersistanceHelper.GetPersistedFields(contentTypeInstance);
                    fields.DataBind();
                    
                    // Set index which is needed when adding new fields to the content type
                    ClientScript.RegisterClientScriptBlock(GetType(), "setindex", String.Format("_index = {0};", _index + 1), true);
                }
            }
            
            // Tells the client script which designer is active, using the same form/contenttype
            // split as the palette filter.
            if (Request.QueryString["action"] == "form")
                ClientScript.RegisterHiddenField("setting_formtype", "form");
            else
                ClientScript.RegisterHiddenField("setting_formtype", "contenttype");
            
            ClientScript.RegisterHiddenField("lemoon.resources.ConfirmRemoveField", Resources.ConfirmRemoveField);
            ClientScript.RegisterHiddenField("lemoon.resources.EditHtmlText", Resources.EditHtmlText);
            ClientScript.RegisterHiddenField("lemoon.htmleditorid", html.ClientID);
        }

        protected void controls_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // The item id is the field type's full name with dots replaced, so A.B.TextField
            // becomes A_B_TextField. The alt attribute carries the short type name, and the label
            // fills both the title and the inner text.
            var designField = (DesignField) e.Item.DataItem;
			var target = String.Empty;
			// The style attribute is only emitted when the field kind has an icon, whose image is
			// taken from the theme's fields folder.
			if(!String.IsNullOrEmpty(designField.Attribute.Icon))
				target = String.Format(" style=\"background-image:url({0});\"", ResolveUrl("~/admin/theme/default/img/fields/" + designField.Attribute.Icon));

            ((Literal) e.Item.FindControl("item")).Text = String.Format("<li id=\"{0}\" class=\"fieldicon\" alt=\"{1}\" title=\"{3}\"{2}><div>{3}</div></li>", designField.FieldType.FullName.Replace(".", "_"), designField.FieldType.Name, target, designField.Label);
        }

        protected void fields_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // The counter is incremented before use, so numbering starts at 1 and matches the
            // index passed to GetFieldHtml.
            _index++;
            var field = (PersistedField) e.Item.DataItem;

            // An Align of Left with LayoutCss wide gives "formLeft wide"; an empty Align leaves
            // only LayoutCss.
            var css = (String.IsNullOrEmpty(field.Align) ? "" : "form" + field.Align + " ") + field.LayoutCss;

            ((Literal) e.Item.FindControl("l")).Text = String.Format("<li id=\"field_{0}\" alt=\"{1}\" class=\"{2}\">{3}<div class=\"clearLabel\"></div></li>",
                                                                          _index, DesignHelper.GetFormField(field).GetType().Name, css, DesignHelper.GetFieldHtml(field, _index)); 

        }
    }
}
