/*
 * Wraps a TextBox as a labelled form field with a set of server-side validators: required, custom
 * (for an error set from outside), minimum length, maximum length and pattern. CreateChildControls
 * builds them all, and the properties call EnsureChildControls so they work before the tree
 * exists. OnPreRender fills the label, the width and every error message from the current Label
 * and limits. Render shows the first failing message in a fixed order. Subclasses reach the
 * protected children directly, as PasswordField and TagField do.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Lemoon.Properties;
using Sysazo.Core.Helpers;
using Sysazo.Lemoon.Model;

namespace Sysazo.Lemoon.Web.UI.WebControls
{
    [DesignField(@"<input type=""text"" class=""fieldcontrol"" disabled=""disabled"" />", DataType = DataType.Text, LayoutCss = new[] { "TextboxSmall", "TextboxMedium", "TextboxLarge" })]
    public class TextField : FormField<string>
    {
        private CustomValidator _custom;
        // Protected so subclasses can change the box, label and validators after
        // base.CreateChildControls.
        protected TextBox _field;
        protected Label _label;
        protected RequiredFieldValidator _min;
        protected RequiredFieldValidator _max;
        protected RequiredFieldValidator _required;
        protected RegularExpressionValidator _regex;

        // Returns a jQuery expression that reads the box's current value, for client script to
        // evaluate.
        public override string ClientValue
        {
            get
            {
                EnsureChildControls();
                return StringHelper.NamedFormat(@"$('#{clientid}').val()", new
                {
                    clientid = _field.ClientID
                });
            }
        }

        [Bindable(true), DefaultValue(null)]
        [DesignProperty("textbox", Action = @"$control.val($sender.val());")]
        public override string Value
        {
            get
            {
                EnsureChildControls();
                return _field.Text;
            }
            set
            {
                EnsureChildControls();
                _field.Text = value;
            }
        }

        public override string ValidationError
        {
            get
            {
                EnsureChildControls();
                return _custom.ErrorMessage;
            }
            // A non-null message enables the custom validator and marks it invalid at once. Null
            // disables it and marks it valid.
            set
            {
                EnsureChildControls();
                _custom.ErrorMessage = value;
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

        [DesignProperty("checkbox", Action = @"LemoonDesigner.SetRequiredState($sender.val() == '1');")]
        [Bindable(true), DefaultValue(false)]
        public override bool Required
        {
            get
            {
                EnsureChildControls();
                return _required.Enabled;
            }
            set
            {
                EnsureChildControls();
                _required.Enabled = value;
            }
        }

        // Text and Value both read and write the TextBox text directly.
        public override string Text
        {
            get
            {
                EnsureChildControls();
                return _field.Text;
            }
            set
            {
                EnsureChildControls();
                _field.Text = value;
            }
        }

        // Read by MinLengthValidator when validation runs, so it takes effect even if set after
        // the children are built. Zero or less turns the check off.
        public int MinLength
        {
            get;
            set;
        }

        // ReadOnly and TextMode pass straight through to the TextBox.
        public bool ReadOnly
        {
            get { EnsureChildControls(); return _field.ReadOnly; }
            set { EnsureChildControls(); _field.ReadOnly = value; }
        }

        public TextBoxMode TextMode
        {
            get { EnsureChildControls(); return _field.TextMode; }
            set { EnsureChildControls(); _field.TextMode = value; }
        }

        protected override void CreateChildControls()
        {
            this._field = new TextBox();
            this._field.ID = "f";
            this.Controls.Add(this._field);

            this._label = new Label();
            this._label.ID = "l";
            this._label.AssociatedControlID = this._field.ID;
            this.Controls.Add(this._label);

            this._required = new RequiredFieldValidator();
            this._required.ID = "r";
            _required.ControlToValidate = _field.ID;
            _required.EnableClientScript = false;
            _required.Enabled = false;
            this.Controls.Add(this._required);

            this._custom = new CustomValidator();
            this._custom.ID = "c";
            _custom.ControlToValidate = _field.ID;
            _custom.EnableClientScript = false;
            _custom.Enabled = false;
            _custom.ServerValidate += new ServerValidateEventHandler(CustomServerValidation);
            this.Controls.Add(this._custom);

            // The minimum check is always enabled, but it passes on its own when MinLength is zero
            // or less or the text is empty.
            this._min = new MinLengthValidator(this);
            this._min.ID = "min";
            this._min.ControlToValidate = _field.ID;
            this._min.EnableClientScript = false;
            this._min.Enabled = true;
            this._min.InitialValue = this.MinLength > 0 ? new string('*', this.MinLength) : null;
            this.Controls.Add(this._min);

            // Created disabled. Being protected, it takes part only when a subclass enables it.
            this._max = new RequiredFieldValidator();
            this._max.ID = "max";
            this._max.ControlToValidate = _field.ID;
            this._max.EnableClientScript = false;
            this._max.Enabled = false;
            this._max.InitialValue = _field.MaxLength < int.MaxValue ? new string('0', _field.MaxLength + 1) : null;
            this.Controls.Add(this._max);

            // Created disabled and with no expression set here, so a subclass must supply both for
            // it to run.
            this._regex = new RegularExpressionValidator();
            this._regex.ID = "regex";
            this._regex.ControlToValidate = _field.ID;
            this._regex.EnableClientScript = false;
            this._regex.Enabled = false;
            this.Controls.Add(this._regex);
        }

        // Messages are formatted at PreRender so that late changes to Label, MinLength, MaxLength
        // or the expression show up in them.
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            _label.Text = Label;
            _required.ErrorMessage = string.Format(Resources.ValidatorRequired, Label);
            _min.ErrorMessage = string.Format(Resources.ValidatorMin, Label, this.MinLength);
            _max.ErrorMessage = string.Format(Resources.ValidatorMax, Label, _field.MaxLength);
            _regex.ErrorMessage = string.Format(Resources.ValidatorRegex, Label, _regex.ValidationExpression);

            this._field.Width = this.Width;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            WriteWrapperHead(writer);
            
            this._label.RenderControl(writer);
            
            // Mono indents the line that opens a text area's text, and the indentation would post back with the text
            var indent = writer.Indent;
            writer.Indent = 0;
            this._field.RenderControl(writer);
            // Restores the caller's indent so the markup after the box keeps its nesting.
            writer.Indent = indent;

            // The info line shows one message: the first failing check among required, minimum,
            // maximum and pattern, then the custom error, else the description.
            if (!this.IsValid || !string.IsNullOrEmpty(this.Description))
            {
                writer.AddAttribute("class", "info");
                writer.RenderBeginTag("div");
                if (!this._required.IsValid)
                {
                    writer.Write(this._required.ErrorMessage);
                }
                else if (!this._min.IsValid)
                {
                    writer.Write(this._min.ErrorMessage);
                }
                else if (!this._max.IsValid)
                {
                    writer.Write(this._max.ErrorMessage);
                }
                else if (!this._regex.IsValid)
                {
                    writer.Write(this._regex.ErrorMessage);
                }
                else if (!string.IsNullOrEmpty(this.ValidationError))
                {
                    writer.Write(this.ValidationError);
                }
                else
                {
                    writer.Write(this.Description);
                }

                writer.WriteEndTag("div");
            }

            WriteWrapperFoot(writer);
        }

        protected void CustomServerValidation(object source, ServerValidateEventArgs args)
        {
            // Fails while ValidationError is non-null, which keeps an error set from outside
            // through re-validation.
            args.IsValid = this.ValidationError == null;
        }

        // Derives from RequiredFieldValidator so it fits the protected field's type, but
        // EvaluateIsValid replaces the required check entirely.
        private class MinLengthValidator : RequiredFieldValidator
        {
            private readonly TextField _owner;

            public MinLengthValidator(TextField owner)
            {
                _owner = owner;
            }

            protected override bool EvaluateIsValid()
            {
                string value = GetControlValidationValue(ControlToValidate);
                // Example with MinLength 3: "ab" fails, "abc" passes, and an empty box passes,
                // leaving emptiness to the required validator.
                return _owner.MinLength <= 0 || string.IsNullOrEmpty(value) || value.Length >= _owner.MinLength;
            }
        }
    }
}
