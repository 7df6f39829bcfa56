/*
 * Builds the title from the Unauthorized and LemoonR resource strings with " | " between them,
 * then lowercases it.
 */
using System;
using System.Web.UI;
using Sysazo.Lemoon.Properties;

namespace Sysazo.Lemoon.Admin.Message {
	public class Unauthorized : Page {
		protected override void OnInit(EventArgs e) {
			base.OnInit(e);

			Page.Title = string.Concat(Resources.Unauthorized, " | ", Resources.LemoonR).ToLower();
		}
	}
}
