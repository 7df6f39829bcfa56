/*
 * A numeric form field that holds a nullable double. It combines a TextBox and a label with
 * validators for required input, number format, an optional minimum, an optional maximum, and a
 * custom error set through ValidationError. Value parses the text box on every read and writes
 * numbers back as text. MinValue and MaxValue switch their compare validators on or off.
 * OnPreRender builds the error messages from Label and the limits. Render shows the first failing
 * check, or else the description. All validation runs server-side.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Core.Helpers;
using Sysazo.Core.Properties;
using Sysazo.Lemoon.Model;

namespace Sysazo.Lemoon.Web.UI.WebControls
{
    /// <summary>
    /// The designer shows a disabled text input, and three text box sizes are offered as layout
    /// classes.
    /// </summary>
    [DesignField("<input type=\"text\" class=\"fieldcontrol\" disabled=\"disabled\" />",
        LayoutCss = new[]{ "TextboxSmall", "TextboxMedium", "TextboxLarge"}
        )]
    public class DecimalField : FormField<double?>
    {
        // Created in CreateChildControls and null before it, so every accessor calls
        // EnsureChildControls first.
        protected RequiredFieldValidator required;
        protected TextBox field;
        protected Label label;
        protected CustomValidator custom;
        protected CompareValidator datatype;
        protected CompareValidator min;
        protected CompareValidator max;

        #region IField Members

        public override string ClientValue
        {
            get
            {
                EnsureChildControls();
                // Returns a jQuery expression, not the value: a client id "x_f" gives
                // "$('#x_f').val()", which the browser reads as raw text.
                return string.Format("$('#{0}').val()", field.ClientID);
            }
        }

        [DefaultValue(null)]
        [Bindable(true)]
        [DesignProperty("textbox", Action = "$control.val($sender.val());")]
        public override double? Value
        {
            get
            {
                EnsureChildControls();
                double result;
                // Parses with the current culture on every read. Text that does not parse,
                // including empty text, gives null instead of throwing: "abc" gives null, and
                // "2.5" gives 2.5 where "." is the decimal separator.
                if (!Double.TryParse(field.Text, out result)) return null;
                return result;
            }
            set
            {
                EnsureChildControls();
                // Null writes an empty string, so a required field then fails as missing.
                field.Text = !value.HasValue ? "" : value.ToString();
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
                custom.ErrorMessage = value;
                // A non-null message enables the custom validator and fails it at once; null
                // disables and resets it. CustomServerValidation gives the same verdict when the
                // page validates.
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

        [DesignProperty("checkbox", Action = "LemoonDesigner.SetRequiredState($sender.val() == '1');")]
        [DefaultValue(false)]
        [Bindable(true)]
        public override bool Required
        {
            get
            {
                EnsureChildControls();
                return required.Enabled;
            }
            set
            {
                EnsureChildControls();
                required.Enabled = value;
            }
        }

        #endregion

        #region ITextControl Members

        // Text is the raw content of the box, so it can hold input that Value would read as null.
        public override string Text
        {
            get
            {
                EnsureChildControls();
                return field.Text;
            }
            set
            {
                EnsureChildControls();
                field.Text = value;
            }
        }

        #endregion

        #region Collection properties

        [DefaultValue(null)]
        [Bindable(true)]
        public double? MinValue
        {
            get
            {
                EnsureChildControls();
                // ValueToCompare starts as "0", so only Enabled tells "no limit" apart from a
                // limit of 0. A stored value that fails to parse also reads as null.
                if (!min.Enabled) return null;
                double result;
                if (!Double.TryParse(min.ValueToCompare, out result)) return null;
                return result;
            }
            set
            {
                EnsureChildControls();
                if (value == null)
                {
                    min.Enabled = false;
                }
                else
                {
                    // The limit is stored as text, e.g. 1.5 becomes "1.5" in the current culture,
                    // and the compare validator parses it back as a Double.
                    min.ValueToCompare = value.ToString();
                    min.Enabled = true;
                }
            }
        }
        [DefaultValue(null)]
        [Bindable(true)]
        public double? MaxValue
        {
            get
            {
                EnsureChildControls();
                if (!max.Enabled) return null;
                double result;
                if (!Double.TryParse(max.ValueToCompare, out result)) return null;
                return result;
            }
            set
            {
                EnsureChildControls();
                if (value == null)
                {
                    max.Enabled = false;
                }
                else
                {
                    max.ValueToCompare = value.ToString();
                    max.Enabled = true;
                }
            }
        }

        #endregion

        #region Events

        protected override void CreateChildControls()
        {
            // The text box comes first because the label and all the validators point at its ID
            // "f".
            field = new TextBox { ID = "f" };
            Controls.Add(field);

            label = new Label
            {
                ID = "l",
                AssociatedControlID = field.ID
            };

            Controls.Add(label);

            required = new RequiredFieldValidator
            {
                ID = "r",
                ControlToValidate = field.ID,
                EnableClientScript = false,
                Enabled = false
            };

            Controls.Add(required);

            custom = new CustomValidator
            {
                ID = "c",
                ControlToValidate = field.ID,
                EnableClientScript = false,
                Enabled = false
            };
            custom.ServerValidate += CustomServerValidation;
            Controls.Add(custom);

            // This is the only validator enabled from the start. Any non-empty text that is not a
            // number fails it, while empty text passes and is left to the required validator. View
            // state is off, and its message is set again at each pre-render.
            datatype = new CompareValidator
            {
                ID = "d",
                ControlToValidate = field.ID,
                Type = ValidationDataType.Double,
                Operator = ValidationCompareOperator.DataTypeCheck,
                EnableClientScript = false,
                EnableViewState = false
            };
            Controls.Add(datatype);

            // Min and max compare inclusively, as doubles, against ValueToCompare, and stay off
            // until MinValue or MaxValue turns them on.
            min = new CompareValidator
            {
                ID = "min",
                ControlToValidate = field.ID,
                Type = ValidationDataType.Double,
                Operator = ValidationCompareOperator.GreaterThanEqual,
                ValueToCompare = "0",
                EnableClientScript = false,
                Enabled = false
            };
            Controls.Add(min);
            max = new CompareValidator
            {
                ID = "max",
                ControlToValidate = field.ID,
                Type = ValidationDataType.Double,
                Operator = ValidationCompareOperator.LessThanEqual,
                ValueToCompare = "0",
                EnableClientScript = false,
                Enabled = false
            };
            Controls.Add(max);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            label.Text = Label;
            required.ErrorMessage = string.Format(Resources.Validation_Required, Label);
            datatype.ErrorMessage = string.Format(Resources.Validation_Decimal, Label);
            // && binds tighter than ||, so when one limit fails and the other is also set, both
            // validators get the range message. With MinValue 1, MaxValue 10 and input 12, max
            // fails while min is enabled, so the range text is used. With only MaxValue 10, the
            // same input gets the maximum message.
            if (!min.IsValid && max.Enabled || !max.IsValid && min.Enabled)
                min.ErrorMessage = max.ErrorMessage =
                    string.Format(Resources.Validation_Range, Label, MinValue, MaxValue);
            else if (!min.IsValid)
                min.ErrorMessage = string.Format(Resources.Validation_MinValue, Label, MinValue);
            else if (!max.IsValid)
                max.ErrorMessage = string.Format(Resources.Validation_MaxValue, Label, MaxValue);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            WriteWrapperHead(writer);
            label.RenderControl(writer);
            field.RenderControl(writer);
            // Shows one message, in this priority: required, number format, range, minimum,
            // maximum, ValidationError, then Description. The range branch writes
            // min.ErrorMessage, which OnPreRender filled with the same range text as max.
            if (!IsValid || !string.IsNullOrEmpty(Description))
            {
                writer.WriteBeginTag("div");
                writer.WriteAttribute("class", "info");
                writer.Write('>');
                if (!required.IsValid)
                    writer.Write(required.ErrorMessage);
                else if (!datatype.IsValid)
                    writer.Write(datatype.ErrorMessage);
                else if (!min.IsValid && max.Enabled || !max.IsValid && min.Enabled)
                    writer.Write(min.ErrorMessage);
                else if (!min.IsValid)
                    writer.Write(min.ErrorMessage);
                else if (!max.IsValid)
                    writer.Write(max.ErrorMessage);
                else if (!string.IsNullOrEmpty(ValidationError))
                    writer.Write(ValidationError);
                else
                    writer.Write(Description);

                writer.WriteEndTag("div");
            }
            WriteWrapperFoot(writer);
        }

        // The custom check passes only while ValidationError is null.
        protected void CustomServerValidation(object source, ServerValidateEventArgs args)
        {
            args.IsValid = (ValidationError == null);
        }
        #endregion
    }
}
