/*
 * Edits a ContentRef through its child controls. A read-only text box shows the title of the pick,
 * and a hidden field holds its key. A label and two validators complete the set; the validators
 * run only on the server, one for an error set from outside and one for Required. Value, Text and
 * ContentID all derive from the hidden field's key. PreRender fills the shown title and the
 * required message. Render chooses the picker kind from Pickers and writes the CSS classes, the
 * open-picker and clear-picker icons, the hidden field and an info line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Core;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.WebControls;
using HiddenField = System.Web.UI.WebControls.HiddenField;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    /// <summary>
    /// A content field, allowing the user to pick one content, folder or file (or a site root when folders are picked)
    /// in the picker popup; the picked key ("id/languageid") is kept in a hidden field.
    /// </summary>
    [DesignField("<span class=\"icon-32 selector content\"></span>", Area = "contenttype", CustomDataType = "Page")]
    public class ContentField : FormField<ContentRef>
    {
        private TextBox _text;
        private HiddenField _value;
        private Label _label;
        private CustomValidator _custom;
        private CustomValidator _required;

        public ContentField()
        {
            // Every kind is pickable unless a caller narrows the flags.
            Pickers = ContentSection.Content | ContentSection.Folders | ContentSection.Files;
        }

        #region Properties

        public override string ClientValue
        {
            get
            {
                EnsureChildControls();
                // Client script reads the key from the hidden field, not the shown title.
                return string.Format("$('#{0}').val()", _value.ClientID);
            }
        }

        /// <summary>
        /// The type of resources to let the editor pick.
        /// </summary>
        public virtual ContentSection Pickers { get; set; }

        [Bindable(true)]
        [DefaultValue(null)]
        public override ContentRef Value
        {
            get
            {
                EnsureChildControls();
                // Each read builds a new ContentRef from the key; an empty hidden field gives
                // null.
                return string.IsNullOrEmpty(_value.Value) ? null : new ContentRef { Key = _value.Value };
            }
            set
            {
                EnsureChildControls();
                // Null clears the key.
                _value.Value = value != null ? value.Key : null;
            }
        }

        /// <summary>
        /// The ID of the picked content, null when nothing (or a site root) is picked.
        /// </summary>
        public int? ContentID
        {
            get { return Value != null ? Value.ID : null; }
        }

        [DefaultValue(false)]
        [DesignProperty("checkbox", Action = "LemoonDesigner.SetRequiredState($sender.val() == '1');")]
        [Bindable(true)]
        public override bool Required
        {
            get
            {
                EnsureChildControls();
                // Required lives in the validator's Enabled flag, so a disabled validator skips
                // the empty check.
                return _required.Enabled;
            }
            set
            {
                EnsureChildControls();
                _required.Enabled = value;
            }
        }

        public override string ValidationError
        {
            get
            {
                EnsureChildControls();
                return _custom.ErrorMessage;
            }
            set
            {
                EnsureChildControls();
                _custom.ErrorMessage = value;
                // A message enables the validator and marks the field invalid at once; null
                // disables it and marks it valid. The ServerValidate handler repeats the same test
                // when the page validates.
                _custom.Enabled = value != null;
                _custom.IsValid = value == null;
            }
        }

        public override string Text
        {
            get
            {
                EnsureChildControls();
                // Text is the raw key, with no check that it names content.
                return _value.Value;
            }
            set
            {
                EnsureChildControls();
                _value.Value = value;
            }
        }

        #endregion

        #region Methods

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The guard makes many fields on one page include the picker script once.
            if (!Page.ClientScript.IsClientScriptIncludeRegistered("lemoon.picker"))
                Page.ClientScript.RegisterClientScriptInclude("lemoon.picker", ResolveUrl("~/admin/js/lemoon.picker.js"));
        }

        protected override void CreateChildControls()
        {
            _text = new TextBox();
            _text.ID = "v";
            // Only shows the title; OnPreRender sets its text from Value.
            _text.ReadOnly = true;
            Controls.Add(_text);

            _label = new Label();
            _label.ID = "l";
            _label.AssociatedControlID = _text.ID;
            Controls.Add(_label);

            _value = new HiddenField();
            _value.ID = "h";
            Controls.Add(_value);

            _custom = new CustomValidator();
            _custom.ID = "c";
            // Client script is off for both validators, so they only run on the server.
            _custom.EnableClientScript = false;
            _custom.Enabled = false;
            _custom.ServerValidate += (source, args) => args.IsValid = ValidationError == null;
            Controls.Add(_custom);

            _required = new CustomValidator();
            _required.ID = "r";
            _required.EnableClientScript = false;
            _required.Enabled = false;
            // Required means a non-empty key, whatever it points to.
            _required.ServerValidate += (source, args) => args.IsValid = !string.IsNullOrEmpty(_value.Value);
            Controls.Add(_required);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            _label.Text = Label;
            // Set here so the message carries the final Label.
            _required.ErrorMessage = string.Format(Resources.ValidatorRequired, Label);

            // show the title of the picked content, or of the site when a site root is picked
            var value = Value;
            // A picked item shows its menu title, and a key with only a language ID shows that
            // site's title. With no pick, the text stays as it is.
            if (value != null && value.Value != null)
                _text.Text = ContentHelper.MenuTitle(value.Value);
            else if (value != null && value.LanguageID != null)
                _text.Text = ServiceLocator.Get<SiteService>().Get((int)value.LanguageID).Title;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            string picker = "content";
            // Content among the flags gives "content"; otherwise Folders gives "folder" and Files
            // alone gives "file", so Folders | Files gives "folder".
            if ((Pickers & ContentSection.Content) != ContentSection.Content)
                picker = (Pickers & ContentSection.Folders) == ContentSection.Folders ? "folder" : "file";

            var classes = new List<string> { "field", "picker", picker };
            // Adds the site class because site roots are picked along with folders.
            if ((Pickers & ContentSection.Folders) == ContentSection.Folders)
                classes.Add("site");
            if (Required)
                classes.Add("required");
            if (!IsValid)
                classes.Add("error");

            // A required field with all three pickers gets "field picker content site required".
            writer.AddAttribute("class", CollectionHelper.Join(classes, " ", x => x));
            writer.RenderBeginTag("div");

            _label.RenderControl(writer);
            _text.CssClass = "open-picker " + picker;
            _text.RenderControl(writer);

            // The tag is opened by hand and closed with '>' so the attribute goes straight into
            // it.
            writer.WriteBeginTag("div");
            writer.WriteAttribute("class", "picker-icons");
            writer.Write('>');

            if ((Pickers & ContentSection.Content) == ContentSection.Content)
                WriteIcon(writer, "icon-12 content open-picker", Resources.ClickToSelect);
            if ((Pickers & ContentSection.Folders) == ContentSection.Folders)
                WriteIcon(writer, "icon-12 folder open-picker", Resources.ClickToSelect);
            if ((Pickers & ContentSection.Files) == ContentSection.Files)
                WriteIcon(writer, "icon-12 file open-picker", Resources.ClickToSelect);
            // The clear icon is written for every picker kind.
            WriteIcon(writer, "icon-12 delete clear-picker", Resources.Clear);

            writer.WriteEndTag("div");

            _value.RenderControl(writer);

            // The required error wins over the custom error, which wins over the description.
            if (!IsValid || !string.IsNullOrEmpty(Description))
            {
                writer.AddAttribute("class", "info");
                writer.RenderBeginTag("div");
                if (!_required.IsValid)
                    writer.Write(_required.ErrorMessage);
                else if (!string.IsNullOrEmpty(ValidationError))
                    writer.Write(ValidationError);
                else
                    writer.Write(Description);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }

        /// <summary>
        /// Writes an empty span that carries only its class and title.
        /// </summary>
        private static void WriteIcon(HtmlTextWriter writer, string css, string title)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, css);
            writer.AddAttribute(HtmlTextWriterAttribute.Title, title);
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.RenderEndTag();
        }

        #endregion
    }
}
