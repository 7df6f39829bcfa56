/*
 * Admin text link with a CSS class, link by default, that can register a keyboard shortcut. OnLoad
 * rewrites HRef through PathHelper.ParseUrl using the context's Content. When the control is
 * visible, enabled, has a Shortcut and sits on a PageBase page, it shows the shortcut as the
 * tooltip and registers a shortcut that navigates to HRef. Render writes onclick, title, class,
 * href and id onto one anchor around the text.
 */
namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    using System;

    using Sysazo.Lemoon.Helpers;
    using Sysazo.Lemoon.Web.UI.WebControls;

    public class Anchor : WebControlBase
    {
        /// <summary>
        /// Default class for the anchor until a page sets CssClass.
        /// </summary>
        private string _cssClass = "link";

        public string CssClass
        {
            get
            {
                return _cssClass;
            }
            set
            {
                _cssClass = value;
            }
        }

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

            this.HRef = PathHelper.ParseUrl(this.Content, this.HRef);

            if (this.Visible && !String.IsNullOrEmpty(this.Shortcut) && this.Enabled)
            {
                this.ToolTip = this.Shortcut;

                var page = this.Page as PageBase;
                if (page != null)
                {
                    // Unlike ActionAnchor, this shortcut always navigates to HRef, even when
                    // OnClientClick is set.
                    PageHelper.AddShortcut(page, this.Shortcut, String.Format("document.location.href = '{0}';", this.HRef));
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

            writer.AddAttribute("class", this.CssClass);
            writer.AddAttribute("href", this.HRef);
            writer.AddAttribute("id", this.ClientID);
            writer.RenderBeginTag("a");

            writer.Write(this.Text);

            writer.WriteEndTag("a");
        }
    }
}
