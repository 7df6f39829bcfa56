/*
 * Renders a breadcrumb trail as a list of menu items inside a crumbs div. Items is filled from the
 * control's child markup or by the BreadCrumbHelper extensions. Render marks the first item with
 * the first class, disables any item that has neither HRef nor OnClick, and renders each item in
 * order. Nothing at all is written when the list is empty.
 */
namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    using System;
    using System.Collections.Generic;
    using System.Web.UI;

    using Sysazo.Core;
    using Sysazo.Core.Model;
    using Sysazo.Lemoon.Helpers;
    using Sysazo.Lemoon.Properties;
    using Sysazo.Lemoon.Web.UI.WebControls;

    /// <summary>
    /// Child elements in the markup are parsed into the Items property rather than added as child
    /// controls.
    /// </summary>
    [ParseChildren(true, "Items")]
    public class BreadCrumb : WebControlBase
    {
        public BreadCrumb()
            : base()
        {
            this.Items = new List<MenuItem>();
            // With view state off, the item list has to be filled again on every request.
            this.EnableViewState = false;
        }

        public List<MenuItem> Items { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            if (this.Items.Count > 0)
            {
                writer.WriteBeginTag("div");
                writer.WriteAttribute("class", "crumbs");
                writer.Write(HtmlTextWriter.TagRightChar);
                writer.WriteBeginTag("ul");
                writer.Write(HtmlTextWriter.TagRightChar);

                for (var i = 0; i < this.Items.Count; i++)
                {
                    var item = this.Items[i];

                    if (i == 0)
                    {
                        // Assigning CssClass replaces any class the first item already had.
                        item.CssClass = "first";
                    }

                    if (String.IsNullOrEmpty(item.HRef) && String.IsNullOrEmpty(item.OnClick))
                    {
                        item.Enabled = false;
                    }

                    this.Items[i].RenderControl(writer);
                }

                writer.WriteEndTag("ul");
                writer.WriteBeginTag("div");
                writer.WriteAttribute("class", "clear");
                writer.Write(HtmlTextWriter.TagRightChar);
                writer.WriteEndTag("div");
                writer.WriteEndTag("div");
            }
        }
    }
}
