namespace Sysazo.Lemoon.Admin.Master {
	public partial class Main {
		protected global::System.Web.UI.HtmlControls.HtmlLink customicons;
		protected global::System.Web.UI.WebControls.ContentPlaceHolder head;
		protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Menu usermenu;
		protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Menu sitemenu;
		protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Menu helpmenu;
		protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.MainMenu mainmenu;
		protected global::System.Web.UI.WebControls.ContentPlaceHolder submenu;
		protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.BreadCrumb breadcrumb;
		protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.TabStrip tabstrip;
		protected global::System.Web.UI.WebControls.ContentPlaceHolder content;
	}
}
