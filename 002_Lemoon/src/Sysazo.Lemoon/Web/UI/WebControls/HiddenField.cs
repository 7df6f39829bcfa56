/*
 * Wraps one ASP.NET hidden input as a string form field. Value and Text read and write the child's
 * value, and ClientValue gives a jQuery expression that reads it in the browser. Every accessor
 * calls EnsureChildControls first, so the child exists before it is touched.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Core.Helpers;
using Sysazo.Lemoon.Model;

namespace Sysazo.Lemoon.Web.UI.WebControls
{
	[DesignField("<input type=\"text\" class=\"fieldcontrol\" disabled=\"disabled\" />", Area = null, CustomDataType = "Hidden")]
	public class HiddenField : FormField<string>
	{
		protected System.Web.UI.WebControls.HiddenField _field { get; set; }

		public override string ClientValue
		{
			get
			{
				EnsureChildControls();

				// Builds script text, not a value: for a client id of ctl01_f the result is
				// $('#ctl01_f').val().
				return StringHelper.NamedFormat("$('#{clientid}').val()", new { clientid = _field.ClientID });
			}
		}

		public override string Text
		{
			get { return Value; }
			set { Value = value; }
		}

		[Bindable(true)]
		[DefaultValue(null)]
		[DesignProperty("textbox",
			Action = "$control.val($sender.val());")]
		public override string Value
		{
			get
			{
				EnsureChildControls();
				// An empty posted value is returned as null, so "" and unset read the same.
				if (!string.IsNullOrEmpty(_field.Value))
				{
					return _field.Value;
				}
				return null;
			}
			set
			{
				EnsureChildControls();
				_field.Value = value;
			}
		}

		protected override void CreateChildControls()
		{
			_field = new System.Web.UI.WebControls.HiddenField();
			// A fixed ID keeps the child's client id stable.
			_field.ID = "f";
			Controls.Add(_field);
		}

		public override void Focus()
		{
			EnsureChildControls();
			base.Focus();
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// Only the hidden input is written, with no wrapping markup.
			_field.RenderControl(writer);

		}

		protected void CustomServerValidation(object source, ServerValidateEventArgs args)
		{
			if (ValidationError == null)
			{
				args.IsValid = true;
			}
			else
			{
				args.IsValid = false;
			}
		}


		public override string ValidationError
		{
			get
			{
				EnsureChildControls();
				return string.Empty;
			}
			set
			{
				EnsureChildControls();
			}
		}

		[DefaultValue(false)]
		[Bindable(true)]
		public override bool Required
		{
			get
			{
				EnsureChildControls();
				// The field is never required, and the setter discards what it is given.
				return false;
			}
			set
			{
				EnsureChildControls();
			}
		}
	}
}
