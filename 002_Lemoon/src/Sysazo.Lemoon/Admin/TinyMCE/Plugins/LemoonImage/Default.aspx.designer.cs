namespace Sysazo.Lemoon.Admin.TinyMCE.Plugins.LemoonImage
{
    public partial class Default
    {
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Menu sitemenu;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.PageNumbers pagenumbers;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.PageSizer pagesizer;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.TreeView tree;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.PageNumbers pagenumbers2;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.PageSizer pagesizer2;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.FolderField destination;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.UploadField file;
        protected global::Sysazo.Lemoon.Web.UI.WebControls.TextField description;
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Button upload;
    }
}
