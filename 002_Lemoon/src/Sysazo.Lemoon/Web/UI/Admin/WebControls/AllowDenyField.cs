/*
 * Edits an AllowDenyMask through three radio buttons, with None selected at creation. Each
 * button's value is the enum's byte value as text. Value and Text convert between that text and
 * the enum. Render writes the wrapper, the label, the buttons, and an info line holding the error
 * or else the description.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.WebControls;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    /// <summary>
    /// A field choosing None, Allow or Deny (e.g. for a policy), shown as three radio buttons.
    /// </summary>
    public class AllowDenyField : FormField<AllowDenyMask>
    {
        private RadioButtonList _field;
        private Label _label;

        public override string ClientValue
        {
            get
            {
                EnsureChildControls();
                // A jQuery expression for client script that yields the checked button's byte
                // text.
                return string.Format("$('#{0} input:checked').val()", _field.ClientID);
            }
        }

        public override AllowDenyMask Value
        {
            get
            {
                EnsureChildControls();
                // An empty selection reads as None; otherwise the byte text is cast back, so the
                // Deny button's text gives AllowDenyMask.Deny.
                return string.IsNullOrEmpty(_field.SelectedValue) ? AllowDenyMask.None : (AllowDenyMask)byte.Parse(_field.SelectedValue);
            }
            set
            {
                EnsureChildControls();
                _field.SelectedValue = ((byte)value).ToString();
            }
        }

        public override string Text
        {
            get { return Value.ToString(); }
            // Text is the enum name, and parsing ignores case, so "allow" sets Allow.
            set { Value = (AllowDenyMask)Enum.Parse(typeof(AllowDenyMask), value, true); }
        }

        // one of the three is always chosen
        public override bool Required
        {
            get { return false; }
            set { }
        }

        public override string ValidationError { get; set; }

        protected override void CreateChildControls()
        {
            _field = new RadioButtonList();
            _field.ID = "f";
            _field.RepeatDirection = RepeatDirection.Horizontal;
            _field.RepeatLayout = RepeatLayout.Flow;
            _field.CssClass = "radio";
            // None starts selected, so a new field reads as None until a choice is posted or set.
            _field.Items.Add(new ListItem(Resources.None, ((byte)AllowDenyMask.None).ToString()) { Selected = true });
            _field.Items.Add(new ListItem(Resources.Allow, ((byte)AllowDenyMask.Allow).ToString()));
            _field.Items.Add(new ListItem(Resources.Deny, ((byte)AllowDenyMask.Deny).ToString()));
            Controls.Add(_field);

            _label = new Label();
            _label.ID = "l";
            Controls.Add(_label);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Copied at PreRender so that a Label set after the controls are created still shows.
            _label.Text = Label;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            WriteWrapperHead(writer);
            _label.RenderControl(writer);
            _field.RenderControl(writer);

            // The validation error, when set, replaces the description.
            if (!string.IsNullOrEmpty(ValidationError) || !string.IsNullOrEmpty(Description))
            {
                writer.AddAttribute("class", "info");
                writer.RenderBeginTag("div");
                writer.Write(!string.IsNullOrEmpty(ValidationError) ? ValidationError : Description);
                writer.RenderEndTag();
            }

            WriteWrapperFoot(writer);
        }
    }
}
