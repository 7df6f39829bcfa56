/*
 * Multi-select picker field for content items, folders and files, built on an ASP.NET ListBox
 * whose options hold content keys. Server code fills the options through Value or Text. An
 * onsubmit statement selects every option before posting, so the whole list is sent. On postback,
 * Value and Text read the raw form values rather than the ListBox, which keeps no view state. Two
 * server-only validators back Required and ValidationError. Render combines Pickers, validity and
 * the description into the wrapper's CSS classes, icons and info text.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.WebControls;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
	/// <summary>
	/// A content field, allowing the user to pick one or more contents, folders and files.
	/// </summary>
	[DesignField("<span class=\"icon-32 selector content\"></span>", Area = "contenttype", CustomDataType = "Pages")]
	public class ContentsField : FormField<List<ContentRef>>
	{
		public ContentsField()
		{
			// All three sections are enabled by default; Render takes its main CSS class and its
			// open icons from these flags.
			Pickers = ContentSection.Content | ContentSection.Folders | ContentSection.Files;
		}

		public override string ClientValue
		{
			get
			{
				EnsureChildControls();
				// jQuery gives null for a multi-select with nothing selected, so the fallback to
				// an empty array keeps join from failing and yields an empty string.
				return string.Format("($('#{0}').val() || []).join(', ')", _field.ClientID);
			}
		}

		/// <summary>
		/// The type of resources to let the editor pick.
		/// </summary>
		public virtual ContentSection Pickers { get; set; }

		/// <summary>
		/// Gets a boolean value indicating whether the content picker allows for site picking or not.
		/// </summary>
		private bool AllowSiteSelection
		{
			// Enabling folder picking also enables site picking, which Render exposes as the
			// "site" CSS class.
			get { return (Pickers & ContentSection.Folders) == ContentSection.Folders; }
		}

		/// <summary>
		/// Gets or sets a boolean value indicating whether or not the content picker is currently served as an inner content picker (i.e. a popup picker within another content picker.
		/// </summary>
		/// <value>Defaults to false.</value>
		public bool IsInnerPicker { get; set; }

		/// <summary>
		/// Get/sets the current value of the field.
		/// </summary>
		[Bindable(true)]
		[DefaultValue(null)]
		public override List<ContentRef> Value
		{
			get
			{
				EnsureChildControls();
				// The list is built fresh from the posted keys, so the getter never returns null:
				// with nothing posted it returns an empty list, and each entry carries only its
				// Key.
				var result = new List<ContentRef>();
				if (FormValues != null)
					foreach (string key in FormValues)
						result.Add(new ContentRef { Key = key });
				return result;
			}
			set
			{
				EnsureChildControls();
				// Options are rebuilt from scratch on every set because the ListBox keeps no view
				// state.
				_field.Items.Clear();
				if (!CollectionHelper.IsNullOrEmpty(value))
					foreach (ContentRef c in value)
						if (c.Value != null)
							_field.Items.Add(new ListItem(ContentHelper.MenuTitle(c.Value), c.Key));
			}
		}

		/// <summary>
		/// Get the currently selected keys from the form post values.
		/// </summary>
		public string[] FormValues { get { return HttpContext.Current.Request.Form.GetValues(_field.UniqueID); } }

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
				_custom.ErrorMessage = value;
				// A null message disables the custom validator and marks it valid; any other
				// message enables it and marks it invalid at once, so Render shows the error
				// without waiting for Page.Validate.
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
					return CollectionHelper.Join(FormValues, ",", x => x);
				return null;
			}
			set
			{
				EnsureChildControls();
				var result = new List<ContentRef>();
				if (value != null)
				{
					// Split does not trim, so "a, b" yields the keys "a" and " b".
					var keys = value.Split(',');
					foreach (var key in keys)
						result.Add(new ContentRef { Key = key });
				}
				// Routed through the Value setter, so any key whose ContentRef.Value is null gets
				// no option.
				Value = result;
			}

		}

		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);
			EnsureChildControls();

			if (!Page.ClientScript.IsClientScriptBlockRegistered("lemoon.picker"))
				Page.ClientScript.RegisterClientScriptInclude("lemoon.picker", ResolveUrl("~/admin/js/lemoon.picker.js"));
		}

		private ListBox _field;
		private Label _label;
		private CustomValidator _custom;
		private RequiredFieldValidator _required;

		protected override void CreateChildControls()
		{
			_field = new ListBox();
			_field.ID = "v";
			_field.SelectionMode = ListSelectionMode.Multiple;
			// With view state off, options exist only when Value or Text fills them during the
			// request; the posted selection is read straight from the form.
			_field.EnableViewState = false;
			Controls.Add(_field);

			_label = new Label();
			_label.ID = "l";
			_label.AssociatedControlID = _field.ID;
			Controls.Add(_label);

			_custom = new CustomValidator();
			_custom.ID = "c";
			// Both validators target the ListBox and have client script turned off, so validation
			// runs only on the server.
			_custom.ControlToValidate = _field.ID;
			_custom.EnableClientScript = false;
			_custom.Enabled = false;
			_custom.ServerValidate += CustomServerValidation;
			Controls.Add(_custom);

			_required = new RequiredFieldValidator();
			_required.ID = "r";
			_required.ControlToValidate = _field.ID;
			_required.EnableClientScript = false;
			_required.Enabled = false;
			Controls.Add(_required);
		}

		protected override void OnPreRender(System.EventArgs e)
		{
			base.OnPreRender(e);

			_label.Text = Label;
			// Label is read here rather than in CreateChildControls, so a Label set after the
			// child controls were built still reaches the label text and the required message.
			_required.ErrorMessage = string.Format(Resources.ValidatorRequired, Label);

			// Before each submit, every option of every multi picker on the page is marked
			// selected. This makes the browser post all picked items in their listed order, not
			// only the highlighted ones, which is what FormValues relies on.
			if (!Page.ClientScript.IsOnSubmitStatementRegistered("multipickersubmit"))
				Page.ClientScript.RegisterOnSubmitStatement(typeof(Page), "multipickersubmit", @"
$('.field.picker.multi option').each(function() {
    $(this).attr('selected', true); 
});");
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// Only one main class is emitted, chosen in the order content, folder, file, and it
			// stays "content" when no flag is set; for example, Folders | Files gives "folder".
			string fieldPickers = "content";
			if ((Pickers & ContentSection.Content) == ContentSection.Content)
				fieldPickers = "content";
			else if ((Pickers & ContentSection.Folders) == ContentSection.Folders)
				fieldPickers = "folder";
			else if ((Pickers & ContentSection.Files) == ContentSection.Files)
				fieldPickers = "file";

			var classes = new List<string> { "field", "picker", "multi", fieldPickers };
			if (AllowSiteSelection)
				classes.Add("site");
			if (IsInnerPicker)
				classes.Add("inner");
			if (Required)
				classes.Add("required");
			if (!IsValid)
				classes.Add("error");

			writer.AddAttribute("class", CollectionHelper.Join(classes, " ", x => x));
			writer.RenderBeginTag("div");

			_label.RenderControl(writer);
			_field.RenderControl(writer);

			writer.WriteBeginTag("div");
			writer.WriteAttribute("class", "picker-icons");
			writer.Write('>');

			// Unlike the main class, one open icon is written for each flag that is set.
			if ((Pickers & ContentSection.Content) == ContentSection.Content)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "icon-12 content open-picker");
				writer.AddAttribute(HtmlTextWriterAttribute.Title, Resources.ClickToSelect);
				writer.RenderBeginTag(HtmlTextWriterTag.Span);
				writer.RenderEndTag();
			}
			if ((Pickers & ContentSection.Folders) == ContentSection.Folders)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "icon-12 folder open-picker");
				writer.AddAttribute(HtmlTextWriterAttribute.Title, Resources.ClickToSelect);
				writer.RenderBeginTag(HtmlTextWriterTag.Span);
				writer.RenderEndTag();
			}
			if ((Pickers & ContentSection.Files) == ContentSection.Files)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "icon-12 file open-picker");
				writer.AddAttribute(HtmlTextWriterAttribute.Title, Resources.ClickToSelect);
				writer.RenderBeginTag(HtmlTextWriterTag.Span);
				writer.RenderEndTag();
			}

			writer.AddAttribute(HtmlTextWriterAttribute.Class, "icon-12 delete clear-picker");
			writer.AddAttribute(HtmlTextWriterAttribute.Title, Resources.Clear);
			writer.RenderBeginTag(HtmlTextWriterTag.Span);
			writer.RenderEndTag();

			writer.WriteBreak();

			writer.AddAttribute(HtmlTextWriterAttribute.Class, "icon-12 arrow-up");
			writer.AddAttribute(HtmlTextWriterAttribute.Title, Resources.MoveUp);
			writer.RenderBeginTag(HtmlTextWriterTag.Span);
			writer.RenderEndTag();

			writer.AddAttribute(HtmlTextWriterAttribute.Class, "icon-12 arrow-down");
			writer.AddAttribute(HtmlTextWriterAttribute.Title, Resources.MoveDown);
			writer.RenderBeginTag(HtmlTextWriterTag.Span);
			writer.RenderEndTag();

			writer.WriteEndTag("div");

			if (!IsValid || !string.IsNullOrEmpty(Description))
			{
				writer.AddAttribute("class", "info");
				writer.RenderBeginTag("div");
				// At most one message is shown: the required error first, then the custom
				// ValidationError, then the description.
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
			// Keeps the custom validator invalid for as long as a ValidationError message is set.
			args.IsValid = ValidationError == null;
		}

	}
}
