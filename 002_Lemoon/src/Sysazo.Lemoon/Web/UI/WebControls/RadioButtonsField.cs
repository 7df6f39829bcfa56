/*
 * A generic single-choice field that shows a RadioButtonList and converts between the list's
 * string values and T with PersistanceHelper. Items fills the list, Value reads or selects one
 * entry, and Text round-trips Value as a string, so Items must be set before a non-empty Value can
 * match an entry. Required and custom validators check on the server only. OnPreRender copies
 * Label and Width to the children, and Render writes the label, the list inside a group div and
 * one info message. Selection changes in the inner list are re-raised as SelectedIndexChanged,
 * with this field as sender.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Lemoon.Model;
using Sysazo.Core.Helpers;
using Sysazo.Core.Properties;

namespace Sysazo.Lemoon.Web.UI.WebControls
{
    public abstract class RadioButtonsField<T> : FormField<T>, IListField<T>
    {
        private CustomValidator _custom;
        private RadioButtonList _field;
        private Label _label;
        private RequiredFieldValidator _required;

        public event EventHandler SelectedIndexChanged;

        public override string ClientValue
        {
            get
            {
                this.EnsureChildControls();
                // A jQuery expression for the value of the checked radio inside the list's
                // element. It yields undefined when none is checked.
                return StringHelper.NamedFormat("$('#{clientid} input:checked').val()",
                    new { clientid = _field.ClientID });
            }
        }

        public override string ValidationError
        {
            get { this.EnsureChildControls(); return _custom.ErrorMessage; }
            set
            {
                // Null disables the custom validator and clears its failure. Any other value
                // enables it and marks it failed immediately, before page validation runs.
                this.EnsureChildControls();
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
        [DesignProperty("checkbox",
            Action = "LemoonDesigner.SetRequiredState($sender.val() == '1');")]
        [DefaultValue(false), Bindable(true)]
        public override bool Required
        {
            // Required is the enabled state of the required validator, which runs on the server
            // only.
            get { this.EnsureChildControls(); return _required.Enabled; }
            set { this.EnsureChildControls(); _required.Enabled = value; }
        }

        public override string Text
        {
            // Text goes through Value, so it is the converted selection, not raw input.
            get { return PersistanceHelper.ConvertToString(this.Value); }
            set { this.Value = PersistanceHelper.ConvertFromString<T>(value); }
        }

        public RepeatDirection RepeatDirection
        {
            // Passes through to the inner list, which CreateChildControls sets to vertical.
            get { this.EnsureChildControls(); return _field.RepeatDirection; }
            set { this.EnsureChildControls(); _field.RepeatDirection = value; }
        }

        /// <summary>
        /// Designer preview: decodes the sender's value into an item array, then replaces the
        /// preview with one radio and label per item, checked unless that item's Selected is '0'.
        /// </summary>
        [DesignProperty("select",
            Action = "\r\n" +
            "var encoded = $.toJSON(unescape($sender.val())); \r\n" +
            "var items = eval('(' + $.evalJSON(encoded) + ')'); \r\n" +
            "$control.html('');\r\n" +
            "var output = []; \r\n" +
            "$(items).each(function(i) { \r\n" +
            "    output.push('<div><input type=\"radio\" ' + (items[i].Selected == '0' ? '' : 'checked=\"checked\"') + '/> <label>' + items[i].Name + '</label></div>');\r\n" +
            "}); \r\n" +
            "$control.html(output.join(''));")]
        public override T Value
        {
            get
            {
                this.EnsureChildControls();
                // An empty SelectedValue means nothing is checked and reads as default(T). Any
                // other value is converted to T.
                return
                    _field.SelectedValue == string.Empty ?
                    default(T) :
                    PersistanceHelper.ConvertFromString<T>(_field.SelectedValue);
            }
            set
            {
                this.EnsureChildControls();
                // A null value becomes the empty string. If no entry carries "", the selection is
                // cleared; any other string goes to SelectedValue and must match an entry already
                // in Items.
                string selected = PersistanceHelper.ConvertToString(value) ?? string.Empty;
                if (selected == string.Empty && _field.Items.FindByValue(selected) == null)
                    _field.ClearSelection();
                else
                    _field.SelectedValue = selected;
            }
        }

        public List<ListItem<T>> Items
        {
            get
            {
                this.EnsureChildControls();
                // Builds a fresh list on each call, so changes to it do not reach the control;
                // assign it back through the setter. An empty entry value reads back as
                // default(T).
                List<ListItem<T>> items = new List<ListItem<T>>();
                foreach (ListItem i in _field.Items)
                    items.Add(new ListItem<T>(i.Text, i.Value == string.Empty ? default(T) : PersistanceHelper.ConvertFromString<T>(i.Value), i.Enabled));
                return items;
            }
            set
            {
                this.EnsureChildControls();
                // Replacing all entries also drops the current selection. A value that converts to
                // null is stored as the empty string.
                _field.Items.Clear();
                foreach (ListItem<T> i in value)
                    _field.Items.Add(new ListItem(i.Text, PersistanceHelper.ConvertToString(i.Value) ?? string.Empty, i.Enabled));
            }
        }

        protected override void CreateChildControls()
        {
            _field = new RadioButtonList();
            _field.ID = "f";
            _field.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
            _field.RepeatDirection = RepeatDirection.Vertical;
            // Flow layout writes the buttons without a table; the direction stays vertical until
            // RepeatDirection changes it.
            _field.RepeatLayout = RepeatLayout.Flow;
            this.Controls.Add(_field);

            _label = new Label();
            _label.ID = "l";
            _label.AssociatedControlID = _field.ID;
            this.Controls.Add(_label);

            _required = new RequiredFieldValidator();
            _required.ID = "r";
            _required.ControlToValidate = _field.ID;
            // Client script is off, so the required check runs only on postback.
            _required.EnableClientScript = false;
            _required.Enabled = false;
            this.Controls.Add(_required);

            _custom = new CustomValidator();
            _custom.ID = "c";
            _custom.ControlToValidate = _field.ID;
            _custom.EnableClientScript = false;
            _custom.Enabled = false;
            // Disabled until ValidationError sets a message.
            _custom.ServerValidate += new ServerValidateEventHandler(CustomServerValidation);
            this.Controls.Add(_custom);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            _label.Text = this.Label;
            // Width and Label live on the field and are copied here each request, just before
            // rendering.
            _field.Width = this.Width;
            _required.ErrorMessage = string.Format(Resources.Validation_Required, this.Label);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            WriteWrapperHead(writer);
            _label.RenderControl(writer);

            // Wraps the list in a div with class group, placed between the label and the info
            // block.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "group");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            _field.RenderControl(writer);
            writer.WriteEndTag("div");

            if (!this.IsValid || !string.IsNullOrEmpty(this.Description))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "info");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                // Shows one message: required, then custom error, otherwise the description.
                if (!_required.IsValid)
                    writer.Write(_required.ErrorMessage);
                else if (!string.IsNullOrEmpty(this.ValidationError))
                    writer.Write(this.ValidationError);
                else
                    writer.Write(this.Description);
                writer.WriteEndTag("div");
            }
            WriteWrapperFoot(writer);
        }

        protected void CustomServerValidation(object source, ServerValidateEventArgs args)
        {
            // Passes only while ValidationError is null, so the setter's result holds through
            // validation.
            args.IsValid = this.ValidationError == null;
        }

        [DefaultValue(false)]
        public bool AutoPostBack
        {
            // With AutoPostBack on, a changed choice posts back and leads to SelectedIndexChanged.
            get { this.EnsureChildControls(); return _field.AutoPostBack; }
            set { this.EnsureChildControls(); _field.AutoPostBack = value; }
        }

        protected virtual void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // Raised with this field as sender instead of the inner list; subclasses can override
            // to react first.
            if (this.SelectedIndexChanged != null)
                this.SelectedIndexChanged(this, e);
        }
    }
}
