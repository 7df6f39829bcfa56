/*
 * Admin context menu control that registers the menu script and a startup call passing its Type to
 * LemoonContextMenu.init. The empty "contextmenu" container is written only when the check in
 * OnLoad found no script block under the menu key.
 */
using System.Web.UI;
using Sysazo.Lemoon.Web.UI.WebControls;


namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
	/// <summary>
	/// A web control for rendering and managing a context menu in the admin system.
	/// </summary>
	public class ContextMenu : WebControlBase
	{
		private bool _renderDiv;

		public string Type { get; set; }

		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);
			if (!Page.ClientScript.IsClientScriptBlockRegistered("lemoon.contextmenu"))
			{
				Page.ClientScript.RegisterClientScriptInclude("lemoon.contextmenu", ResolveUrl("~/admin/js/lemoon.contextmenu.js"));
				_renderDiv = true;
			}
			// The key includes ClientID, so each menu instance registers its own init call instead
			// of sharing one.
			Page.ClientScript.RegisterStartupScript(GetType(), "lemoon.contextmenustart" + ClientID, string.Format(@"$(document).ready(function () {{
    LemoonContextMenu.init('{0}');
}});
", Type), true);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			if (_renderDiv)
			{
				writer.WriteBeginTag("div");
				writer.WriteAttribute("id", "contextmenu");
				writer.Write('>');

				writer.WriteFullBeginTag("ul");
				writer.WriteEndTag("ul");

				writer.WriteEndTag("div");
			}
		}
	}
}
