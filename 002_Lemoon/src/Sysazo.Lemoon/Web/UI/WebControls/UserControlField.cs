/*
 * Form field holding one string typed into a TextBox. It renders its Label, the textbox and an
 * info div with the validation error or description, inside the wrapper written by FormField.
 * Child controls are built lazily by EnsureChildControls, so Value, Text and ClientValue work
 * before the control tree exists. An empty textbox reads back as null. The DesignField attribute
 * tags it with custom data type "UserControl".
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Core;
using Sysazo.Core.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Web.UI.Admin;

namespace Sysazo.Lemoon.Web.UI.WebControls
{

    [DesignField("<span class=\"icon-32 selector daemon\"></span>", CustomDataType="UserControl")]
    public class UserControlField : FormField<string>
    {
        #region Properties

        /// <summary>
        /// Child textbox and label; they are created only in CreateChildControls.
        /// </summary>
        protected TextBox _field { get; set; }

        protected Label _label { get; set; }

        #endregion

        public override string ClientValue
        {
            get
            {
                EnsureChildControls();
                // A jQuery expression that reads the textbox on the client, with the textbox
                // ClientID substituted for {clientid}.
                return "$('#{clientid}').val()".NamedFormat(new
                {
                    clientid = _field.ClientID
                });
            }
        }


        public override string Text
        {
            // Text is an alias for Value, so both read and write the same textbox.
            get { return Value; }
            set { Value = value; }
        }

        [DefaultValue(null)]
        [DesignProperty("textbox", Action = "$control.val($sender.val());")]
        [Bindable(true)]
        public override string Value
        {
            get
            {
                EnsureChildControls();
                // An empty textbox yields null, so no entry and an empty entry look the same to
                // callers.
                return !string.IsNullOrEmpty(_field.Text) ? _field.Text : null;
            }
            set
            {
                EnsureChildControls();
                _field.Text = value;
            }
        }

        public override string ValidationError { get; set; }

        [Bindable(true)]
        [DefaultValue(false)]
        public override bool Required {get;set;}

        protected override void CreateChildControls()
        {
            _field = new TextBox();
            // The short IDs "f" and "l" become part of the children's client IDs.
            // AssociatedControlID makes the label point at the textbox.
            _field.ID = "f";
            Controls.Add(_field);
            _label = new Label();
            _label.ID = "l";
            _label.AssociatedControlID = _field.ID;
            Controls.Add(_label);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // The label text is copied in PreRender, so changes to Label made before that point
            // show up.
            _label.Text = Label;
        }
       

        protected override void Render(HtmlTextWriter writer)
        {

            WriteWrapperHead(writer);
            _label.RenderControl(writer);
            _field.RenderControl(writer);

            // The info div appears when the field is invalid or has a description. ValidationError
            // wins over Description; an invalid field without error text shows the description.
            if(!IsValid || !string.IsNullOrEmpty(Description))
            {
                writer.WriteBeginTag("div");

                writer.WriteAttribute("class", "info");
                writer.Write('>');

                if(!string.IsNullOrEmpty(ValidationError))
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
    }
}
