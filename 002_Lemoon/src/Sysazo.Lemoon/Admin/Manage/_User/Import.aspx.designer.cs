namespace Sysazo.Lemoon.Admin.Manage._User
{
    public partial class Import
    {
        protected Sysazo.Lemoon.Web.UI.Admin.WebControls.Fieldset fieldset;
        protected System.Web.UI.WebControls.TextBox phrase;
        protected Sysazo.Lemoon.Web.UI.Admin.WebControls.BulkButton import;
        protected System.Web.UI.HtmlControls.HtmlTableRow noresult;
        protected System.Web.UI.WebControls.Literal noresulttext;
        protected System.Web.UI.WebControls.Repeater users;
        protected Sysazo.Lemoon.Web.UI.Admin.WebControls.PageNumbers pagenumbers;
        protected Sysazo.Lemoon.Web.UI.Admin.WebControls.PageSizer pagesizer;
        protected Sysazo.Lemoon.Web.UI.Admin.WebControls.Anchor cancel;
    }
}
