/*
 * Renders a "buttons" div with only its visible children of the four button kinds, in order. Other
 * children are not written. Separators go between them, so the row reads like a spoken list ending
 * in the ButtonsOr resource text.
 */
using System.Web.UI;
using Sysazo.Lemoon.Web.UI.WebControls;
using System.Web.UI.WebControls;
using Sysazo.Lemoon.Properties;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    [ParseChildren(false)]
    public class Buttons : WebControlBase
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute("class", "buttons" + (CssClass != null ? " " + CssClass : string.Empty));
            writer.RenderBeginTag("div");
            // The first pass counts the visible button children, so the second pass can tell which
            // one is second to last.
            int count = 0;
            foreach (Control control in Controls)
            {
                if (control is Button || control is HtmlButton || control is LinkButton || control is Anchor)
                {
                    if (control.Visible)
                        count++;
                }
            }
            int currentCount = 0;
            foreach (Control control in Controls)
            {
                if (control is Button || control is HtmlButton || control is LinkButton || control is Anchor)
                {
                    if (control.Visible)
                    {
                        control.RenderControl(writer);
                        currentCount++;
                        // After the second-to-last button comes the ButtonsOr separator, marked
                        // "last" unless it follows the first button. Other commas appear only
                        // after buttons two onward. Three buttons give B1 B2 or B3. Four give B1
                        // B2, B3 or B4. Two give B1 or B2.
                        if (currentCount == count - 1)
                        {
                            if (currentCount == 1)
                                writer.Write(string.Format(@"<div class=""separator"">{0}</div>", Resources.ButtonsOr));
                            else
                                writer.Write(string.Format(@"<div class=""separator last"">{0}</div>", Resources.ButtonsOr));
                        }
                        else if (currentCount < count && currentCount > 1)
                            writer.Write(@"<div class=""separator"">,</div>");
                    }
                }
            }
            writer.WriteEndTag("div");
        }
    }
}
