/*
 * Defines the file archive's folder content type with a localized name and icon. Its default
 * values enable it, keep it out of search, show it in the content tree and set AllowedChildren to
 * the Folder and Document types.
 */
using System;
using Sysazo.Core.Properties;

namespace Sysazo.Core.Model
{
    /// <summary>
    /// A folder in the file archive.
    /// </summary>
    [Serializable]
    [Render(Name = "Folder_Name", Description = "Folder_Description", ResourceType = typeof(Resources))]
    [DefaultValues(new object[] { "IsEnabled", true, "IsSearchable", false, "DisplayInMenu", DisplayInMenu.ShowAlways, "AllowedChildren", new[] { "Sysazo.Core.Model.Folder", "Sysazo.Core.Model.Document" } })]
    [Author("Sysazo Software")]
    [Icon("folder")]
    public class Folder : Content
    {
        [Render(Name = "Folder_Title_Name", ResourceType = typeof(Resources))]
        public override string Title { get; set; }

        // Persisted, so it is stored with the item; weight 10 orders it among the form fields.
        [Persisted]
        [Render(Weight = 10, Name = "Folder_Description_Name", Description = "Folder_Description_Description", ResourceType = typeof(Resources))]
        public string Description { get; set; }
    }
}
