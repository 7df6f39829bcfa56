/*
 * Image is a Document with optional persisted Width and Height; by default it is enabled but
 * neither searchable nor shown in menus.
 */
using System;
using Sysazo.Core.Model;
using Sysazo.Core.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;

namespace Sysazo.Lemoon.Modules.CoreModule {
    [Serializable]
    [Author("Sysazo Software")]
    [Icon("design")]
    [DefaultValues("IsEnabled", true, "IsSearchable", false, "DisplayInMenu", DisplayInMenu.Never)]
    [Render(Name = "Image_Name", Description = "Image_Description", ResourceType = typeof(Resources))]

    public class Image : Document {
        [Persisted]
        public int? Width { get; set; }
        [Persisted]
        public int? Height { get; set; }

    }
}
