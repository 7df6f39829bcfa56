namespace Sysazo.Lemoon.Admin.Master {
	public partial class Simple {
		protected global::System.Web.UI.WebControls.ContentPlaceHolder head;
		protected global::System.Web.UI.WebControls.ContentPlaceHolder content;
	}
}
