/*
 * Single-user picker field that keeps the chosen user's key in a hidden field. A read-only text
 * box shows the user's name, with the username as its tooltip. Value, Text and ClientValue all go
 * through the hidden key, and OnPreRender resolves it for display. One CustomValidator checks that
 * a key is present when Required is on, and another reflects ValidationError. Render writes the
 * wrapper classes, picker icons, hidden input and info line.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Core;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.WebControls;
using HiddenField = System.Web.UI.WebControls.HiddenField;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
	/// <summary>
	/// A user field, allowing the user to pick a user with a picker.
	/// </summary>
	[DesignField("<span class=\"icon-32 selector user\"></span>", Area = "contenttype", CustomDataType = "User")]
	public class UserField : FormField<UserRef>
	{
		public static string LastValueCookie = "Sysazo.Admin.UserField.LastValue";

		public UserField()
		{
		}

		public override string ClientValue
		{
			get
			{
				EnsureChildControls();
				// Client code receives the user key from the hidden input, not the displayed name.
				return string.Format("$('#{0}').val()", _value.ClientID);
			}
		}

		/// <summary>
		/// Get/sets the current value of the field.
		/// </summary>
		[Bindable(true)]
		[DefaultValue(null)]
		public override UserRef Value
		{
			get
			{
				EnsureChildControls();
				// Returns null, not an empty UserRef, when no key is stored.
				if (!string.IsNullOrEmpty(_value.Value))
				{
					return new UserRef { Key = _value.Value };
				}
				return null;
			}
			set
			{
				EnsureChildControls();
				// A null assignment is ignored and keeps the stored key; clearing goes through
				// Text.
				if (value != null)
				{
					_value.Value = value.Key;
				}
			}
		}

		/// <summary>
		/// Set whether or not the value is required or not.
		/// </summary>
		[DefaultValue(false)]
		[DesignProperty("checkbox", Action = "LemoonDesigner.SetRequiredState($sender.val() == '1');")]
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
				// While a message is set, the custom validator is enabled and already invalid;
				// setting null restores a disabled, valid validator.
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
				// Raw key text, with no check that a user exists for it.
				return _value.Value;
			}
			set
			{
				EnsureChildControls();
				_value.Value = value;
			}

		}

		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);
			EnsureChildControls();

			if (!Page.ClientScript.IsClientScriptBlockRegistered("lemoon.picker"))
				Page.ClientScript.RegisterClientScriptInclude("lemoon.picker", ResolveUrl("~/admin/js/lemoon.picker.js"));
		}

		private TextBox _text;
		private HiddenField _value;
		private Label _label;
		private CustomValidator _custom;
		private CustomValidator _required;

		protected override void CreateChildControls()
		{
			_text = new TextBox();
			_text.ID = "v";
			_text.ReadOnly = true;
			Controls.Add(_text);

			_label = new Label();
			_label.ID = "l";
			_label.AssociatedControlID = _text.ID;
			Controls.Add(_label);

			_value = new HiddenField();
			_value.ID = "h";
			Controls.Add(_value);

			_custom = new CustomValidator();
			_custom.ID = "c";
			_custom.EnableClientScript = false;
			_custom.Enabled = false;
			_custom.ServerValidate += CustomServerValidation;
			Controls.Add(_custom);

			// Without ControlToValidate, ServerValidate fires on every page validation, so
			// RequiredValidation can inspect the hidden key directly.
			_required = new CustomValidator();
			_required.ID = "r";
			_required.EnableClientScript = false;
			_required.Enabled = false;
			_required.ServerValidate += RequiredValidation;
			Controls.Add(_required);
		}

		protected override void OnPreRender(System.EventArgs e)
		{
			base.OnPreRender(e);

			_label.Text = Label;
			_required.ErrorMessage = string.Format(Resources.ValidatorRequired, Label);
			// Each read of Value builds a new UserRef from the hidden key. When it resolves, Name
			// becomes the text and Username the tooltip.
			if (Value != null && Value.Value != null)
			{
				_text.Text = Value.Value.Name;
				_text.ToolTip = Value.Value.Username;
			}

		}

		protected override void Render(HtmlTextWriter writer)
		{
			var classes = new List<string> { "field", "picker", "user" };
			// Unlike the role field there is no "system" class; only required and error are added
			// conditionally.
			if (Required)
				classes.Add("required");
			if (!IsValid)
				classes.Add("error");

			writer.AddAttribute("class", CollectionHelper.Join(classes, " ", x => x));
			writer.RenderBeginTag("div");

			_label.RenderControl(writer);
			_text.CssClass = "open-picker user";
			_text.RenderControl(writer);

			writer.WriteBeginTag("div");
			writer.WriteAttribute("class", "picker-icons");
			writer.Write('>');

			writer.AddAttribute(HtmlTextWriterAttribute.Class, "icon-12 user open-picker");
			writer.AddAttribute(HtmlTextWriterAttribute.Title, Resources.ClickToSelect);
			writer.RenderBeginTag(HtmlTextWriterTag.Span);
			writer.RenderEndTag();

			writer.AddAttribute(HtmlTextWriterAttribute.Class, "icon-12 delete clear-picker");
			writer.AddAttribute(HtmlTextWriterAttribute.Title, Resources.Clear);
			writer.RenderBeginTag(HtmlTextWriterTag.Span);
			writer.RenderEndTag();

			writer.WriteEndTag("div");

			// The hidden input is written inside the wrapper, after the picker icons.
			_value.RenderControl(writer);

			if (!IsValid || !string.IsNullOrEmpty(Description))
			{
				writer.AddAttribute("class", "info");
				writer.RenderBeginTag("div");
				// Only one message is shown, preferring the required error, then ValidationError,
				// then Description.
				if (!_required.IsValid)
					writer.Write(_required.ErrorMessage);
				else if (!string.IsNullOrEmpty(ValidationError))
					writer.Write(ValidationError);
				else
					writer.Write(Description);
				writer.WriteEndTag("div");
			}
			writer.RenderEndTag();
		}
		protected void CustomServerValidation(object source, ServerValidateEventArgs args)
		{
			args.IsValid = ValidationError == null;
		}
		protected void RequiredValidation(object source, ServerValidateEventArgs args)
		{
			// Any non-empty key passes; this check does not confirm that it names an existing
			// user.
			args.IsValid = !string.IsNullOrEmpty(_value.Value);
		}
	}
}
