namespace Sysazo.Lemoon.Admin._Content {
	public partial class List {
		protected global::System.Web.UI.HtmlControls.HtmlAnchor g;
		protected global::System.Web.UI.HtmlControls.HtmlAnchor p;
		protected global::System.Web.UI.HtmlControls.HtmlAnchor u;
		protected global::System.Web.UI.HtmlControls.HtmlAnchor t;
		protected global::System.Web.UI.HtmlControls.HtmlAnchor l;
		protected global::System.Web.UI.WebControls.DropDownList ctList;
		protected global::System.Web.UI.WebControls.TextBox phrase;
		protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.PageNumbers pagenumbers;
		protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.PageSizer pagesizer;
	}
}
