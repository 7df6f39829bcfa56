/*
 * Wraps a RadioButtonList as a labelled form field, with a required-field validator and a custom
 * validator that carries an error set from outside. CreateChildControls builds the list, the label
 * and both validators, and each property calls EnsureChildControls first so it works before the
 * control tree exists. Text, Value and SelectedValue all read and write the same selected value.
 * OnPreRender copies Label and Width onto the children. Render lays them out in a div whose class
 * reflects the required and error state, followed by an info line.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Sysazo.Core.Helpers;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Web.UI.WebControls;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    public class RadioField : FormField<string>
    {
        private CustomValidator _custom;
        private RadioButtonList _field;
        private Label _label;
        private RequiredFieldValidator _required;

        /// <summary>
        /// Returns a jQuery expression, not a value: it reads the value of the checked radio input
        /// inside the list's element, for client script to evaluate. With nothing checked, .val()
        /// on the empty match gives undefined.
        /// </summary>
        public override string ClientValue
        {
            get
            {
                EnsureChildControls();
                return StringHelper.NamedFormat("$('#{clientid} input:checked').val()", new
                {
                    clientid = _field.ClientID
                });
            }
        }

        [DefaultValue(false)]
        public bool AutoPostBack
        {
            get
            {
                EnsureChildControls();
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
            // A non-null message enables the custom validator and marks it invalid at once, so the
            // message shows without another validation pass. Null disables it and resets it to
            // valid.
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

        [Bindable(true)]
        [DefaultValue(false)]
        public override bool Required
        {
            get
            {
                EnsureChildControls();
                return _required.Enabled;
            }
            // Only switches the required validator on or off. Its message is built in OnPreRender
            // from the current Label.
            set
            {
                EnsureChildControls();
                _required.Enabled = value;
            }
        }

        [DefaultValue(0)]
        public int SelectedIndex
        {
            get
            {
                EnsureChildControls();
                return _field.SelectedIndex;
            }
            set
            {
                EnsureChildControls();
                _field.SelectedIndex = value;
            }
        }

        [DefaultValue(null)]
        public ListItem SelectedItem
        {
            get
            {
                EnsureChildControls();
                return _field.SelectedItem;
            }
        }

        [DefaultValue("")]
        public string SelectedValue
        {
            get
            {
                EnsureChildControls();
                return _field.SelectedValue;
            }
            set
            {
                EnsureChildControls();
                _field.SelectedValue = value;
            }
        }

        /// <summary>
        /// Text and Value both map to SelectedValue, so writing either one selects the list item
        /// with that value.
        /// </summary>
        public override string Text
        {
            get
            {
                EnsureChildControls();
                return this.SelectedValue;
            }
            set
            {
                EnsureChildControls();
                this.SelectedValue = value;
            }
        }

        public override string Value
        {
            get
            {
                return Text;
            }
            set
            {
                Text = value;
            }
        }

        public event EventHandler SelectedIndexChanged;

        /// <summary>
        /// Reads the raw posted value under the list's UniqueID, bypassing the list's own state. It
        /// is null when the request carried nothing under that name, which happens when no radio
        /// was checked, because unchecked radios post nothing.
        /// </summary>
        public string FormValue
        {
            get
            {
                return HttpContext.Current.Request.Form[_field.UniqueID];
            }
        }

        public object DataSource
        {
            get
            {
                EnsureChildControls();
                return _field.DataSource;
            }
            set
            {
                EnsureChildControls();
                _field.DataSource = value;
            }
        }

        public string DataTextField
        {
            get
            {
                EnsureChildControls();
                return _field.DataTextField;
            }
            set
            {
                EnsureChildControls();
                _field.DataTextField = value;
            }
        }

        public string DataValueField
        {
            get
            {
                EnsureChildControls();
                return _field.DataValueField;
            }
            set
            {
                EnsureChildControls();
                _field.DataValueField = value;
            }
        }

        public ListItemCollection Items
        {
            get
            {
                EnsureChildControls();
                return _field.Items;
            }
        }

        /// <summary>
        /// Binds only the inner list, using the DataSource, DataTextField and DataValueField
        /// forwarded above.
        /// </summary>
        public override void DataBind()
        {
            EnsureChildControls();
            _field.DataBind();
        }

        protected override void CreateChildControls()
        {
            this._field = new RadioButtonList();
            this._field.ID = "f";
            // The inner list's event is relayed through OnSelectedIndexChanged, so handlers see
            // this field as the sender.
            this._field.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
            _field.RepeatDirection = RepeatDirection.Vertical;
            _field.RepeatLayout = RepeatLayout.Flow;
            this.Controls.Add(this._field);

            this._label = new Label();
            this._label.ID = "l";
            // Sets the label's for attribute to the list, so the label targets it.
            this._label.AssociatedControlID = this._field.ID;
            this.Controls.Add(this._label);

            this._required = new RequiredFieldValidator();
            this._required.ID = "r";
            _required.ControlToValidate = _field.ID;
            // Validators run on the server only. The required check starts off, and setting
            // Required turns it on.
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
        }

        /// <summary>
        /// This runs at PreRender so that Label and Width values set late in the lifecycle still
        /// reach the children.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            this._label.Text = this.Label;
            this._required.ErrorMessage =
                String.Format(Resources.ValidatorRequired, this.Label);
            this._field.Width = this.Width;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Example: Required true with IsValid false gives class "field required error";
            // neither condition gives just "field".
            writer.AddAttribute("class", "field" + (this.Required ? " required" : string.Empty) + (!this.IsValid ? " error" : string.Empty));
            writer.RenderBeginTag("div");

            this._label.RenderControl(writer);

            writer.AddAttribute("class", "group");
            writer.RenderBeginTag("div");
            this._field.RenderControl(writer);
            writer.WriteEndTag("div");

            // The info line shows one message, in priority order: the required error, then the
            // custom ValidationError, else the description.
            if (!this.IsValid || !string.IsNullOrEmpty(this.Description))
            {
                writer.AddAttribute("class", "info");
                writer.RenderBeginTag("div");
                if (!this._required.IsValid)
                {
                    writer.Write(this._required.ErrorMessage);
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

            writer.WriteEndTag("div");
        }

        /// <summary>
        /// Raises SelectedIndexChanged only when at least one handler is attached.
        /// </summary>
        protected virtual void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (SelectedIndexChanged != null)
            {
                SelectedIndexChanged(this, e);
            }
        }

        protected void CustomServerValidation(object source, ServerValidateEventArgs args)
        {
            // Fails for as long as ValidationError is non-null, so re-validating keeps an error
            // that was set from outside.
            args.IsValid = this.ValidationError == null;
        }
    }
}
