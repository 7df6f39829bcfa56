namespace Sysazo.Lemoon.Admin._Content
{
    public partial class Convert
    {
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Fieldset fieldset;

        protected global::Sysazo.Lemoon.Web.UI.WebControls.SelectField destination;

        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Button save;

        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Anchor cancel;
    }
}
