namespace Sysazo.Lemoon.Admin.Manage._Workflow
{
    public partial class _Edit
    {
        protected Sysazo.Lemoon.Web.UI.Admin.WebControls.Fieldset edit;
        protected Sysazo.Lemoon.Web.UI.WebControls.TextField name;
        protected Sysazo.Lemoon.Web.UI.Admin.WebControls.RolesField roles;
        protected Sysazo.Lemoon.Web.UI.Admin.WebControls.Button save;
        protected Sysazo.Lemoon.Web.UI.Admin.WebControls.Anchor cancel;
    }
}
