/*
 * Binds RadioButtonsField<T> to string values and registers it with the designer as the Radio
 * field type.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Lemoon.Model;

namespace Sysazo.Lemoon.Web.UI.WebControls
{
    [DesignField("<div class=\"fieldcontrol\"></div>",
        Area = null,
        CustomDataType = "Radio",
        LayoutCss = new[] { "VerticalAlign", "HorizontalAlign" })]
    public class RadioButtonsField : RadioButtonsField<string>
    {
    }
}
