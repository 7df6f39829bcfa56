/*
 * Fieldset wraps its child controls in a fieldset element with a tab class, an optional legend
 * from Title and a paragraph from Description. It hides itself with an inline style when Enabled
 * is false, and loads the lemoon.fieldset script once per page. FieldsetTab only carries Text,
 * FieldsetText and an Active flag.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using Sysazo.Lemoon.Helpers;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    /// <summary>
    /// With ParseChildren(false), nested markup becomes child controls, which Render writes out in
    /// order inside the fieldset.
    /// </summary>
    [ParseChildren(false)]
    public class Fieldset : Sysazo.Lemoon.Web.UI.WebControls.WebControlBase
    {
        public string Title { get; set; }
        public string Description { get; set; }

        public bool Vertical { get; set; }

        /// <summary>
        /// Enabled keeps its own field, defaulting to true. Setting it to false only hides the
        /// fieldset; its children are still rendered.
        /// </summary>
        public override bool Enabled { get { return _enabled; } set { _enabled = value; } }
        private bool _enabled = true;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The key check keeps several fieldsets on one page from adding the include more than
            // once.
            if (!Page.ClientScript.IsClientScriptIncludeRegistered("lemoon.fieldset"))
                Page.ClientScript.RegisterClientScriptInclude("lemoon.fieldset", ResolveUrl("~/admin/js/lemoon.fieldset.js"));
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteBeginTag("fieldset");
            // Writes the server ID, not ClientID, so the id attribute is the bare ID even inside a
            // naming container.
            writer.WriteAttribute("id", ID);
            if (Vertical)
                writer.WriteAttribute("class", "tab vertical");
            else
                writer.WriteAttribute("class", "tab");
            if (!Enabled)
                writer.WriteAttribute("style", "display:none");
            writer.Write('>');
            if (!string.IsNullOrEmpty(Title))
            {
                writer.WriteBeginTag("legend");
                writer.Write('>');
                writer.Write(Title);
                writer.WriteEndTag("legend");
            }
            if (!string.IsNullOrEmpty(Description))
            {
                writer.WriteBeginTag("p");
                writer.WriteAttribute("class", "description");
                writer.Write('>');
                writer.Write(Description);
                writer.WriteEndTag("p");
            }
            foreach (Control child in Controls)
            {
                child.RenderControl(writer);
            }

            writer.WriteEndTag("fieldset");
        }
    }
    [ParseChildren(false)]
    public class FieldsetTab : Sysazo.Lemoon.Web.UI.WebControls.WebControlBase
    {

        public string Text { get; set; }

        public string FieldsetText { get; set; }

        public bool Active { get; set; }
    }
}
