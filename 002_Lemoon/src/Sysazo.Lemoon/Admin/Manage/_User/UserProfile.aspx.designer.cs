namespace Sysazo.Lemoon.Admin.Manage._User
{
    public partial class UserProfile
    {
        protected Sysazo.Lemoon.Web.UI.Admin.WebControls.Fieldset fieldset;
        protected Sysazo.Lemoon.Web.UI.WebControls.RadioButtonsField languages;
        protected Sysazo.Lemoon.Web.UI.WebControls.BooleanField developerMode;
        protected Sysazo.Lemoon.Web.UI.Admin.WebControls.Button save;
        protected Sysazo.Lemoon.Web.UI.Admin.WebControls.Anchor cancel;
    }
}
