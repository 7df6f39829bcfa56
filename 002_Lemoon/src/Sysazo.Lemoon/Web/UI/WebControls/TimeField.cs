/*
 * Edits a time of day as text and exposes it as a nullable TimeSpan. ParseTime turns loose input
 * such as "930", "9:30" or "14.30" into hours and minutes. Value reads through ParseTime and
 * writes back in HH:mm form. Besides the required and external-error validators, a time validator
 * rejects text ParseTime cannot read, and Render shows the first failing message before the
 * description.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Core.Properties;
using Sysazo.Core.Helpers;
using Sysazo.Lemoon.Model;

namespace Sysazo.Lemoon.Web.UI.WebControls
{
    [DesignField(@"<input type=""text"" class=""fieldcontrol"" disabled=""disabled"" />", DataType = DataType.Time)]
    public class TimeField : FormField<TimeSpan?>
    {
        private CustomValidator _custom;
        private TextBox _field;
        private Label _label;
        private RequiredFieldValidator _required;
        private CustomValidator _time;

        /// <summary>
        /// Three digits are read as one hour digit and two minute digits, so "930" gives 9 and 30.
        /// </summary>
        private Regex _regex1 = new Regex(@"^(\d{1})(\d{2})$");
        /// <summary>
        /// Up to two digits, one optional non-digit separator, then up to two digits, for example
        /// "9:30", "1430" or "14" (read as 14:00).
        /// </summary>
        private Regex _regex2 = new Regex(@"^(\d{0,2})\D?(\d{0,2})$");

        public override string ClientValue
        {
            get
            {
                EnsureChildControls();
                return string.Format("$('#{0}').val()", this._field.ClientID);
            }
        }

        [Bindable(true), DefaultValue(null), DesignProperty("textbox", Action = @"$control.val($sender.val());")]
        public override TimeSpan? Value
        {
            get
            {
                EnsureChildControls();
                return this.ParseTime(this._field.Text);
            }
            set
            {
                EnsureChildControls();
                // Formats through a DateTime at today's midnight so that HH:mm applies. 1 h 30 min
                // gives "01:30", and 26 h rolls into the next day and shows "02:00". Null clears
                // the box.
                this._field.Text = value.HasValue ? string.Format("{0:HH:mm}", DateTime.Now.Date + value) : string.Empty;
            }
        }

        public override string ValidationError
        {
            get
            {
                EnsureChildControls();
                return this._custom.ErrorMessage;
            }
            set
            {
                EnsureChildControls();
                this._custom.ErrorMessage = value;
                if (value == null)
                {
                    this._custom.Enabled = false;
                    this._custom.IsValid = true;
                }
                else
                {
                    this._custom.Enabled = true;
                    this._custom.IsValid = false;
                }
            }
        }

        [DefaultValue(false), Bindable(true), DesignProperty("checkbox", Action = @"LemoonDesigner.SetRequiredState($sender.val() == '1');")]
        public override bool Required
        {
            get
            {
                EnsureChildControls();
                return this._required.Enabled;
            }
            set
            {
                EnsureChildControls();
                this._required.Enabled = value;
            }
        }

        public override string Text
        {
            get
            {
                EnsureChildControls();
                return this._field.Text;
            }
            set
            {
                EnsureChildControls();
                this._field.Text = value;
            }
        }

        protected override void CreateChildControls()
        {
            _field = new TextBox();
            _field.ID = "f";
            // Five characters fit hh:mm.
            _field.MaxLength = 5;
            Controls.Add(_field);

            _label = new Label();
            _label.ID = "l";
            _label.AssociatedControlID = _field.ID;
            Controls.Add(_label);

            _required = new RequiredFieldValidator();
            _required.ID = "r";
            _required.ControlToValidate = _field.ID;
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

            _time = new CustomValidator();
            _time.ID = "t";
            _time.ControlToValidate = _field.ID;
            _time.EnableClientScript = false;
            // Left enabled, unlike the others. A CustomValidator does not run its server check on
            // empty text by default, so an empty box is left to the required validator.
            _time.ServerValidate += new ServerValidateEventHandler(TimeValidation);
            Controls.Add(_time);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            _label.Text = this.Label;
            _field.Width = this.Width;
            _field.CssClass = "time";
            // These messages come from the core resources, not the Lemoon resources that the other
            // fields use.
            _required.ErrorMessage = String.Format(Resources.Validation_Required, this.Label);
            _time.ErrorMessage = String.Format(Resources.Validation_Time, this.Label, "hh:mm");
        }

        protected override void Render(HtmlTextWriter writer)
        {
            WriteWrapperHead(writer);

            this._label.RenderControl(writer);

            this._field.RenderControl(writer);

            if (!this.IsValid || !string.IsNullOrEmpty(this.Description))
            {
                writer.WriteBeginTag("div");
                writer.WriteAttribute("class", "info");
                writer.Write('>');
                // Priority: required, then an unreadable time, then the custom error, else the
                // description.
                if (!this._required.IsValid)
                {
                    writer.Write(this._required.ErrorMessage);
                }
                else if (!this._time.IsValid)
                {
                    writer.Write(this._time.ErrorMessage);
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
            args.IsValid = this.ValidationError == null;
        }

        private void TimeValidation(object source, ServerValidateEventArgs args)
        {
            // Passes whenever ParseTime yields a value.
            args.IsValid = this.ParseTime(this._field.Text) != null;
        }

        private TimeSpan? ParseTime(string s)
        {
            TimeSpan? t = null;
            if (s != null && s.Length > 0)
            {
                // Both patterns are tried, the three-digit one first. "930" also fits the second
                // pattern, which would read it as 93 and 0 and wrap to 21:00.
                if (_regex1.IsMatch(s) || _regex2.IsMatch(s))
                {
                    Match match = null;
                    if (_regex1.IsMatch(s)) match = _regex1.Match(s);
                    else if (_regex2.IsMatch(s)) match = _regex2.Match(s);

                    int hour = 0;
                    int minute = 0;
                    // An empty group fails TryParse and leaves 0, so ":30" reads as 00:30 and "9:"
                    // as 09:00.
                    int.TryParse(match.Groups[1].Value, out hour);
                    int.TryParse(match.Groups[2].Value, out minute);
                    // Hours of 24 or more wrap, so 25 becomes 1. Minutes are not wrapped here, and
                    // the TimeSpan constructor carries them into hours, so "12:75" gives 13:15.
                    if (hour >= 24)
                    {
                        hour = hour % 24;
                    }
                    t = new TimeSpan(hour, minute, 0);
                }
            }
            // Null for null, empty or unmatched text such as "9:30 pm".
            return t;
        }
    }
}
