/*
 * HTML anchor for bulk actions that shows an icon span before its text and can bind a keyboard
 * shortcut to its onclick script. OnLoad sets the title to the shortcut and registers the anchor's
 * onclick attribute, followed by a semicolon, as the shortcut script. OnPreRender then rebuilds
 * InnerHtml from CssClass and Text.
 */
namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    using System;
    using System.Web.UI.HtmlControls;

    using Sysazo.Lemoon.Helpers;

    public class BulkLink : HtmlAnchor
    {
        public string Shortcut { get; set; }

        public string CssClass { get; set; }

        public string Text { get; set; }

        /// <summary>
        /// Called when the control is loaded.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (this.Visible && !String.IsNullOrEmpty(this.Shortcut) && !this.Disabled)
            {
                this.Title = this.Shortcut;

                var page = this.Page as PageBase;
                if (page != null)
                {
                    PageHelper.AddShortcut(page, this.Shortcut, this.Attributes["onclick"] + ";");
                }
            }
        }

        /// <summary>
        /// Called after OnLoad.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Because this runs in OnPreRender, changes made during load still show; CssClass
            // delete with Text Remove gives the icon-12 delete span followed by Remove.
            this.InnerHtml = String.Format("<span class=\"icon-12 {0}\"></span>", this.CssClass) + this.Text;
        }
    }
}
