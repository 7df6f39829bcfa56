namespace Sysazo.Lemoon.Admin.Master {
	public partial class Window {
		protected global::System.Web.UI.WebControls.ContentPlaceHolder head;
		protected global::System.Web.UI.HtmlControls.HtmlGenericControl body;
		protected global::System.Web.UI.WebControls.ContentPlaceHolder topmenu;
		protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.TabStrip tabstrip;
		protected global::System.Web.UI.WebControls.ContentPlaceHolder content;
	}
}
