/*
 * Form field that lets an editor choose a form content type from a drop-down list. Child controls
 * are built lazily, and every property calls EnsureChildControls first, so it can be read or set
 * before the tree exists. The list holds an empty-valued prompt followed by each enabled,
 * non-abstract content type assignable to FormContent. Required toggles a required validator, and
 * ValidationError toggles a custom validator. OnPreRender copies the label, width and required
 * message onto the children. Render writes them inside the wrapper with at most one info line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Core.Helpers;
using Sysazo.Lemoon.Modules.FormModule;
using Sysazo.Lemoon.Services;

using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Web.UI.WebControls;
using Sysazo.Lemoon.Properties;
using Sysazo.Core.Services;
using Sysazo.Core.Model;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    [DesignField("<select size=\"1\" class=\"fieldcontrol\" disabled=\"disabled\"></select>", Area = null, CustomDataType = "FormPicker", LayoutCss = new string[] { "SelectSmall", "SelectMedium", "SelectLarge" })]
    public class FormPickerField : FormField<string>
    {
        private CustomValidator _custom;
        private DropDownList _field;
        private Label _label;
        private RequiredFieldValidator _required;

        // Raised after the inner list's own SelectedIndexChanged, with this field as the sender.
        public event EventHandler SelectedIndexChanged;

        public override string ClientValue
        {
            get
            {
                EnsureChildControls();
                // Returns a jQuery expression that reads the select's value in the browser, not
                // the value itself.
                return StringHelper.NamedFormat("$('#{clientid}').val()", new { clientid = _field.ClientID });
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
                // value, an empty string included, enables it and marks it invalid at once, so the
                // field reports invalid even before validation runs.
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
        [DesignProperty("checkbox", Action="LemoonDesigner.SetRequiredState($sender.val() == '1');")]
        public override bool Required
        {
            get
            {
                EnsureChildControls();
                // Required has no storage of its own; it is the required validator's Enabled flag.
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
            // Text and Value are the same string: the selected content type ID.
            get { return Value; }
            set { Value = value; }
        }

        [DesignProperty("textbox", Action="$control.width($sender.val());")]
        public override Unit Width
        {
            get { return base.Width; }
            set
            {
                base.Width = value;
            }
        }

        public override string Value
        {
            get { 
                EnsureChildControls();
                // This is an empty string while the prompt entry is selected.
                return _field.SelectedValue;
            }
            set
            {
                EnsureChildControls();
                // Setting an ID that is not among the list items makes the DropDownList throw.
                _field.SelectedValue = value;
            }
        }

        protected override void CreateChildControls()
        {
            _field = new DropDownList(); 
            _field.ID = "f";
            _field.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
            Controls.Add(_field);
            
            _label = new Label();
            _label.ID = "l";
            _label.AssociatedControlID = _field.ID;
            Controls.Add(_label);

            ContentTypeService contentTypeService = ServiceLocator.Get<ContentTypeService>();
            // Only concrete, enabled types deriving from FormContent are kept. The item text is
            // the display name, or the name when that is null or empty, and the item value is the
            // extension ID. A returned type that is not an Extension makes the cast throw.
            List<ListItem> seletableFormTypes = contentTypeService.GetAllInternal().Where(x => !x.IsAbstract && typeof(FormContent).IsAssignableFrom(x.Type) && ((Extension)x).IsEnabled).ToList().ConvertAll<ListItem>(x => new ListItem(string.IsNullOrEmpty(((Extension)x).DisplayName) ? ((Extension)x).Name : ((Extension)x).DisplayName, ((Extension)x).ID));
            // The prompt goes first with an empty value, so the required validator fails while the
            // prompt is selected.
            seletableFormTypes.Insert(0, new ListItem(Resources.FormHolder_SelectForm, ""));
            _field.Items.AddRange(seletableFormTypes.ToArray());

            _required = new RequiredFieldValidator();
            _required.ID = "r";
            _required.ControlToValidate = _field.ID;
            // Both validators have client script turned off, so they are checked only by server
            // validation on postback.
            _required.EnableClientScript = false;
            _required.Enabled = false;
            Controls.Add(_required);

            _custom = new CustomValidator();
            _custom.ID = "c";
            _custom.ControlToValidate = _field.ID;
            _custom.EnableClientScript = false;
            _custom.Enabled = false;
            _custom.ServerValidate += new ServerValidateEventHandler(CustomServerValidation);
            Controls.Add(_custom);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // These are copied at pre-render rather than in the setters, so values assigned any
            // time before rendering still take effect.
            _label.Text = Label;
            _field.Width = Width;
            _required.ErrorMessage = string.Format(global::Sysazo.Core.Properties.Resources.Validation_Required, Label);
            
        }

        protected override void Render(HtmlTextWriter writer)
        {
            WriteWrapperHead(writer);
            _label.RenderControl(writer);
            _field.RenderControl(writer);
            // The info block appears when the field is not valid or a description exists. The
            // required error outranks the custom error, which outranks the description.
            if (!IsValid || !string.IsNullOrEmpty(Description))
            {
                writer.AddAttribute("class", "info");
                writer.RenderBeginTag("div");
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

        protected void CustomServerValidation(Object source, ServerValidateEventArgs args)
        {
            // Passes only while ValidationError is null, which keeps page validation consistent
            // with the state the setter chose.
            args.IsValid = ValidationError == null;
        }

        [DefaultValue(false)]
        public bool AutoPostBack
        {
            get
            {
                EnsureChildControls();
                // Delegates to the inner list, so when this is true a change posts back and raises
                // SelectedIndexChanged.
                return _field.AutoPostBack;
            }
            set
            {
                EnsureChildControls();
                _field.AutoPostBack = value;
            }
        }       

        protected virtual void OnSelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (SelectedIndexChanged != null)
                SelectedIndexChanged(this, e);
        }
    }
}
