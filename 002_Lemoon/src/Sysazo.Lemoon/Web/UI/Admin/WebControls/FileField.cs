using Sysazo.Core.Model;
using Sysazo.Lemoon.Model;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    /// <summary>
    /// A file field, allowing the user to pick one file of the file archive.
    /// </summary>
    [DesignField("<span class=\"icon-32 selector file\"></span>", Area = "contenttype", CustomDataType = "File")]
    public class FileField : ContentField
    {
        public override ContentSection Pickers
        {
            get { return ContentSection.Files; }
            set { }
        }
    }
}
