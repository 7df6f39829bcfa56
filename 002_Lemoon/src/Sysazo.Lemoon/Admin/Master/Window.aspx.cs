/*
 * Master page that only adds the X-UA-Compatible: IE=edge response header in OnInit, after base
 * initialization has run.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Sysazo.Lemoon.Web.UI;

namespace Sysazo.Lemoon.Admin.Master {
	public partial class Window : MasterPageBase {
		protected override void OnInit(EventArgs e) {
			base.OnInit(e);

			Page.Response.AddHeader("X-UA-Compatible", "IE=edge");
		}
	}
}
