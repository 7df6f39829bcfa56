/*
 * Shows stored HTML as read-only content in a form. Value is a plain auto-property that Render
 * writes into a "text" div as it is. An "info" div follows when a description or validation error
 * exists. There are no child controls, no client value, and the field can never be required.
 */
using System;
using System.ComponentModel;

using Sysazo.Core.Helpers;
using Sysazo.Lemoon.Model;

namespace Sysazo.Lemoon.Web.UI.WebControls
{
	[DesignField("<div class=\"fieldcontrol htmlfield\"></div>", Area = "form", CustomDataType = "HtmlText")]
	public class HtmlField : FormField<string>
	{

		#region Properties
		protected string _label { get; set; }

		public override string ClientValue
		{
			get
			{
				return string.Empty;
			}
		}

		[DefaultValue(false)]
		[Bindable(true)]
		public override bool Required
		{
			get
			{
				return false;
			}
			set
			{
				return;
			}
		}

		public override string Text
		{
			get { return Value; }
			set { Value = value; }
		}

		[DefaultValue(null)]
		[Bindable(true)]
		[DesignProperty("html",
			Action = "$control.html(decodeURI($sender.val()));")]
		public override string Value
		{
			get;
			set;
		}

		public override string ValidationError
		{
			get;
			set;
		}

		#endregion Properties


		#region Methods

		protected override void Render(System.Web.UI.HtmlTextWriter writer)
		{
			WriteWrapperHead(writer);
			// Value is written as is, so its markup renders as HTML; a null Value gives an empty
			// div.
			writer.Write("<div class=\"text\">" + Value + "</div>");

			if (!String.IsNullOrEmpty(Description) || !String.IsNullOrEmpty(ValidationError))
			{
				writer.WriteBeginTag("div");
				writer.WriteAttribute("class", "info");
				writer.Write('>');
				// A validation error takes precedence over the description.
				if (!String.IsNullOrEmpty(ValidationError))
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

		#endregion Methods

	}
}
