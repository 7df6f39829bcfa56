using Sysazo.Core.Model;
using Sysazo.Lemoon.Model;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    /// <summary>
    /// A files field, allowing the user to pick one or more files of the file archive.
    /// </summary>
    [DesignField("<span class=\"icon-32 selector file\"></span>", Area = "contenttype", CustomDataType = "Files")]
    public class FilesField : ContentsField
    {
        public override ContentSection Pickers
        {
            get { return ContentSection.Files; }
            set { }
        }
    }
}
