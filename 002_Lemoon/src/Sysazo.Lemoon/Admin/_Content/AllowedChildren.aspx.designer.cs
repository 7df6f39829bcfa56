namespace Sysazo.Lemoon.Admin._Content
{
    public partial class AllowedChildren
    {
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Fieldset fieldset;

        protected global::Sysazo.Lemoon.Web.UI.WebControls.RadioButtonsField category;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl allowedChildren;

        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Button save;

        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Anchor cancel;
    }
}
