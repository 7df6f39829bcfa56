namespace Sysazo.Lemoon.Admin.Manage._Content
{
    public partial class Default
    {
        protected Sysazo.Lemoon.Web.UI.Admin.WebControls.Fieldset @field;
        protected System.Web.UI.WebControls.Localize templateHead;
        protected System.Web.UI.WebControls.Repeater types;
    }
}
