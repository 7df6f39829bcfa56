/*
 * Binds SelectManyField<T> to string values and registers it with the designer as a five-row
 * multiple select.
 */
using Sysazo.Lemoon.Model;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Sysazo.Lemoon.Web.UI.WebControls
{
    [DesignField("<select size=\"5\" class=\"fieldcontrol\" multiple=\"multiple\"></select>",
        Area = null,
        CustomDataType = "SelectMany",
        LayoutCss = new[] { "SelectSmall", "SelectMedium", "SelectLarge" })]
    public class SelectManyField : SelectManyField<string>
    {
    }
}
