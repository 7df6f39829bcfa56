/*
 * Shows a labelled, read-only value. Render writes the label text and Value between the base
 * wrapper head and foot, then an info line. There is no input, so ClientValue is empty and
 * Required is always false. Text and Value share one stored string, and ValidationError is a plain
 * property with no validator behind it.
 */
using System.ComponentModel;
using System.Web.UI;
using Sysazo.Core.Helpers;
using Sysazo.Lemoon.Model;

namespace Sysazo.Lemoon.Web.UI.WebControls
{
    [DesignField(@"<div class=""fieldcontrol""></div>", CustomDataType = "ReadOnly")]
    public class LabelField : FormField<string>
    {
        protected string _label
        {
            get;
            set;
        }

        public override string ClientValue
        {
            get
            {
                return string.Empty;
            }
        }

        [Bindable(true), DefaultValue(false)]
        public override bool Required
        {
            get
            {
                return false;
            }
            // Ignores writes, so setting Required has no effect.
            set
            {

            }
        }

        public override string Text
        {
            get
            {
                return this.Value;
            }
            set
            {
                this.Value = value;
            }
        }

        [Bindable(true), DefaultValue(null)]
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

        protected override void Render(HtmlTextWriter writer)
        {
            WriteWrapperHead(writer);

            writer.Write("<label>" + this.Label + "</label>");
            writer.Write("<div class=\"text\">" + this.Value + "</div>");

            // The info line appears when a description or an error exists, and the error takes
            // precedence over the description.
            if (!string.IsNullOrEmpty(this.Description) || !string.IsNullOrEmpty(this.ValidationError))
            {
                writer.WriteBeginTag("div");
                writer.WriteAttribute("class", "info");
                writer.Write('>');
                if (!string.IsNullOrEmpty(this.ValidationError))
                {
                    writer.Write(this.ValidationError);
                }
                else
                {
                    writer.Write(this.Description);
                }
                writer.WriteEndTag("div");
            }

            WriteWrapperFoot(writer);
        }
    }
}
