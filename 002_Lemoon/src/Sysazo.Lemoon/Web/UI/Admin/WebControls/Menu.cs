/*
 * Renders an admin menu as a div that holds a title anchor, followed by a ul in which each child
 * control renders in order. Menu extends MenuItem, so it reuses the Text, HRef, OnClick, icon and
 * shortcut properties, and the shortcut registration in MenuItem.OnLoad; only the markup differs.
 * ParseChildren(true, "Controls") parses nested markup into the Controls property, and the submenu
 * loop renders those entries.
 */
using System.Web;
using System.Web.UI;
using Sysazo.Lemoon.Helpers;
using Sysazo.Core.Helpers;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    [ParseChildren(true, "Controls")]
    public class Menu : MenuItem
    {
        #region Constructors

        /// <summary>
        /// IconSize 12 feeds the icon-{size} class. With view state off, values set in code are not
        /// kept across postbacks and must be reapplied on each request.
        /// </summary>
        public Menu()
        {
            IconSize = 12;
            EnableViewState = false;
        }

        #endregion

        #region Rendering

        protected override void Render(HtmlTextWriter writer)
        {
            //Menu Title
            writer.WriteBeginTag("div");

            // The class always starts with "menu"; a CssClass of "main" yields "menu main".
            string clazz = "menu";

            if(!string.IsNullOrEmpty(CssClass))
            {
                clazz += " " + CssClass;
            }

            writer.WriteAttribute("class", clazz);
            writer.Write('>');

            writer.WriteBeginTag("a");

            // A disabled menu gets no href or onclick, only class "disabled". An empty HRef falls
            // back to a no-op javascript link, so the anchor still renders as a link for OnClick.
            if(Enabled)
            {
                if(!string.IsNullOrEmpty(OnClick))
                {
                    writer.WriteAttribute("onclick", OnClick);
                }

                writer.WriteAttribute("href", string.IsNullOrEmpty(HRef) ? "javascript:void(0);" : PathHelper.ParseUrl(Content, HRef));
            }
            else
            { 
                writer.WriteAttribute("class", "disabled");
            }

            if(!string.IsNullOrEmpty(Description))
            {
                writer.WriteAttribute("title", Description);
            }

            writer.Write('>');

            // The icon is an empty span styled only by classes: IconSize 12 and IconName "save"
            // give class "icon-12 save".
            if(!string.IsNullOrEmpty(IconName))
            {
                writer.WriteBeginTag("span");
                writer.WriteAttribute("class", string.Format("icon-{0} {1}", IconSize, IconName));
                writer.Write('>');
                writer.WriteEndTag("span");
            }

            writer.Write(Text);

            // The shortcut hint is written as-is inside an em after the text.
            if(!string.IsNullOrEmpty(Shortcut))
            {
                writer.Write(string.Format("<em>{0}</em>", Shortcut));
            }

            writer.WriteEndTag("a");


            //Submenu Items
            if(HasControls())
            {
                // The submenu ul sits inside the same div as the title anchor, directly after it.
                writer.WriteBeginTag("ul");
                writer.Write('>');
                foreach(Control item in Controls)
                {
                    item.RenderControl(writer);
                }
                writer.WriteEndTag("ul");
            }

            writer.WriteEndTag("div");
        }

        #endregion

    }
}
