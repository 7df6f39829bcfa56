/*
 * Admin toolbar link that renders as an anchor with a leading add icon before its text, and can
 * register a keyboard shortcut. OnLoad resolves HRef to a client URL. For a visible, enabled
 * control with a Shortcut on a PageBase page, it also shows the shortcut as the tooltip and
 * registers it with either the OnClientClick script or a navigation to HRef. Render then writes
 * onclick, title, href and id onto the anchor.
 */
namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    using System;
    using System.Web.UI.WebControls;

    using Sysazo.Lemoon.Helpers;

    public class ActionAnchor : WebControl
    {
        /// <summary>
        /// Gets or sets the URL that the anchor will redirect to.
        /// </summary>
        public string HRef { get; set; }

        public string OnClientClick { get; set; }

        public string Shortcut { get; set; }

        public string Text { get; set; }

        /// <summary>
        /// Called when the control is loaded.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Resolving before the shortcut is built means the shortcut script and the rendered
            // href both use the same application-resolved URL.
            this.HRef = this.ResolveUrl(this.HRef);

            if (this.Visible && !String.IsNullOrEmpty(this.Shortcut) && this.Enabled)
            {
                this.ToolTip = this.Shortcut;

                var page = this.Page as PageBase;
                if (page != null)
                {
                    if (!String.IsNullOrEmpty(this.OnClientClick))
                    {
                        // When a client script is set, the shortcut runs that script instead of
                        // navigating to HRef.
                        PageHelper.AddShortcut(page, this.Shortcut, String.Format("{0}", OnClientClick));
                    }
                    else
                    {
                        PageHelper.AddShortcut(page, this.Shortcut, String.Format("document.location.href = '{0}';", this.HRef));
                    }
                }
            }
        }

        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            if (!String.IsNullOrEmpty(this.OnClientClick))
            {
                writer.AddAttribute("onclick", this.OnClientClick);
            }

            if (!String.IsNullOrEmpty(this.ToolTip))
            {
                writer.AddAttribute("title", this.ToolTip);
            }

            writer.AddAttribute("href", this.HRef);
            writer.AddAttribute("id", this.ClientID);
            writer.RenderBeginTag("a");

            // The attribute goes onto the span opened next; the span is closed at once, so an
            // empty icon element comes before the text.
            writer.AddAttribute("class", "icon-12 add");
            writer.RenderBeginTag("span");
            writer.WriteEndTag("span");
            writer.Write(this.Text);

            writer.WriteEndTag("a");
        }
    }
}
