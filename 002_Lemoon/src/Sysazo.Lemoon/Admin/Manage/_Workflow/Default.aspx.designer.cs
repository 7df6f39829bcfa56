namespace Sysazo.Lemoon.Admin.Manage._Workflow
{
    public partial class Default
    {
        protected Sysazo.Lemoon.Web.UI.Admin.WebControls.BulkButton delete;
        protected System.Web.UI.HtmlControls.HtmlTableRow dnoitems;
        protected System.Web.UI.WebControls.Repeater workflows;
    }
}
