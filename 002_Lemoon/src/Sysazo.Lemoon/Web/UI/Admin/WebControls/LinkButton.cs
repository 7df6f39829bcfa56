/*
 * Admin link button that, when visible and enabled, makes itself the PageBase page's default
 * button if Default is set. It also turns a non-empty Shortcut into its tooltip and a page
 * shortcut. Its CSS class is always forced to "link", hidden or not.
 */
using System;
using Sysazo.Lemoon.Helpers;
using System.Web.UI;
using Sysazo.Lemoon.Model;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    public class LinkButton : System.Web.UI.WebControls.LinkButton
    {
        public string Shortcut { get; set; }
        public bool Default { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if(Visible && Enabled)
            {
                if(Default && Page is PageBase)
                    PageHelper.SetDefaultButton((PageBase)Page, UniqueID);

                if(!string.IsNullOrEmpty(Shortcut))
                {
                    ToolTip = Shortcut;
                    // With OnClientClick "x()" the script is "x();" followed by the postback
                    // reference and ";". With no OnClientClick, only the postback call and ";" are
                    // used.
                    if (Page is PageBase)
                        PageHelper.AddShortcut((PageBase)Page, Shortcut, (string.IsNullOrEmpty(OnClientClick) ? string.Empty : OnClientClick + ";") + Page.ClientScript.GetPostBackEventReference(this, string.Empty) + ";");
                }
            }

            CssClass = "link";
        }
    }
}
