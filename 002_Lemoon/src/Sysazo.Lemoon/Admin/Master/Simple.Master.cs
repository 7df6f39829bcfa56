/*
 * Master page whose only own work is adding the X-UA-Compatible: IE=edge response header during
 * OnInit.
 */
using System;
using Sysazo.Lemoon.Web.UI;

namespace Sysazo.Lemoon.Admin.Master {
	public partial class Simple : MasterPageBase {
		protected override void OnInit(EventArgs e) {
			base.OnInit(e);

			Page.Response.AddHeader("X-UA-Compatible", "IE=edge");
		}
	}
}
