namespace Sysazo.Lemoon.Admin.Comments
{
    public partial class Edit
    {
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Fieldset edit;

        protected global::Sysazo.Lemoon.Web.UI.WebControls.TextField name;

        protected global::Sysazo.Lemoon.Web.UI.WebControls.EmailField email;

        protected global::Sysazo.Lemoon.Web.UI.WebControls.UrlField url;

        protected global::Sysazo.Lemoon.Web.UI.WebControls.TextField text;

        protected global::Sysazo.Lemoon.Web.UI.WebControls.RadioButtonsField status;

        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Button save;

        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.LinkButton delete;

        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Anchor cancel;
    }
}
