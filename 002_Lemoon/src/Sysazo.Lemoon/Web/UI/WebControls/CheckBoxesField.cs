/*
 * Wraps a CheckBoxList as a form field whose value is the list of checked item values, each
 * converted to T through PersistanceHelper. Child controls are built lazily by
 * CreateChildControls, so every member that touches them first calls EnsureChildControls. These
 * are the list, its label and a server-side validator that needs at least one checked box.
 * OnPreRender copies the field's Label into the label text and the required message. Render then
 * writes the label, the list inside a "group" div and an optional "info" div. CheckBoxesField
 * fixes T to String for the designer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

using Sysazo.Core.Helpers;
using Sysazo.Core.Properties;
using Sysazo.Lemoon.Model;

namespace Sysazo.Lemoon.Web.UI.WebControls
{
	public abstract class CheckBoxesField<T> : FormField<List<T>>, IListField<T>
	{


		#region Private Fields

		private CheckBoxList _field;
		private Label _label;
		/// <summary>
		/// Starts disabled and has client script off, so it only checks on the server and only once
		/// Required is set to true.
		/// </summary>
		private RequiredFieldValidatorForCheckBoxLists _required;

		#endregion Private Fields


		#region Events

		/// <summary>
		/// Raised from the inner list's SelectedIndexChanged, with this field rather than the
		/// CheckBoxList as sender.
		/// </summary>
		public event EventHandler SelectedIndexChanged;

		#endregion Events


		#region Properties

		public override string ClientValue
		{
			get
			{
				EnsureChildControls();

				// Builds a jQuery expression for client script; the || [] fallback gives an empty
				// array when val() yields nothing, so join still returns a string.
				return StringHelper.NamedFormat("($('#{clientid}').val() || []).join(',')", new { clientid = _field.ClientID });
			}
		}

		public override string ValidationError
		{
			get
			{
				// Always null, and the setter drops its input, so this field never shows a custom
				// error message.
				return null;
			}

			set
			{
				return;
			}
		}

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

		public override string Text
		{
			// Round-trips the whole list through PersistanceHelper's string form, the same helper
			// used for the single item values.
			get { return PersistanceHelper.ConvertToString(Value); }
			set { Value = PersistanceHelper.ConvertFromString<List<T>>(value); }
		}

		[DesignProperty("selectmany",
			Action = "\r\nvar encoded = $.toJSON(unescape($sender.val())); \r\nvar items = eval('(' + $.evalJSON(encoded) + ')'); \r\n$control.html('');\r\nvar output = []; \r\n$(items).each(function(i) { \r\n    output.push('<div><input type=\"checkbox\" ' + (items[i].Selected == '0' ? '' : 'checked=\"checked\"') + '/> <label>' + items[i].Name + '</label></div>');\r\n}); \r\n$control.html(output.join(''));")]
		public override List<T> Value
		{
			get
			{
				EnsureChildControls();

				List<T> value = new List<T>();

				foreach (ListItem item in _field.Items)
				{
					if (item.Selected)
					{
						// Item values are kept as strings on the CheckBoxList, so each checked one
						// is converted back to T; nothing checked gives an empty list, never null.
						value.Add(PersistanceHelper.ConvertFromString<T>(item.Value));
					}
				}

				return value;
			}
			set
			{
				EnsureChildControls();

				if (value != null)
				{
					if (_field.Items.Count > 0)
					{
						foreach (ListItem item in _field.Items)
						{
							// Only ever sets Selected to true: items whose value is not in the
							// list keep their current state, and a null list changes nothing. For
							// T of String, an item with value "a" is checked when the list
							// contains "a".
							if (value.Contains(PersistanceHelper.ConvertFromString<T>(item.Value)))
							{
								item.Selected = true;
							}
						}
					}
				}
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
					items.Add(new ListItem<T>(item.Text, PersistanceHelper.ConvertFromString<T>(item.Value), item.Enabled));
				}
				return items;
			}
			set
			{
				EnsureChildControls();

				// Replaces all items; each value is stored as its PersistanceHelper string so
				// Value and Items can convert it back, and Enabled is carried over.
				_field.Items.Clear();
				foreach (ListItem<T> item in value)
				{
					_field.Items.Add(new ListItem(item.Text, PersistanceHelper.ConvertToString(item.Value), item.Enabled));
				}
			}
		}

		#endregion Properties


		#region Methods

		protected override void CreateChildControls()
		{
			_field = new CheckBoxList();
			// The label and validator refer to the list by this ID, so AssociatedControlID and
			// ControlToValidate depend on it.
			_field.ID = "f";
			_field.RepeatLayout = RepeatLayout.Flow;
			_field.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
			Controls.Add(_field);

			_label = new Label();
			_label.ID = "l";
			_label.AssociatedControlID = _field.ID;
			Controls.Add(_label);

			_required = new RequiredFieldValidatorForCheckBoxLists();
			_required.ID = "r";
			_required.ControlToValidate = _field.ID;
			_required.EnableClientScript = false;
			_required.Enabled = false;
			Controls.Add(_required);
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			_label.Text = Label;
			// Set at prerender so the label and the message use the Label value as it stands after
			// the page's event handling.
			_required.ErrorMessage = string.Format(Resources.Validation_Required, Label);
			_field.CssClass = "checkbox";
		}

		protected override void Render(HtmlTextWriter writer)
		{
			WriteWrapperHead(writer);

			_label.RenderControl(writer);

			writer.WriteBeginTag("div");
			writer.WriteAttribute("class", "group");
			writer.Write('>');
			_field.RenderControl(writer);
			writer.WriteEndTag("div");

			// The info div appears when the field is invalid or has a description; a failed
			// required check shows its message, otherwise the description is written.
			if (!IsValid || !String.IsNullOrEmpty(Description))
			{
				writer.WriteBeginTag("div");
				writer.WriteAttribute("class", "info");
				writer.Write('>');
				if (!_required.IsValid)
				{
					writer.Write(_required.ErrorMessage);
				}
				else
				{
					writer.Write(Description);
				}
				writer.WriteEndTag("div");
			}

			WriteWrapperFoot(writer);
		}

		protected void RequiredServerValidation(Object source, ServerValidateEventArgs args)
		{
			// Passes only when at least one item is checked, reading the selection through Value.
			if (Value.Count == 0)
			{
				args.IsValid = false;
			}
			else
			{
				args.IsValid = true;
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

		/// <summary>
		/// Forwards the list's event to SelectedIndexChanged subscribers; subclasses can override
		/// to react before or instead of raising it.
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

	[DesignField("<div class=\"fieldcontrol\"></div>", Area = null, CustomDataType = "CheckBoxList", LayoutCss = new[] { "VerticalAlign", "HorizontalAlign" })]
	public class CheckBoxesField : CheckBoxesField<String>
	{
	}
}
