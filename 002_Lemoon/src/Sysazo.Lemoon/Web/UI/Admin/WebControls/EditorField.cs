/*
 * A rich-text form field. Editor is a multi-line TextBox that carries a Mode string. EditorField
 * wraps a TinyMCE editor with a label, a required validator and a custom validator, and exposes
 * the content as a string. Each property forwards to a child control, so each accessor ensures the
 * children exist first. OnPreRender copies the label, the size and any ControlParameters overrides
 * onto the editor. Render writes the label, the editor and an info div holding one message.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Core.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.WebControls;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    /// <summary>
    /// This editor class adds a mode
    /// </summary>
    public abstract class Editor : TextBox
    {
        /// <summary>
        /// Every editor starts in "standard" mode and multi-line, so a plain Editor renders as a
        /// textarea.
        /// </summary>
        public Editor()
        {
            Mode = "standard";
            TextMode = TextBoxMode.MultiLine;
        }

        public string Mode { get; set; }

    }

    [DesignField("<div class=\"fieldcontrol designeditor\" width=\"100%\" height=\"200px\"></div>",
        Area = "contenttype",
        CustomDataType = "Html")]
    public class EditorField : FormField<string>
    {
        /// <summary>
        /// These exist only after CreateChildControls, which is why every accessor below calls
        /// EnsureChildControls before touching them.
        /// </summary>
        private CustomValidator _custom;
        private RequiredFieldValidator _required;
        private Label _label;
        private Editor _field;

        public override string ClientValue
        {
            get
            {
                EnsureChildControls();
                // Returns client-side script rather than a value. NamedFormat is given the inner
                // editor's ClientID for the {clientid} slot, so the page asks TinyMCE for the
                // current content when the script runs.
                return
                    "tinyMCE.get('{clientid}').getContent()".NamedFormat(
                        new
                        {
                            _field.ClientID
                        });
            }
        }

        public override string Text
        {
            get
            {
                return Value;
            }
            set
            {
                Value = value;
            }
        }
        public override string Value
        {
            get
            {
                EnsureChildControls();
                // An empty editor reads as null, not "", so empty and unset values look the same
                // to callers.
                if (!string.IsNullOrEmpty(_field.Text))
                    return _field.Text;
                else
                    return null;
            }
            set
            {
                EnsureChildControls();
                _field.Text = value;
            }
        }

        [DesignProperty("checkbox", Action = "LemoonDesigner.SetRequiredState($sender.val() == '1');")]
        [DefaultValue(false)]
        [Bindable(true)]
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
                // A non-null message enables the custom validator and marks it invalid at once,
                // without waiting for page validation; null disables it and clears the failure. An
                // empty string still counts as an error here, but Render shows Description instead
                // because it tests with IsNullOrEmpty.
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

        public string Mode
        {
            get
            {
                EnsureChildControls();
                return _field.Mode;
            }
            set
            {
                EnsureChildControls();
                _field.Mode = value;
            }
        }

        /// <summary>
        /// Width and Height are stored on the inner editor. OnPreRender copies them onto it again
        /// and may replace them from ControlParameters.
        /// </summary>
        [DesignProperty("textbox", Action = "$control.width($sender.val());")]
        public override Unit Width
        {
            get
            {
                EnsureChildControls();
                return _field.Width;
            }
            set
            {
                EnsureChildControls();
                _field.Width = value;
            }
        }

        [DesignProperty("textbox", Action = "$control.height($sender.val());")]
        public override Unit Height
        {
            get
            {
                EnsureChildControls();
                return _field.Height;
            }
            set
            {
                EnsureChildControls();
                _field.Height = value;
            }
        }



        #region Events

        /// <summary>
        /// The editor is created first because the label and both validators point at its ID "f".
        /// Both validators start disabled with client script off, so nothing is checked until
        /// Required or ValidationError turns them on.
        /// </summary>
        protected override void CreateChildControls()
        {
            _field = new TinyMCE { ID = "f" };
            Controls.Add(_field);

            _label = new Label
            {
                ID = "l",
                AssociatedControlID = _field.ID
            };
            Controls.Add(_label);

            _required = new RequiredFieldValidator
            {
                ID = "r",
                ControlToValidate = _field.ID,
                EnableClientScript = false,
                Enabled = false
            };
            Controls.Add(_required);

            _custom = new CustomValidator
            {
                ID = "c",
                ControlToValidate = _field.ID,
                EnableClientScript = false,
                Enabled = false
            };
            _custom.ServerValidate += CustomServerValidation;
            Controls.Add(_custom);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Messages are built at pre-render rather than at creation, so a Label set after the
            // children exist still appears. Label is passed as the first format argument of the
            // resource string.
            _required.ErrorMessage = string.Format(Resources.ValidatorRequired, Label);
            _label.Text = Label;

            _field.Width = Width;
            _field.Height = Height;

            // ControlParameters override the properties. The width and height strings are parsed
            // as Units, e.g. "300px". The "mode" key wins over "toolbar". A toolbar of "full" maps
            // to "advanced" and "small" to "simple"; anything else passes through, e.g. "basic"
            // stays "basic".
            if (ControlParameters != null)
            {
                if (ControlParameters.ContainsKey("width"))
                    _field.Width = new Unit(ControlParameters["width"].ToString());

                if (ControlParameters.ContainsKey("height"))
                    _field.Height = new Unit(ControlParameters["height"].ToString());

                if (ControlParameters.ContainsKey("mode"))
                {
                    _field.Mode = (string)ControlParameters["mode"];
                }
                else if (ControlParameters.ContainsKey("toolbar"))
                {
                    var t = (string)ControlParameters["toolbar"];
                    if (t == "full")
                        _field.Mode = "advanced";
                    else if (t == "small")
                        _field.Mode = "simple";
                    else
                        _field.Mode = t;
                }



            }

        }

        protected override void Render(HtmlTextWriter writer)
        {
            WriteWrapperHead(writer);
            _label.RenderControl(writer);
            _field.RenderControl(writer);
            // The info div appears when the control is invalid or has a description, and shows one
            // message: the required error first, then ValidationError, otherwise Description.
            if (!IsValid || !string.IsNullOrEmpty(Description))
            {
                writer.WriteBeginTag("div");
                writer.WriteAttribute("class", "info");
                writer.Write('>');
                if (!_required.IsValid)
                    writer.Write(_required.ErrorMessage);
                else if (!string.IsNullOrEmpty(ValidationError))
                    writer.Write(ValidationError);
                else
                    writer.Write(Description);

                writer.WriteEndTag("div");
            }
            WriteWrapperFoot(writer);
        }

        /// <summary>
        /// The custom validator passes only while ValidationError is null.
        /// </summary>
        protected void CustomServerValidation(object source, ServerValidateEventArgs args)
        {
            args.IsValid = (ValidationError == null);
        }
        #endregion
    }
}
