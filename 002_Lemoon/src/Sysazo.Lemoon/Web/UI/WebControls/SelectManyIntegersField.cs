/*
 * Binds SelectManyField<T> to int values and registers it with the designer for the contenttype
 * area, as a 200px-wide list.
 */
using Sysazo.Lemoon.Model;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Sysazo.Lemoon.Web.UI.WebControls
{
    [DesignField("<select size=\"5\" class=\"fieldcontrol\" style=\"width:200px\"></select>",
        Area = "contenttype",
        CustomDataType = "SelectMany",
        LayoutCss = new[] { "SelectSmall", "SelectMedium", "SelectLarge" })]
    public class SelectManyIntegersField : SelectManyField<int>
    {
    }
}
