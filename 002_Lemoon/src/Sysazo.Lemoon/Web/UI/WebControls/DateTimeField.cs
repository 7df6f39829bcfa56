/*
 * Shows a date box and a separate time box under one label, with a jQuery datepicker on the date
 * box only, and exposes both together as DateTime? through Value. CreateChildControls builds the
 * two boxes plus required, custom and date-type validators, all bound to the date box, and each
 * accessor calls EnsureChildControls first. OnPreRender copies Label into the label and the
 * messages, sets the CSS classes and registers the datepicker script. Render writes the label,
 * both boxes and one info message.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel.DataAnnotations;
using Sysazo.Lemoon.Model;
using System.Web.Script.Serialization;
using Sysazo.Core.Helpers;
using Sysazo.Core.Properties;
using System.Globalization;
using System.Threading;

namespace Sysazo.Lemoon.Web.UI.WebControls
{
    [DesignField("<input type=\"text\" class=\"fieldcontrol\" disabled=\"disabled\" />",
        Area = null,
        DataType = DataType.DateTime)]
    public class DateTimeField : FormField<DateTime?>
    {
        private CustomValidator _custom;
        private CompareValidator _datatype;
        private TextBox _dateField;
        /// <summary>
        /// Holds the time as HH:mm. No validator is attached to this box.
        /// </summary>
        private TextBox _timeField;
        private Label _label;
        private RequiredFieldValidator _required;

        public override string ClientValue
        {
            get
            {
                this.EnsureChildControls();
                // Joins both boxes with a space in the browser, the same way the Value getter
                // joins them on the server.
                return string.Format("$('#{0}').val() + ' ' + $('#{1}').val()", _dateField.ClientID, _timeField.ClientID);
            }
        }

        [DesignProperty("textbox", Action = "$control.val($sender.val());")]
        [DefaultValue(null), Bindable(true)]
        public override DateTime? Value
        {
            get
            {
                this.EnsureChildControls();
                DateTime temp;
                // Parses "date time" in the current culture and keeps the time. An empty time box
                // leaves only the date, which gives midnight. If both boxes are empty, only a
                // single space remains, TryParse fails and the result is null.
                return DateTime.TryParse(_dateField.Text + " " + _timeField.Text, out temp) ? (DateTime?)temp : null;
            }
            set
            {
                this.EnsureChildControls();

                _dateField.Text = value == null ? string.Empty : string.Format("{0:d}", value);
                // HH:mm is a 24-hour clock of exactly five characters, which matches the time
                // box's MaxLength; seconds are dropped.
                _timeField.Text = value == null ? string.Empty : string.Format("{0:HH:mm}", value);
            }
        }

        public override string ValidationError
        {
            get { this.EnsureChildControls(); return _custom.ErrorMessage; }
            set
            {
                // Null disables the custom validator and clears its failure. Any other value,
                // including an empty string, enables it and marks it failed at once.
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
            get { this.EnsureChildControls(); return _required.Enabled; }
            // Required maps onto the enabled state of the server-only required validator.
            set { this.EnsureChildControls(); _required.Enabled = value; }
        }

        public override string Text
        {
            // Text covers only the date box; the time box is reached through Value.
            get { this.EnsureChildControls(); return _dateField.Text; }
            set { this.EnsureChildControls(); _dateField.Text = value; }
        }

        protected override void CreateChildControls()
        {
            _dateField = new TextBox();
            _dateField.ID = "f";
            _dateField.MaxLength = 10;
            this.Controls.Add(_dateField);

            _timeField = new TextBox();
            _timeField.ID = "t";
            _timeField.MaxLength = 5;
            this.Controls.Add(_timeField);

            _label = new Label();
            _label.ID = "l";
            // Clicking the label focuses the date box, not the time box.
            _label.AssociatedControlID = _dateField.ID;
            this.Controls.Add(_label);

            _required = new RequiredFieldValidator();
            _required.ID = "r";
            // Only the date box is checked, so an empty time still passes both the required and
            // the date checks.
            _required.ControlToValidate = _dateField.ID;
            _required.EnableClientScript = false;
            _required.Enabled = false;
            this.Controls.Add(_required);

            _custom = new CustomValidator();
            _custom.ID = "c";
            _custom.ControlToValidate = _dateField.ID;
            _custom.EnableClientScript = false;
            // Disabled until ValidationError gives it a message.
            _custom.Enabled = false;
            _custom.ServerValidate += new ServerValidateEventHandler(CustomServerValidation);
            this.Controls.Add(_custom);

            _datatype = new CompareValidator();
            _datatype.ID = "d";
            _datatype.ControlToValidate = _dateField.ID;
            _datatype.Type = ValidationDataType.Date;
            _datatype.Operator = ValidationCompareOperator.DataTypeCheck;
            _datatype.EnableClientScript = false;
            // Its message is rebuilt on each request in OnPreRender, so no view state is kept for
            // it.
            _datatype.EnableViewState = false;
            this.Controls.Add(_datatype);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            _required.ErrorMessage = string.Format(Resources.Validation_Required, this.Label);
            // The expected pattern appears lowercased in the message, for example d.M.yyyy.
            _datatype.ErrorMessage = string.Format(Resources.Validation_Date, this.Label, DateTimeFormatInfo.CurrentInfo.ShortDatePattern.ToLower());
            _label.Text = this.Label;
            _dateField.CssClass = "date";
            _timeField.CssClass = "time";
            // The same conversion for the datepicker: lowercase, then yyyy shortened to yy, so
            // M/d/yyyy becomes m/d/yy.
            var dateFormat = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern.ToLower().Replace("yyyy", "yy");
            var script = "\r\n" +
            "$(document).ready(function() {\r\n" +
            "    $('#" + _dateField.ClientID + "').datepicker({\r\n" +
            "        dateFormat: '" + dateFormat + "',\r\n" +
            "        duration: ''\r\n" +
            "    });\r\n" +
            "});\r\n";
            // One block per field instance, keyed by ClientID; a repeated registration with the
            // same key is ignored.
            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "datepicker" + this.ClientID, script, true);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            WriteWrapperHead(writer);
            _label.RenderControl(writer);
            _dateField.RenderControl(writer);
            _timeField.RenderControl(writer);
            // Shows one message in this order: required, then date format, then custom error,
            // otherwise the description.
            if (!this.IsValid || !string.IsNullOrEmpty(this.Description))
            {
                writer.WriteBeginTag("div");
                writer.WriteAttribute("class", "info");
                writer.Write(HtmlTextWriter.TagRightChar);
                if (!_required.IsValid)
                    writer.Write(_required.ErrorMessage);
                else if (!_datatype.IsValid)
                    writer.Write(_datatype.ErrorMessage);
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
    }
}
