using System.ComponentModel;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Model;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    /// <summary>
    /// A folder field, allowing the user to pick a folder of the file archive or the root of a site's files.
    /// </summary>
    [DesignField("<span class=\"icon-32 selector folder\"></span>", Area = "contenttype", CustomDataType = "Folder")]
    public class FolderField : ContentField
    {
        public override ContentSection Pickers
        {
            get { return ContentSection.Folders; }
            set { }
        }

        /// <summary>
        /// The picked folder; null when nothing or a site root is picked.
        /// </summary>
        [Bindable(true)]
        [DefaultValue(null)]
        public override ContentRef Value
        {
            get
            {
                var value = base.Value;
                return value != null && value.ID != null ? value : null;
            }
            set { base.Value = value; }
        }

        /// <summary>
        /// The site (by language) whose root is picked; null when nothing or a folder is picked.
        /// </summary>
        public SiteRef SiteValue
        {
            get
            {
                var value = base.Value;
                return value != null && value.ID == null && value.LanguageID != null ? new SiteRef { ID = value.LanguageID } : null;
            }
        }
    }
}
