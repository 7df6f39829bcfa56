namespace Sysazo.Lemoon.Admin.Manage._Content
{
    public partial class RecycleBin
    {
        protected global::System.Web.UI.HtmlControls.HtmlAnchor searchAllTypes;

        protected global::System.Web.UI.HtmlControls.HtmlAnchor searchContent;

        protected global::System.Web.UI.HtmlControls.HtmlAnchor searchFiles;

        protected global::System.Web.UI.HtmlControls.HtmlAnchor searchAllSites;

        protected global::System.Web.UI.HtmlControls.HtmlAnchor searchCurrentSite;

        protected global::System.Web.UI.WebControls.TextBox phrase;

        protected global::System.Web.UI.WebControls.Localize name;

        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.BulkButton restore;

        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.BulkButton delete;

        protected global::System.Web.UI.WebControls.Repeater content;

        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.PageNumbers pagenumbers;

        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.PageSizer pagesizer;

        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Button empty;

        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Anchor cancel;
    }
}
