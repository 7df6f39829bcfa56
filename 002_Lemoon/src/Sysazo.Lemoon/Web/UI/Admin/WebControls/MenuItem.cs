/*
 * Renders one menu entry as an li that wraps an anchor with an optional icon span, the text and a
 * shortcut hint. During OnLoad it registers Shortcut with the page through PageHelper.AddShortcut,
 * together with a script to run. Menu derives from it and TabStrip collects it, so these
 * properties drive both. The li class combines selection, CssClass and validation error state; a
 * disabled item keeps its text but loses href, onclick and target.
 */
using System;
using System.Web;
using System.Web.UI;
using Sysazo.Core.Helpers;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Web.UI.WebControls;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    [ParseChildren(false)]
    public class MenuItem : WebControlBase
    {
        #region Constructors

        /// <summary>
        /// IconSize 12 is the default size for the icon-{size} class. View state is off, so values
        /// set in code must be reapplied on each request.
        /// </summary>
        public MenuItem()
        {
            IconSize = 12;
            EnableViewState = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Text and Shortcut are written into the markup as-is; Description becomes the anchor's
        /// title attribute.
        /// </summary>
        public string Text { get; set; }
        public string Description { get; set; }
        public string HRef { get; set; }
        public string OnClick { get; set; }
        public string Shortcut { get; set; }
        public string Target { get; set; }
        public string IconName { get; set; }
        public int IconSize { get; set; }
        /// <summary>
        /// IsSelected adds the "selected" class and HasErrors adds "validationerror" to the li.
        /// </summary>
        public bool IsSelected { get; set; }
        public bool HasErrors { get; set; }

        #endregion

        #region Events

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Shortcuts are registered only for enabled items that have a Shortcut and sit on a
            // PageBase page; on other pages the shortcut is only displayed.
            if(Enabled && !string.IsNullOrEmpty(Shortcut) && (Page is PageBase))
            {

                // OnClick takes precedence. Otherwise the registered script navigates to the HRef
                // parsed by PathHelper.ParseUrl, as document.location.href = '<url>';.
                if(!string.IsNullOrEmpty(OnClick))
                {
                    PageHelper.AddShortcut((PageBase) Page, Shortcut, OnClick);
                }
                else
                {
                    PageHelper.AddShortcut((PageBase)Page, Shortcut, "document.location.href = '" + PathHelper.ParseUrl(Content, HRef) + "';");
                }
            }
        }

        #endregion

        #region Rendering

        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteBeginTag("li");

            // Class pieces are appended in order: "selected ", then CssClass, then "
            // validationerror". A selected item with CssClass "tab" and errors gets "selected tab
            // validationerror". When all three are absent, no class attribute is written.
            string clazz = IsSelected ? "selected " : string.Empty;

            if(!string.IsNullOrEmpty(CssClass))
            {
                clazz += CssClass;
            }

            if(HasErrors)
            {
                clazz += " validationerror";
            }

            if(!string.IsNullOrEmpty(clazz))
            {
                writer.WriteAttribute("class", clazz);
            }

            writer.Write('>');

            // A-Tag
            writer.WriteBeginTag("a");

            // A disabled item drops onclick, target and href and gets disabled="disabled" on the
            // anchor instead.
            if(Enabled)
            {
                if(!string.IsNullOrEmpty(OnClick))
                {
                    writer.WriteAttribute("onclick", OnClick);
                }

                if(!string.IsNullOrEmpty(Target))
                {
                    writer.WriteAttribute("target", Target);
                }

                writer.WriteAttribute("href", string.IsNullOrEmpty(HRef) ? "javascript:void(0);" : PathHelper.ParseUrl(Content, HRef));
            }
            else
            {
                writer.WriteAttribute("disabled", "disabled");
            }

            // The server ID is written as the anchor id unchanged, not the ClientID.
            if(!string.IsNullOrEmpty(ID))
            {
                writer.WriteAttribute("id", ID);
            }

            if(!string.IsNullOrEmpty(Description))
            {
                writer.WriteAttribute("title", Description);
            }

            writer.Write('>');

            if(!string.IsNullOrEmpty(IconName))
            {
                writer.WriteBeginTag("span");
                writer.WriteAttribute("class", string.Format("icon-{0} {1}", IconSize, IconName));
                writer.Write('>');
                writer.WriteEndTag("span");
            }

            writer.Write(Text);

            if(!string.IsNullOrEmpty(Shortcut))
            {
                writer.Write(string.Format("<em>{0}</em>", Shortcut));
            }

            // Anchor Ende
            writer.WriteEndTag("a");

            writer.WriteEndTag("li");
        }
        #endregion

    }
}
