namespace Sysazo.Lemoon.Admin.Manage._User
{
    public partial class Edit
    {
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Fieldset edit;
        protected global::Sysazo.Lemoon.Web.UI.WebControls.TextField name;
        protected global::Sysazo.Lemoon.Web.UI.WebControls.TextField username;
        protected global::Sysazo.Lemoon.Web.UI.WebControls.EmailField email;
        protected global::Sysazo.Lemoon.Web.UI.WebControls.PasswordField password;
        protected global::Sysazo.Lemoon.Web.UI.WebControls.PasswordField repeatpassword;
        protected global::Sysazo.Lemoon.Web.UI.WebControls.TextField description;
        protected global::Sysazo.Lemoon.Web.UI.WebControls.BooleanField admin;
        protected global::Sysazo.Lemoon.Web.UI.WebControls.BooleanField enabled;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.RolesField roles;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.ContentField publicstartpage;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Fieldset w_edit;
        protected global::Sysazo.Lemoon.Web.UI.WebControls.LabelField w_name;
        protected global::Sysazo.Lemoon.Web.UI.WebControls.LabelField w_username;
        protected global::Sysazo.Lemoon.Web.UI.WebControls.LabelField w_email;
        protected global::Sysazo.Lemoon.Web.UI.WebControls.LabelField w_description;
        protected global::Sysazo.Lemoon.Web.UI.WebControls.BooleanField w_admin;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Fieldset policy;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.AllowDenyField policy0;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.AllowDenyField policy1;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.AllowDenyField policy2;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.AllowDenyField policy3;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.AllowDenyField policy4;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.AllowDenyField policy5;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.AllowDenyField policy6;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.AllowDenyField policy7;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.AllowDenyField policy8;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.AllowDenyField policy9;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.AllowDenyField policy10;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.AllowDenyField policy11;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.AllowDenyField policy12;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.AllowDenyField policy13;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.AllowDenyField policy14;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.AllowDenyField policy15;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.AllowDenyField policy16;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.AllowDenyField policy17;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Fieldset metadatatab;
        protected global::Sysazo.Lemoon.Admin.Controls.MetaData metadata;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Button save;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Button w_save;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.LinkButton w_synchronize;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.LinkButton delete;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Button restore;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Anchor cancel;
    }
}
