/*
 * Renders an admin tab container: a div whose id is the control ID and whose class is "tab", or
 * "tab vertical" when Vertical is set. When Enabled is false the div gets an inline display:none
 * style. Inside it comes an optional description paragraph, then every child control in Controls
 * order. OnLoad adds the fieldset script include once per page, keyed by name, so several panels
 * share one include.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Lemoon.Model;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Web.UI.WebControls;
using Sysazo.Lemoon.Properties;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    /// <summary>
    /// With ParseChildren(false), nested markup is kept as child controls, which Render writes
    /// inside the div.
    /// </summary>
    [ParseChildren(false)]
    public class Panel : WebControlBase
    {
        private bool _enabled = true;

        public string Description
        {
            get;
            set;
        }

        public bool Vertical
        {
            get;
            set;
        }

        /// <summary>
        /// Backed by its own field. Render uses it only to hide the div, and the children are still
        /// written out.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return this._enabled;
            }
            set
            {
                this._enabled = value;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (!Page.ClientScript.IsClientScriptIncludeRegistered("lemoon.fieldset"))
            {
                Page.ClientScript.RegisterClientScriptInclude("lemoon.fieldset", ResolveUrl("~/admin/js/lemoon.fieldset.js"));
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteBeginTag("div");
            writer.WriteAttribute("id", this.ID);
            string cssClass = "tab";
            if (this.Vertical)
            {
                cssClass += " vertical";
            }
            writer.WriteAttribute("class", cssClass);
            if (!this.Enabled)
            {
                writer.WriteAttribute("style", "display:none");
            }
            writer.Write('>');


            if (!string.IsNullOrEmpty(this.Description))
            {
                writer.WriteBeginTag("p");
                writer.WriteAttribute("class", "description");
                writer.Write('>');
                writer.Write(this.Description);
                writer.WriteEndTag("p");
            }

            foreach (Control control in this.Controls)
            {
                control.RenderControl(writer);
            }

            writer.WriteEndTag("div");
        }
    }
}
