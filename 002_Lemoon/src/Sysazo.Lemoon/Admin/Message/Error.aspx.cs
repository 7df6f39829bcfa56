/*
 * Sets the page title to the ServerError and LemoonR resource strings joined by " | ", all
 * lowercased.
 */
using System;
using System.Web.UI;
using Sysazo.Lemoon.Properties;

namespace Sysazo.Lemoon.Admin.Message {
	public class Error : Page {
		protected override void OnInit(EventArgs e) {
			base.OnInit(e);

			Page.Title = string.Concat(Resources.ServerError, " | ", Resources.LemoonR).ToLower();
		}
	}
}
