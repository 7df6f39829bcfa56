/*
 * Link button for bulk actions that, when visible, enabled and given a Shortcut, shows the
 * shortcut as its tooltip and registers it on a PageBase page to run OnClientClick and then post
 * back.
 */
using System;
using System.Web.UI.WebControls;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Properties;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    public class BulkButton : System.Web.UI.WebControls.LinkButton
    {
        public string Shortcut { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Visible && !string.IsNullOrEmpty(Shortcut) && Enabled)
            {
                ToolTip = Shortcut;
                if (Page is PageBase)
                    PageHelper.AddShortcut((PageBase)Page, Shortcut, OnClientClick + ";" + Page.ClientScript.GetPostBackEventReference(this, string.Empty));
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Before rendering, the CSS class is turned into an icon span that is placed ahead of
            // the text.
            Text = string.Format(@"<span class=""icon-12 {0}""></span>", CssClass) + Text;
            
            // Cleared so that the class styles only the icon span and is not also written on the
            // anchor.
            CssClass = string.Empty;
        }
    }
}
