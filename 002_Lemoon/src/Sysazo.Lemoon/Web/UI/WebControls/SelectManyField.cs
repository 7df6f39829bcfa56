/*
 * A generic multi-choice field built on a ListBox in multiple-selection mode, converting each
 * option's string value to and from T with PersistanceHelper. Items fills the options, Value reads
 * every selected option as a List<T> and marks the options found in a given list, and Text
 * round-trips that list as one string. Items must therefore be set before Value. Server-only
 * required and custom validators report errors. OnPreRender copies Label, Width and Height to the
 * children, and Render writes the label, the list and one info message. Changes of the inner
 * selection are re-raised as SelectedIndexChanged.
 */
using Sysazo.Core.Helpers;
using Sysazo.Core.Properties;
using Sysazo.Lemoon.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Sysazo.Lemoon.Web.UI.WebControls
{
    public abstract class SelectManyField<T> : FormField<List<T>>, IListField<T>
    {
        private CustomValidator _custom;
        private ListBox _field;
        private Label _label;
        private RequiredFieldValidator _required;

        public event EventHandler SelectedIndexChanged;

        public override string ClientValue
        {
            get
            {
                this.EnsureChildControls();
                // The browser returns an array of the selected values, or null when none is
                // selected. The || [] turns null into an empty array, so options 1 and 3 selected
                // give "1,3" and none gives "".
                return StringHelper.NamedFormat("($('#{clientid}').val() || []).join(',')",
                    new { clientid = _field.ClientID });
            }
        }

        public override string ValidationError
        {
            get { this.EnsureChildControls(); return _custom.ErrorMessage; }
            set
            {
                // Null disables the custom validator and clears its failure. Any other value
                // enables it and fails it at once.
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
            // Required is the enabled state of the server-only required validator.
            get { this.EnsureChildControls(); return _required.Enabled; }
            set { this.EnsureChildControls(); _required.Enabled = value; }
        }

        public override string Text
        {
            // Text is the whole selected list, converted through PersistanceHelper as one List<T>.
            get { return PersistanceHelper.ConvertToString(this.Value); }
            set { this.Value = PersistanceHelper.ConvertFromString<List<T>>(value); }
        }

        /// <summary>
        /// Overridden only to attach the designer actions that resize the preview; the value stays
        /// in the base.
        /// </summary>
        [DesignProperty("textbox", Action = "$control.width($sender.val());")]
        public override Unit Width
        {
            get { return base.Width; }
            set { base.Width = value; }
        }

        [DesignProperty("textbox", Action = "$control.height($sender.val());")]
        public override Unit Height
        {
            get { return base.Height; }
            set { base.Height = value; }
        }

        /// <summary>
        /// Designer preview: decodes the sender's value into items and rebuilds the options, each
        /// selected unless that item's Selected is '0'.
        /// </summary>
        [DesignProperty("selectmany",
            Action = "\r\n" +
            "var encoded = $.toJSON(unescape($sender.val())); \r\n" +
            "var items = eval('(' + $.evalJSON(encoded) + ')'); \r\n" +
            "$control.find('option').remove(); \r\n" +
            "var output = []; \r\n" +
            "$(items).each(function(i) { \r\n" +
            "    output.push('<option value=\"' + items[i].Value + '\" ' + (items[i].Selected == '0' ? '' : 'selected=\"selected\"') + '>' + items[i].Name + '</option>'); \r\n" +
            "}); \r\n" +
            "$control.html(output.join(''));")]
        public override List<T> Value
        {
            get
            {
                this.EnsureChildControls();
                // Collects the selected options in list order. With none selected the result is an
                // empty list, never null.
                List<T> values = new List<T>();
                foreach (ListItem item in _field.Items)
                    if (item.Selected)
                        values.Add(PersistanceHelper.ConvertFromString<T>(item.Value));
                return values;
            }
            set
            {
                this.EnsureChildControls();
                // Only sets Selected to true, on options whose converted value the list contains
                // by T's equality. Options already selected stay selected, and a null list or an
                // empty option list changes nothing.
                if (value != null && _field.Items.Count > 0)
                    foreach (ListItem item in _field.Items)
                        if (value.Contains(PersistanceHelper.ConvertFromString<T>(item.Value)))
                            item.Selected = true;
            }
        }

        public List<ListItem<T>> Items
        {
            get
            {
                this.EnsureChildControls();
                // Returns a fresh copy on each call. The two-argument ListItem<T> constructor
                // leaves Enabled true, so the disabled state is not read back.
                List<ListItem<T>> items = new List<ListItem<T>>();
                foreach (ListItem i in _field.Items)
                    items.Add(new ListItem<T>(i.Text, PersistanceHelper.ConvertFromString<T>(i.Value)));
                return items;
            }
            set
            {
                this.EnsureChildControls();
                // Clears and rebuilds the options, which drops the selection; each item's Enabled
                // flag is not carried over.
                _field.Items.Clear();
                foreach (ListItem<T> i in value)
                    _field.Items.Add(new ListItem(i.Text, PersistanceHelper.ConvertToString(i.Value)));
            }
        }

        protected override void CreateChildControls()
        {
            _field = new ListBox();
            _field.ID = "f";
            // Multiple mode lets Value hold more than one entry.
            _field.SelectionMode = ListSelectionMode.Multiple;
            _field.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
            this.Controls.Add(_field);

            _label = new Label();
            _label.ID = "l";
            _label.AssociatedControlID = _field.ID;
            this.Controls.Add(_label);

            _required = new RequiredFieldValidator();
            _required.ID = "r";
            _required.ControlToValidate = _field.ID;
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
            _field.Width = this.Width;
            // Height, like Width, is copied on each request so the designer-set size reaches the
            // ListBox.
            _field.Height = this.Height;
            _required.ErrorMessage = string.Format(Resources.Validation_Required, this.Label);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            WriteWrapperHead(writer);
            _label.RenderControl(writer);
            _field.RenderControl(writer);
            // Shows one message: required, then custom error, otherwise the description.
            if (!this.IsValid || !string.IsNullOrEmpty(this.Description))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "info");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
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
            // Passes only while ValidationError is null.
            args.IsValid = this.ValidationError == null;
        }

        [DefaultValue(false)]
        public bool AutoPostBack
        {
            // With AutoPostBack on, a changed selection posts back and leads to
            // SelectedIndexChanged.
            get { this.EnsureChildControls(); return _field.AutoPostBack; }
            set { this.EnsureChildControls(); _field.AutoPostBack = value; }
        }

        protected virtual void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // Re-raised with this field as sender, so handlers see the field and not the inner
            // ListBox.
            if (this.SelectedIndexChanged != null)
                this.SelectedIndexChanged(this, e);
        }
    }
}
