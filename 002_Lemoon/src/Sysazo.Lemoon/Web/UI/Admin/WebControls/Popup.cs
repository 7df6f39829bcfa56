/*
 * Renders a popup container as nested divs: an optional title div, then a content div that holds
 * the child controls. On load it registers two script includes, the simplemodal plugin and
 * lemoon.popup.js. With ParseChildren(false), nested markup becomes child controls. The outer div
 * carries ClientID as its id and falls back to class "popup".
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{

    [ParseChildren(false)]
    public class Popup : WebControl
    {

        /// <summary>
        /// An unset or empty CssClass reads as "popup", so the outer div always has a class.
        /// </summary>
        public override string CssClass
        {
            get
            {
                if(!string.IsNullOrEmpty(base.CssClass))
                {
                    return base.CssClass;
                }
                return "popup";
            }
            set
            {
                base.CssClass = value;
            }
        }

        public string Title { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Includes are keyed by typeof(Page) and fixed names, so several popups on one page
            // register each script only once.
            ScriptManager.RegisterClientScriptInclude(this, typeof(Page), "popup", ResolveUrl("~/admin/js/jquery.simplemodal-1.3.min.js"));
            ScriptManager.RegisterClientScriptInclude(this, typeof(Page), "lemoon.popup", ResolveUrl("~/admin/js/lemoon.popup.js"));
        }

        /// <summary>
        /// Structure: outer div (CssClass, id ClientID), then class "out", then "in", then an
        /// unclassed div holding the optional title and the content.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute("class", CssClass);
            writer.AddAttribute("id", ClientID);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            writer.AddAttribute("class", "out");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            writer.AddAttribute("class", "in");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            // Title
            if(!string.IsNullOrEmpty(Title))
            {
                writer.AddAttribute("class", "title");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                writer.Write(Title);

                writer.RenderEndTag();
            }



            writer.AddAttribute("class", "content");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            // Child controls render inside the content div.
            RenderChildren(writer);


            // Closing tags are written directly, innermost first: content, the unclassed div, in,
            // out, then the outer div.
            writer.WriteEndTag("div");


            writer.WriteEndTag("div");
            writer.WriteEndTag("div");
            writer.WriteEndTag("div");
            writer.WriteEndTag("div");
        }
    }
}
