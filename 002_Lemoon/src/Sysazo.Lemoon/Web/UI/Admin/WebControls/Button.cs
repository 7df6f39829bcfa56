/*
 * Admin button drawn as a styled link. Default and Shortcut handling comes from the base
 * LinkButton, and at render time the text is wrapped in a span.
 */
using System;
using Sysazo.Lemoon.Helpers;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    public class Button : LinkButton
    {
        public string AddCssClass { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Visible && Enabled && Default && Page is PageBase)
                PageHelper.SetDefaultButton((PageBase)Page, UniqueID);
        }

        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            // This assignment replaces the class; it does not append to it. The "link" class that
            // the base sets in OnLoad, and any class from markup, become "button" plus
            // AddCssClass.
            CssClass = "button";
            if (!string.IsNullOrEmpty(AddCssClass))
                CssClass += " " + AddCssClass;
            Text = string.Format("<span>{0}</span>", Text);
            base.Render(writer);
        }
    }
}
