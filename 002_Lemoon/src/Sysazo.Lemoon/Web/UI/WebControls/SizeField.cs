/*
 * Form field for a width and height typed into two text boxes and exposed as a two-element
 * nullable int array. Each box has a CompareValidator that only checks for an integer, and a
 * custom validator mirrors ValidationError. Required is always false. Text converts the whole
 * array through PersistanceHelper. Render writes the label, the width box, an "x" separator and
 * the height box, then at most one info line.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

using Sysazo.Core.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;

namespace Sysazo.Lemoon.Web.UI.WebControls
{
    public class SizeField : FormField<int?[]>
    {
        protected Label label;
        protected TextBox widthField;
        protected TextBox heightField;

        protected CustomValidator custom;
        protected CompareValidator widthValidator;
        protected CompareValidator heightValidator;

        public override string ClientValue
        {
            get
            {
                EnsureChildControls();
                // Joins the raw box values with "x" in the browser; 800 and 600 give "800x600",
                // and two empty boxes give "x".
                return string.Format("$('#{0}').val() + 'x' + $('#{1}').val()", widthField.ClientID, heightField.ClientID);
            }
        }

        public override int?[] Value
        {
            get
            {
                EnsureChildControls();
                int tmp;
                // Blank or non-integer text becomes null in its slot, and the result always has
                // two elements. Width "800" with height "abc" gives {800, null}.
                return new[] { int.TryParse(widthField.Text, out tmp) ? (int?)tmp : null, int.TryParse(heightField.Text, out tmp) ? (int?)tmp : null };
            }
            set
            {
                EnsureChildControls();
                // A null or empty array clears both boxes.
                if (value == null || value.Length == 0)
                {
                    widthField.Text = null;
                    heightField.Text = null;
                }
                else
                {
                    // A one-element array sets only the width and leaves the height as it was.
                    // Elements past the second are ignored.
                    if (value.Length == 1)
                        widthField.Text = PersistanceHelper.ConvertToString(value[0]);
                    else if (value.Length >= 2)
                    {
                        widthField.Text = PersistanceHelper.ConvertToString(value[0]);
                        heightField.Text = PersistanceHelper.ConvertToString(value[1]);
                    }
                }
            }
        }

        public override string ValidationError
        {
            get
            {
                EnsureChildControls();
                return custom.ErrorMessage;
            }
            set
            {
                EnsureChildControls();
                // A null message disables the custom validator and marks it valid. Any other
                // value, an empty string included, enables it and marks it invalid.
                custom.ErrorMessage = value;
                if (value == null)
                {
                    custom.Enabled = false;
                    custom.IsValid = true;
                }
                else
                {
                    custom.Enabled = true;
                    custom.IsValid = false;
                }
            }
        }

        public override bool Required
        {
            get
            {
                // Fixed at false, and the setter discards its value, so markup or the designer
                // cannot make this field required.
                return false;
            }
            set
            {
            }
        }

        public override string Text
        {
            get { return PersistanceHelper.ConvertToString(Value); }
            // Text goes through the whole array, so a width with no height converts a pair whose
            // second element is null.
            set { Value = PersistanceHelper.ConvertFromString<int?[]>(value); }
        }

        protected override void CreateChildControls()
        {
            widthField = new TextBox();
            widthField.ID = "w";
            Controls.Add(widthField);

            heightField = new TextBox();
            heightField.ID = "h";
            Controls.Add(heightField);

            label = new Label();
            label.ID = "l";
            // The label is tied to the width box only.
            label.AssociatedControlID = widthField.ID;
            Controls.Add(label);

            widthValidator = new CompareValidator();
            widthValidator.ID = "wv";
            widthValidator.ControlToValidate = widthField.ID;
            widthValidator.Type = ValidationDataType.Integer;
            // DataTypeCheck tests only that the text is an integer. No range is enforced, so
            // negative numbers pass, and an empty box is not flagged.
            widthValidator.Operator = ValidationCompareOperator.DataTypeCheck;
            widthValidator.EnableClientScript = false;
            widthValidator.EnableViewState = false;
            Controls.Add(widthValidator);


            heightValidator = new CompareValidator();
            heightValidator.ID = "hv";
            heightValidator.ControlToValidate = heightField.ID;
            heightValidator.Type = ValidationDataType.Integer;
            heightValidator.Operator = ValidationCompareOperator.DataTypeCheck;
            heightValidator.EnableClientScript = false;
            heightValidator.EnableViewState = false;
            Controls.Add(heightValidator);

            custom = new CustomValidator();
            custom.ID = "cv";
            custom.ControlToValidate = widthField.ID;
            custom.EnableClientScript = false;
            custom.Enabled = false;
            custom.ServerValidate += new ServerValidateEventHandler(CustomServerValidation);
            Controls.Add(custom);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            label.Text = Label;
            widthField.CssClass = "size";
            heightField.CssClass = "size";
            // Only the width validator gets a message, and Render reuses it when either box fails.
            widthValidator.ErrorMessage = string.Format(Resources.Validation_Size, Label);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            WriteWrapperHead(writer);
            label.RenderControl(writer);
            widthField.RenderControl(writer);
            writer.Write("<span class=\"separator\">x</span>");
            heightField.RenderControl(writer);
            if (!IsValid || !string.IsNullOrEmpty(Description))
            {
                writer.WriteBeginTag("div");
                writer.WriteAttribute("class", "info");
                writer.Write('>');
                // A failure of either integer check shows the width validator's message. It
                // outranks the custom error, which outranks the description.
                if (!widthValidator.IsValid || !heightValidator.IsValid)
                {
                    writer.Write(widthValidator.ErrorMessage);
                }
                else if (!string.IsNullOrEmpty(ValidationError))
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

        protected void CustomServerValidation(Object source, ServerValidateEventArgs args)
        {
            // Passes only while ValidationError is null, matching the state the setter set.
            args.IsValid = ValidationError == null;
        }
    }
}
