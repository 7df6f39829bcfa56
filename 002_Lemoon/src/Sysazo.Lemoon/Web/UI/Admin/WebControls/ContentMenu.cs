using System;
using System.Web.UI;
using Sysazo.Lemoon.Web.UI.WebControls;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    /// <summary>
    /// The sub menu of the site section: the content tree of the current site, the current content selected.
    /// </summary>
    public class ContentMenu : WebControlBase
    {
        private readonly TreeView _tree = new TreeView();

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            Controls.Add(_tree);
            _tree.LanguageID = Site.LanguageID;
            _tree.RootPath = "~/admin/content/default.aspx?id={id}";
            if (Content != null)
                _tree.SelectedID = Content.ID;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            RenderChildren(writer);
        }
    }
}
