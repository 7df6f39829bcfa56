/*
 * Renders a tab bar as a div that holds a ul: an optional page heading as the first li, then each
 * MenuItem, then an optional action item from the page. The heading and action come from a
 * PageBase page; Items come from nested markup via ParseChildren(true, "Items"). If no item is
 * selected the first one is marked selected. Nothing renders when there are no items, no heading
 * and no action.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Core.Helpers;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
  [ParseChildren(true, "Items")]
    public class TabStrip : WebControl
    {

        #region Constructors

        public TabStrip()
        {
            // Items starts empty, so Render can count it without a null check.
            Items = new List<MenuItem>();
            EnableViewState = false;
        }

        #endregion

        #region Properties

        public List<MenuItem> Items { get; set; }

        #endregion

        #region Rendering

        protected override void Render(HtmlTextWriter writer)
        {
            // Output is skipped entirely unless there are items, or a PageBase page supplies a
            // Heading or TabAction.
            if(Items.Count > 0 || (Page is PageBase && (((PageBase)Page).Heading != null 
                || ((PageBase)Page).TabAction != null)))
            {
                writer.WriteBeginTag("div");
                writer.WriteAttribute("class", "tabs");
                writer.Write('>');

                writer.WriteBeginTag("ul");
                writer.Write('>');

                if(Page is PageBase)
                {
                    PageBase page = ((PageBase) Page);

                    if(page.Heading != null)
                    {
                        // The heading is written as-is inside an h1 within its own li.
                        writer.Write("<li><h1>" + page.Heading + "</h1></li>" );
                    }
                }


                // check if there is no selected menu item

                if (Items.FirstOrDefault(x => x.IsSelected) == null)
                {
                    // This fallback sets IsSelected on the item itself, so the first tab stays
                    // selected afterwards.
                    if (Items.Count > 0)
                    {
                        Items[0].IsSelected = true;
                    }
                }



                foreach(MenuItem item in Items)
                {
                    item.RenderControl(writer);
                }


                if(Page is PageBase)
                {
                    PageBase page = ((PageBase)Page);
                    // The action item gets class "action" prefixed, so CssClass "add" becomes
                    // "action add", and it is forced unselected before rendering after all the
                    // tabs.
                    if(page.TabAction != null)
                    {
                        // do action
                        page.TabAction.CssClass = string.IsNullOrEmpty(page.TabAction.CssClass)
                            ? "action"
                            : "action " + page.TabAction.CssClass;
                        page.TabAction.IsSelected = false;
                        page.TabAction.RenderControl(writer);
                    } 
                }

                writer.WriteEndTag("ul");


                // The clearing div sits after the ul, inside the tabs div.
                writer.WriteBeginTag("div");
                writer.WriteAttribute("class", "clear");
                writer.Write('>');
                writer.WriteEndTag("div");

                writer.WriteEndTag("div");
            }
        }
        #endregion

    }
}
