/*
 * Renders a text field as a multi-line text area: after the inherited CreateChildControls builds
 * the field's children, the input box's text mode is switched to multi-line.
 */
using System.ComponentModel.DataAnnotations;
using System.Web.UI.WebControls;
using Sysazo.Lemoon.Model;

namespace Sysazo.Lemoon.Web.UI.WebControls
{
    /// <summary>
    /// A multi-line text field (a text area).
    /// </summary>
    [DesignField(@"<textarea class=""fieldcontrol"" rows=""3"" disabled=""disabled""></textarea>", DataType = DataType.MultilineText, LayoutCss = new[] { "TextboxSmall", "TextboxMedium", "TextboxLarge" })]
    public class TextareaField : TextField
    {
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            _field.TextMode = TextBoxMode.MultiLine;
        }
    }
}
