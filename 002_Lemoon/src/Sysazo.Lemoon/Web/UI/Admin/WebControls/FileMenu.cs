using System;
using System.Web.UI;
using Sysazo.Lemoon.Web.UI.WebControls;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    /// <summary>
    /// The sub menu of the files section: the folder tree of the file archive, the current folder selected.
    /// </summary>
    public class FileMenu : WebControlBase
    {
        private readonly TreeView _tree = new TreeView();

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            Controls.Add(_tree);
            _tree.LanguageID = Site.LanguageID;
            _tree.RootPath = "~/admin/file/default.aspx?id={id}";
            _tree.IsFileArchive = true;
            if (Content != null)
                _tree.SelectedID = Content.ID;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            RenderChildren(writer);
        }
    }
}
