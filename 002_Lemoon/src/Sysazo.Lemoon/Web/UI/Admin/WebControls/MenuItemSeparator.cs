/*
 * Renders an empty li with class "separator" between menu entries.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Lemoon.Helpers;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    [ParseChildren(false)]
    public class MenuItemSeparator : WebControl
    {

        #region Rendering

        protected override void Render(HtmlTextWriter writer)
        {
            // AddAttribute queues the class so that RenderBeginTag applies it to the li.
            writer.AddAttribute("class", "separator");
            writer.RenderBeginTag("li");

            writer.WriteEndTag("li");
        }
        #endregion

    }
}
