/*
 * Renders an a element styled as a button, with its text inside a span. On load it resolves HRef
 * through PathHelper.ParseUrl. When a shortcut is set and the button is visible and enabled, it
 * stores the shortcut as the title and registers the shortcut with the page. The shortcut runs
 * OnClientClick, or navigates to HRef when one is set. Render adds onclick and href only while the
 * button is enabled, and marks it disabled otherwise.
 */
using System;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Web.UI.WebControls;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    /// <summary>
    /// A control containing an A-element, but with the style of our buttons
    /// </summary>
    public class HtmlButton : WebControlBase
    {
        /// <summary>
        /// CssClass defaults to "button"; AddCssClass is appended after a space, e.g. "button
        /// primary".
        /// </summary>
        private string _cssClass = "button";
        public string AddCssClass { get; set; }
        public string CssClass { get { return _cssClass; } set { _cssClass = value; } }
        public string HRef { get; set; }
        /// <summary>
        /// Java Script which should be executed when the button is clicked
        /// </summary>
        public string OnClientClick { get; set; }
        public string Shortcut { get; set; }
        public string Text { get; set; }


        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!string.IsNullOrEmpty(HRef))
            {
                // HRef is resolved during load, so both the shortcut below and Render use the
                // resolved URL.
                HRef = PathHelper.ParseUrl(Content, HRef);
            }
            if (Visible && !string.IsNullOrEmpty(Shortcut) && Enabled)
            {
                Attributes["title"] = Shortcut;
                if (Page is PageBase)
                {
                    // With no HRef the shortcut runs OnClientClick, and a null script formats to
                    // "". With an HRef it navigates there instead and ignores OnClientClick.
                    if (string.IsNullOrEmpty(HRef))
                        PageHelper.AddShortcut((PageBase)Page, Shortcut, string.Format("{0}", OnClientClick));
                    else
                        PageHelper.AddShortcut((PageBase)Page, Shortcut, string.Format("document.location.href = '{0}';", HRef));
                }
            }
        }



        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(OnClientClick) && Enabled)
                writer.AddAttribute("onclick", OnClientClick);

            if (!string.IsNullOrEmpty(ToolTip))
                writer.AddAttribute("title", ToolTip);
            if (!string.IsNullOrEmpty(AddCssClass))
                writer.AddAttribute("class", CssClass + " " + AddCssClass);
            else
                writer.AddAttribute("class", CssClass);
            // A disabled button gets neither href nor onclick, so only the disabled attribute and
            // the styling remain.
            if (!string.IsNullOrEmpty(HRef) && Enabled)
                writer.AddAttribute("href", HRef);
            writer.AddAttribute("id", ClientID);
            if (!Enabled)
                writer.AddAttribute("disabled", "disabled");
            // The AddAttribute calls above apply to the next RenderBeginTag, so they must come
            // before it; the inner span gets none.
            writer.RenderBeginTag("a");

            writer.RenderBeginTag("span");
            writer.Write(Text);
            writer.RenderEndTag();

            writer.RenderEndTag();

        }

    }
}
