/*
 * Form field for a file upload that renders a label, a file input and an info line; its value is
 * the name of the posted file rather than stored text. Required is always false and its setter is
 * ignored, and Text reads as null. Only a ValidationError set from outside can mark the field
 * invalid, through a custom validator that repeats that state at server validation.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Web.UI.WebControls;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    [DesignField("<input type=\"file\" class=\"fieldcontrol\" disabled=\"disabled\" />", Area = "form", CustomDataType = "Upload", LayoutCss = new[] { "TextboxSmall", "TextboxMedium", "TextboxLarge" })]
    public class UploadField : FormField<string>
    {
        private CustomValidator _custom;
        private HtmlInputFile _field;
        private Label _label;

        public override string ClientValue
        {
            get
            {
                EnsureChildControls();
                return string.Empty;
            }
        }

        [DefaultValue(false), Bindable(true)]
        public override bool Required
        {
            // Always false and assignments are dropped, so this property can never make an upload
            // mandatory.
            get { return false; }
            set { }
        }

        public HttpPostedFile PostedFile
        {
            get
            {
                EnsureChildControls();
                return _field.PostedFile;
            }
        }

        public override string Text
        {
            get
            {
                EnsureChildControls();
                return null;
            }
            set { EnsureChildControls(); }
        }

        [DefaultValue((string)null), Bindable(true)]
        public override string Value
        {
            get
            {
                EnsureChildControls();
                var fileName = string.Empty;
                // Returns an empty string when no file was posted or the posted file has zero
                // length.
                if (PostedFile != null && PostedFile.ContentLength > 0)
                {
                    fileName = PostedFile.FileName;
                }

                return fileName;
            }
            set
            {
                EnsureChildControls();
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
                // Null clears the error by turning the validator off and marking it valid. Any
                // other value, even an empty one, turns the validator on and marks it invalid, so
                // the field renders as an error.
                if (value == null)
                {
                    _custom.Enabled = false;
                    _custom.IsValid = true;
                }
                else
                {
                    _custom.Enabled = true;
                    _custom.IsValid = false;
                }
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Important for (posted) files to be transfered!
            Page.Form.Enctype = "multipart/form-data";
        }

        protected override void CreateChildControls()
        {
            _field = new HtmlInputFile();
            _field.ID = "f";
            Controls.Add(_field);

            _label = new Label();
            _label.ID = "l";
            _label.AssociatedControlID = _field.ID;
            Controls.Add(_label);

            _custom = new CustomValidator();
            _custom.ID = "c";
            _custom.ControlToValidate = _field.ID;
            _custom.EnableClientScript = false;
            _custom.Enabled = false;
            // Validation runs on the server only; the handler keeps the field invalid for as long
            // as ValidationError is non-null.
            _custom.ServerValidate += CustomServerValidation;
            Controls.Add(_custom);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Copied this late so that a Label set at any time before rendering is shown.
            _label.Text = Label;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            WriteWrapperHead(writer);
            _label.RenderControl(writer);
            _field.RenderControl(writer);
            // Written only when the field is invalid or has a description; a validation error
            // takes the place of the description.
            if (!IsValid || !string.IsNullOrEmpty(Description))
            {
                writer.WriteBeginTag("div");
                writer.WriteAttribute("class", "info");
                writer.Write(HtmlTextWriter.TagRightChar);

                if (!string.IsNullOrEmpty(ValidationError))
                {
                    writer.Write(ValidationError);
                }
                else
                {
                    writer.Write(Description);
                }
                writer.WriteEndTag("div");
            }
            WriteWrapperFoot(writer);
        }

        protected void CustomServerValidation(object source, ServerValidateEventArgs args)
        {
            args.IsValid = ValidationError == null;
        }
    }
}
