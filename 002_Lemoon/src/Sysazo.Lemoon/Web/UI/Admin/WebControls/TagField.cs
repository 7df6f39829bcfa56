/*
 * A text field whose Value returns null instead of an empty string when the box is empty. Its text
 * box gets the "tagTextbox" CSS class at PreRender.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Properties;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    public class TagField : Lemoon.Web.UI.WebControls.TextField
    {
        [Bindable(true), DefaultValue(null)]
        public new string Value
        {
            get
            {
                EnsureChildControls();
                if (!string.IsNullOrEmpty(this._field.Text))
                {
                    return this._field.Text;
                }
                return null;
            }
            set
            {
                EnsureChildControls();
                this._field.Text = value;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            this._field.CssClass = "tagTextbox";
        }
    }
}
