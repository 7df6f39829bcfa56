/*
 * Wraps a DropDownList as a form field holding one value of type T, stored as the option's string
 * value and converted with PersistanceHelper. CreateChildControls builds the list, a label, a
 * required validator and a custom validator, all server-side only, and each property calls
 * EnsureChildControls first. Setting ValidationError turns the custom validator on and marks it
 * failed. Render shows that error in an "info" div unless the required message takes priority.
 * OnPreRender pushes Label and Width into the children before rendering. SelectDoubleField fixes T
 * to nullable Double.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Core.Helpers;
using Sysazo.Core.Properties;
using Sysazo.Lemoon.Model;

namespace Sysazo.Lemoon.Web.UI.WebControls
{
	public abstract class SelectField<T> : FormField<T>, IListField<T>
	{


		#region Private Fields

		/// <summary>
		/// Carries an error message set from outside; enabled and invalid only while
		/// ValidationError is non-null.
		/// </summary>
		private CustomValidator _custom;
		private DropDownList _field;
		private Label _label;
		private RequiredFieldValidator _required;

		#endregion Private Fields


		#region Events

		/// <summary>
		/// Raised from the drop-down's SelectedIndexChanged, with this field as sender.
		/// </summary>
		public event EventHandler SelectedIndexChanged;

		#endregion Events


		#region Properties

		public override string ClientValue
		{
			get
			{
				EnsureChildControls();

				return StringHelper.NamedFormat("$('#{clientid}').val()", new { clientid = _field.ClientID });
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

				// A null message clears the error by disabling the validator and marking it valid.
				// Any other message, even an empty one, enables it and marks it failed at once,
				// without waiting for page validation.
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

		[DefaultValue(false)]
		[Bindable(true)]
		[DesignProperty("checkbox",
			Action = "LemoonDesigner.SetRequiredState($sender.val() == '1');")]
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

		public List<ListItem<T>> Items
		{
			get
			{
				EnsureChildControls();

				List<ListItem<T>> items = new List<ListItem<T>>();
				foreach (ListItem item in _field.Items)
				{
					// Only text and value are copied; item Enabled state is neither read here nor
					// written in the setter.
					items.Add(new ListItem<T>(item.Text, PersistanceHelper.ConvertFromString<T>(item.Value)));
				}
				return items;
			}
			set
			{
				EnsureChildControls();

				// Clearing also removes the current selection, so a Value set earlier has to be
				// set again after this.
				_field.Items.Clear();
				foreach (ListItem<T> item in value)
				{
					_field.Items.Add(new ListItem(item.Text, PersistanceHelper.ConvertToString(item.Value)));
				}
			}
		}

		public override string Text
		{
			get
			{
				return PersistanceHelper.ConvertToString(Value);
			}
			set
			{
				Value = PersistanceHelper.ConvertFromString<T>(value);
			}
		}

		[DesignProperty("textbox",
			Action = "$control.width($sender.val());")]
		public override Unit Width
		{
			get
			{
				return base.Width;
			}
			set
			{
				base.Width = value;
			}
		}

		[DesignProperty("select",
			Action = "\r\nvar encoded = $.toJSON(unescape($sender.val())); \r\nvar items = eval('(' + $.evalJSON(encoded) + ')'); \r\n$control.find('option').remove(); \r\nvar output = []; \r\n$(items).each(function(i) { \r\n    output.push('<option value=\"' + items[i].Value + '\" ' + (items[i].Selected == '0' ? '' : 'selected=\"selected\"') + '>' + items[i].Name + '</option>'); \r\n}); \r\n$control.html(output.join(''));")]
		public override T Value
		{
			get
			{
				EnsureChildControls();
				// Reads the selected option's string value; with nothing selected SelectedValue is
				// an empty string, which is still passed to ConvertFromString.
				return PersistanceHelper.ConvertFromString<T>(_field.SelectedValue);
			}
			set
			{
				EnsureChildControls();
				// When options exist, ASP.NET's ListControl rejects a string matching none of them
				// with an ArgumentOutOfRangeException.
				_field.SelectedValue = PersistanceHelper.ConvertToString(value);
			}
		}

		[DefaultValue(false)]
		public bool AutoPostBack
		{
			get
			{
				EnsureChildControls();
				return _field.AutoPostBack;
			}
			set
			{
				EnsureChildControls();
				_field.AutoPostBack = value;
			}
		}


		#endregion Properties


		#region Methods

		protected override void CreateChildControls()
		{
			_field = new DropDownList();
			_field.ID = "f";
			_field.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
			Controls.Add(_field);

			_label = new Label();
			_label.ID = "l";
			_label.AssociatedControlID = _field.ID;
			Controls.Add(_label);

			_required = new RequiredFieldValidator();
			_required.ID = "r";
			_required.ControlToValidate = _field.ID;
			_required.EnableClientScript = false;
			// Both validators start disabled and run only on the server; Required and
			// ValidationError switch them on.
			_required.Enabled = false;
			Controls.Add(_required);

			_custom = new CustomValidator();
			_custom.ID = "c";
			_custom.ControlToValidate = _field.ID;
			_custom.EnableClientScript = false;
			_custom.Enabled = false;
			// Re-checks the ValidationError state whenever the page validates, so a message set
			// earlier stays a failure.
			_custom.ServerValidate += new ServerValidateEventHandler(CustomServerValidation);
			Controls.Add(_custom);
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			_label.Text = Label;
			// Copied at prerender, so the Width set on this field sizes the drop-down itself.
			_field.Width = Width;
			_required.ErrorMessage = string.Format(Resources.Validation_Required, Label);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			WriteWrapperHead(writer);
			_label.RenderControl(writer);
			_field.RenderControl(writer);

			// Message priority is a failed required check, then ValidationError, then Description.
			// With Required satisfied and a non-null ValidationError, that error is printed
			// instead of the description.
			if (!IsValid || !String.IsNullOrEmpty(Description))
			{
				writer.AddAttribute("class", "info");
				writer.RenderBeginTag("div");
				if (!_required.IsValid)
				{
					writer.Write(_required.ErrorMessage);
				}
				else if (!String.IsNullOrEmpty(ValidationError))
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

		protected void CustomServerValidation(Object source, ServerValidateEventArgs args)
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

		/// <summary>
		/// Forwards the drop-down's event to SelectedIndexChanged subscribers; subclasses can
		/// override to react before or instead of raising it.
		/// </summary>
		protected virtual void OnSelectedIndexChanged(object sender, EventArgs e)
		{
			if (SelectedIndexChanged != null)
			{
				SelectedIndexChanged(this, e);
			}
		}

		#endregion Methods
	}

	[DesignField("<select size=\"1\" class=\"fieldcontrol\" style=\"width:200px\" disabled=\"disabled\"></select>", Area = "contenttype", CustomDataType = "Select", LayoutCss = new[] { "SelectSmall", "SelectMedium", "SelectLarge" })]
	public class SelectDoubleField : SelectField<Double?>
	{
	}
}
