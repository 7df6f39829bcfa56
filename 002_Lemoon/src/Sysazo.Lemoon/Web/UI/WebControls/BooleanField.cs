/*
 * Checkbox form field whose value is the checked state. Child controls are built lazily, and every
 * property calls EnsureChildControls first. Required enables a custom validator that passes only
 * when the box is checked. ValidationError drives a second custom validator: null means valid, any
 * other text means invalid. OnPreRender sets the label as the checkbox text and fills in the
 * required message. Render writes the box and at most one info line.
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
    [DesignField("<input type=\"checkbox\" class=\"fieldcontrol\" disabled=\"disabled\" />", Area = null)]
    public class BooleanField : FormField<bool>
    {
        private CheckBox _field;
        private CustomValidator _required;
        private CustomValidator _custom;

        public event EventHandler CheckedChanged;

        public override string ClientValue
        {
            get
            {
                EnsureChildControls();
                // Returns a jQuery expression, evaluated in the browser, for the rendered box's
                // checked attribute.
                return StringHelper.NamedFormat("$('#{clientid}').attr('checked')", new { clientid = _field.ClientID });
            }
        }

        [DefaultValue(false)]
        public bool AutoPostBack
        {
            get
            {
                EnsureChildControls();
                // When true, toggling the box posts back and raises CheckedChanged.
                return _field.AutoPostBack;
            }
            set
            {
                EnsureChildControls();
                _field.AutoPostBack = value;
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
                // A null message disables the custom validator and marks it valid. Any other
                // value, an empty string included, enables it and marks it invalid at once.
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

        [DesignProperty("checkbox", Action = "$control.attr('checked', $sender.val() == '1' ? true : false);")]
        [Bindable(true)]
        [DefaultValue(false)]
        public override bool Value
        {
            get
            {
                EnsureChildControls();
                return _field.Checked;
            }
            set
            {
                EnsureChildControls();
                _field.Checked = value;
            }
        }

        [Bindable(true)]
        [DefaultValue(false)]
        [DesignProperty("checkbox", Action="LemoonDesigner.SetRequiredState($sender.val() == '1');")]
        public override bool Required
        {
            get
            {
                EnsureChildControls();
                // Required is the Enabled flag of the custom required validator. That validator
                // has no ControlToValidate, so when enabled its check always runs.
                return _required.Enabled;
            }
            set
            {
                EnsureChildControls();
                _required.Enabled = value;
            }
        }

        public override string Text
        {
            get
            {
                EnsureChildControls();
                // Text is bool.ToString, so it is "True" or "False".
                return Value.ToString();
            }
            set
            {
                EnsureChildControls();
                bool tmpValue = false;
                // bool.TryParse accepts true or false in any case. Null or other text leaves
                // false, so setting Text to "yes" unchecks the box.
                bool.TryParse(value, out tmpValue);
                Value = tmpValue;
            }
        }

        protected override void CreateChildControls()
        {
            _field = new CheckBox();
            _field.ID = "f";
            _field.CheckedChanged += new System.EventHandler(OnCheckedChanged);
            Controls.Add(_field);

            // A CustomValidator is used here because a CheckBox cannot be the ControlToValidate of
            // a RequiredFieldValidator.
            _required = new CustomValidator();
            _required.ID = "r";
            _required.EnableClientScript = false;
            _required.Enabled = false;
            _required.ServerValidate += new ServerValidateEventHandler(RequiredServerValidation);
            Controls.Add(_required);

            _custom = new CustomValidator();
            _custom.ID = "c";
            _custom.EnableClientScript = false;
            _custom.Enabled = false;
            _custom.ServerValidate += new ServerValidateEventHandler(CustomServerValidation);
            Controls.Add(_custom);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            _required.ErrorMessage = string.Format(global::Sysazo.Core.Properties.Resources.Validation_Required, Label);
            _field.CssClass = "checkbox";
            // The label becomes the checkbox's own text, so no separate label control is rendered.
            _field.Text = Label;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            WriteWrapperHead(writer);
            _field.RenderControl(writer);
            if (!IsValid || !string.IsNullOrEmpty(Description))
            {
                writer.WriteBeginTag("div");
                writer.WriteAttribute("class", "info");
                writer.Write('>');
                // The required error outranks the custom error, which outranks the description.
                if (!_required.IsValid)
                {
                    writer.Write(_required.ErrorMessage);
                }
                else if(!string.IsNullOrEmpty(ValidationError))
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

        void RequiredServerValidation(object source, ServerValidateEventArgs args)
        {
            // An unchecked box fails when Required is on, even though false is a normal value
            // otherwise.
            args.IsValid = _field.Checked;
        }

        protected void CustomServerValidation(object source, ServerValidateEventArgs args)
        {
            // Passes only while ValidationError is null, matching the state the setter set.
            args.IsValid = ValidationError == null;
        }

        protected virtual void OnCheckedChanged(object sender, System.EventArgs e)
        {
            if (CheckedChanged != null)
                CheckedChanged(this, e);
        }
    }
}
