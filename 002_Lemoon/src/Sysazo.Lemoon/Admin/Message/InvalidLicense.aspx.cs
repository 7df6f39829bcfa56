/*
 * Titles the page with the InvalidLicense and LemoonR resource strings joined by " | ", converted
 * to lower case.
 */
using System;
using System.Web.UI;
using Sysazo.Lemoon.Properties;

namespace Sysazo.Lemoon.Admin.Message {
	public class InvalidLicense : Page {
		protected override void OnInit(EventArgs e) {
			base.OnInit(e);

			Page.Title = string.Concat(Resources.InvalidLicense, " | ", Resources.LemoonR).ToLower();
		}
	}
}
