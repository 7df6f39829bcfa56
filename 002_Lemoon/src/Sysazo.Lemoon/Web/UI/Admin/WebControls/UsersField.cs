/*
 * Form field holding a list of user references in a multi-select list box that client-side picker
 * script fills. Just before a form submit, a registered script selects every option in each
 * multi-picker so the whole list posts, and Value and Text read the keys straight from the posted
 * form rather than from the list box's state. Setting Value refills the list with names from the
 * references. A required validator and a custom validator for ValidationError run on the server
 * only, and Render writes the wrapper, the picker icons and an info line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Web.UI.WebControls;
using Sysazo.Lemoon.Properties;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    [DesignField("<span class=\"icon-32 selector user\"></span>", Area = "contenttype", CustomDataType = "Users")]
    public class UsersField : FormField<List<UserRef>>
    {
        private CustomValidator _custom;
        private ListBox _field;
        private Label _label;
        private RequiredFieldValidator _required;

        public override string ClientValue
        {
            get
            {
                EnsureChildControls();
                // Client-side expression for the current keys: the list's selected values joined
                // with ", ", or an empty string when nothing is selected, because null falls back
                // to an empty array.
                return string.Format("($('#{0}').val() || []).join(', ')", _field.ClientID);
            }
        }

        public override List<UserRef> Value
        {
            get
            {
                EnsureChildControls();
                // Each posted key becomes a UserRef with only Key set; when nothing was posted,
                // the result is an empty list, never null.
                var profiles = new List<UserRef>();

                if (FormValues != null)
                {
                    foreach (var userId in FormValues)
                    {
                        profiles.Add(new UserRef { Key = userId });
                    }
                }

                return profiles;
            }

            set
            {
                EnsureChildControls();
                _field.Items.Clear();
                // Only references whose Value is non-null are listed, with that Value's Name as
                // the text and Key as the item value. Null or empty input leaves the list cleared.
                if (!value.IsNullOrEmpty())
                {
                    foreach (var profilerow in value)
                    {
                        if (profilerow.Value != null)
                        {
                            _field.Items.Add(new ListItem(profilerow.Value.Name, profilerow.Key));
                        }
                    }
                }
            }
        }

        public string[] FormValues
        {
            get
            {
                // Null when the form did not post this field, as on a first request or with an
                // empty list; with several selected options, it returns every value in posted
                // order.
                return HttpContext.Current.Request.Form.GetValues(_field.UniqueID);
            }
        }

        [DefaultValue(false), Bindable(true)]
        [DesignProperty("checkbox", Action = "LemoonDesigner.SetRequiredState($sender.val() == '1');")]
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

        public override string Text
        {
            get
            {
                EnsureChildControls();

                if (FormValues != null)
                {
                    // Joined with a plain comma, so keys a and b give "a,b", unlike the ", " that
                    // ClientValue uses.
                    return CollectionHelper.Join(FormValues, ",", x => x);
                }

                return null;
            }
            set
            {
                EnsureChildControls();
                var keys = new List<UserRef>();
                if (value != null)
                {
                    // Split on commas without trimming, so "a, b" yields keys "a" and " b". The
                    // keys then go to Value, which lists only references whose Value is non-null.
                    var tags = value.Split(',');
                    foreach (var tag in tags)
                    {
                        keys.Add(new UserRef { Key = tag });
                    }
                }
                Value = keys;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            EnsureChildControls();
            if (!Page.ClientScript.IsClientScriptBlockRegistered("lemoon.picker"))
            {
                Page.ClientScript.RegisterClientScriptInclude("lemoon.picker", ResolveUrl("~/admin/js/lemoon.picker.js"));
            }
        }

        protected override void CreateChildControls()
        {
            _field = new ListBox();
            _field.SelectionMode = ListSelectionMode.Multiple;
            _field.ID = "f";
            // Added to Controls before FormValues is read, so _field.UniqueID is its full name
            // within the page and matches the key the browser posted.
            Controls.Add(_field);
            if (Page != null && Page.IsPostBack && FormValues != null) foreach (var key in FormValues) _field.Items.Add(key); // Mono's ListBox fails on posted values it does not list

            _label = new Label();
            _label.ID = "l";
            _label.AssociatedControlID = _field.ID;
            Controls.Add(_label);

            _required = new RequiredFieldValidator();
            _required.ID = "r";
            _required.ControlToValidate = _field.ID;
            // Both validators skip client script, so the required and custom checks happen only
            // during server validation on postback.
            _required.EnableClientScript = false;
            _required.Enabled = false;
            Controls.Add(_required);

            _custom = new CustomValidator();
            _custom.ID = "c";
            _custom.ControlToValidate = _field.ID;
            _custom.EnableClientScript = false;
            _custom.Enabled = false;
            _custom.ServerValidate += CustomServerValidation;
            Controls.Add(_custom);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            _label.Text = Label;
            // Built here so the message uses the final Label; the info line shows it when the
            // required check fails.
            _required.ErrorMessage = string.Format(Properties.Resources.ValidatorRequired, Label);

            // Registered once per page for all such fields. It selects every option of each list
            // under .field.picker.multi so unselected entries post too; that selector matches the
            // classes Render puts on this field's wrapper.
            if (!Page.ClientScript.IsOnSubmitStatementRegistered("multipickersubmit"))
            {

                Page.ClientScript.RegisterOnSubmitStatement(
                typeof(System.Web.UI.Page),
                "multipickersubmit",
                @"
$('.field.picker.multi option').each(function() {
    $(this).attr('selected', true); 
});");
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            var cssClasses = new List<string>();
            cssClasses.Add("field");
            cssClasses.Add("picker");
            cssClasses.Add("multi");
            cssClasses.Add("user");
            // Example: a required field that failed validation gets the class "field picker multi
            // user required error".
            if (Required) { cssClasses.Add("required"); }
            if (!IsValid) { cssClasses.Add("error"); }
            writer.AddAttribute("class", CollectionHelper.Join(cssClasses, " ", x => x));
            writer.RenderBeginTag("div");
            _label.RenderControl(writer);
            _field.RenderControl(writer);
            // The four icon spans have no content; each gets a class and a tooltip title from
            // resources.
            writer.WriteBeginTag("div");
            writer.WriteAttribute("class", "picker-icons");
            writer.Write(HtmlTextWriter.TagRightChar);

            // Select link
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "icon-12 user open-picker");
            writer.AddAttribute(HtmlTextWriterAttribute.Title, Sysazo.Lemoon.Properties.Resources.ClickToSelect);
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.RenderEndTag();

            // Clear link
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "icon-12 delete clear-picker");
            writer.AddAttribute(HtmlTextWriterAttribute.Title, Sysazo.Lemoon.Properties.Resources.Clear);
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.RenderEndTag();

            writer.WriteBreak();

            // Up link
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "icon-12 arrow-up");
            writer.AddAttribute(HtmlTextWriterAttribute.Title, Sysazo.Lemoon.Properties.Resources.MoveUp);
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.RenderEndTag();

            // Down link
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "icon-12 arrow-down");
            writer.AddAttribute(HtmlTextWriterAttribute.Title, Sysazo.Lemoon.Properties.Resources.MoveDown);
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.RenderEndTag();

            writer.WriteEndTag("div");

            if (!IsValid || !string.IsNullOrEmpty(Description))
            {
                writer.AddAttribute("class", "info");
                writer.RenderBeginTag("div");
                // The info line prefers the required message, then ValidationError, then
                // Description.
                if (!_required.IsValid)
                {
                    writer.Write(_required.ErrorMessage);
                }
                else if (!string.IsNullOrEmpty(ValidationError))
                {
                    writer.Write(ValidationError);
                }
                else
                {
                    writer.Write(Description);
                }
                writer.WriteEndTag("div");
            }
            writer.RenderEndTag();
        }

        protected void CustomServerValidation(object source, ServerValidateEventArgs args)
        {
            args.IsValid = ValidationError == null;
        }
    }
}
