namespace Sysazo.Lemoon.Admin.Manage._User
{
    public partial class Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlAnchor searchAll;
        protected global::System.Web.UI.HtmlControls.HtmlAnchor searchEnabled;
        protected global::System.Web.UI.HtmlControls.HtmlAnchor searchDisabled;
        protected global::System.Web.UI.HtmlControls.HtmlAnchor searchDeleted;
        protected global::System.Web.UI.WebControls.TextBox phrase;
        protected global::System.Web.UI.WebControls.Localize name;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.BulkButton delete;
        protected global::System.Web.UI.WebControls.Repeater users;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.PageNumbers pagenumbers;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.PageSizer pagesizer;
    }
}
