/*
 * Binds SelectField<T> to int values and registers it with the designer for the contenttype area,
 * previewed as a 200px-wide select.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Lemoon.Model;

namespace Sysazo.Lemoon.Web.UI.WebControls
{
    [DesignField("<select size=\"1\" class=\"fieldcontrol\" style=\"width:200px\" disabled=\"disabled\"></select>",
        Area = "contenttype",
        CustomDataType = "Select",
        LayoutCss = new[] { "SelectSmall", "SelectMedium", "SelectLarge" })]
    public class SelectIntegerField : SelectField<int>
    {
    }
}
