/*
 * Content type for a link that points either to an external URL or to another content item,
 * opening in the same or a new window. Url resolves the target, and the defaults set its template
 * and the child types it accepts, the same list Page uses.
 */
using System;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Properties;
using DataAnnotations = System.ComponentModel.DataAnnotations;

namespace Sysazo.Lemoon.Modules.CoreModule {
    [Serializable]
    [Author("Sysazo Software")]
    [Icon("link")]
    [DefaultValues("IsEnabled", true, "IsSearchable", true, "DisplayInMenu", DisplayInMenu.Always,
        "Template", "~/Lemoon/Templates/LinkTemplate.aspx",
        "AllowedChildren", new string[] { "Sysazo.Lemoon.Modules.CoreModule.Page", "Sysazo.Lemoon.Modules.CoreModule.Link", "Sysazo.Lemoon.Modules.BlogModule.Blog", "Sysazo.Lemoon.Modules.FormModule.FormHolder" })]
    [Render(Name = "Link_Name", Description = "Link_Description", ResourceType = typeof(Resources))]
    public class Link : Content {

        #region Properties
        [DataAnnotations.DataType(DataAnnotations.DataType.Url)]
        [Persisted, Render(Name = "Link_ExternalLink_Name", Description = "Link_ExternalLink_Description", ResourceType = typeof(Resources), Weight = 10)]
        public string ExternalLink { get; set; }

        [DataAnnotations.DataType("FileContent")]
        [Persisted, Render(Name = "Link_InternalLink_Name", Description = "Link_InternalLink_Description", ResourceType = typeof(Resources), Weight = 20)]
        public ContentRef InternalLink { get; set; }
        [Persisted, Render(Name = "Link_OpenNewWindow_Name", Description = "Link_OpenNewWindow_Description", ResourceType = typeof(Resources), Weight = 30)]
        public bool OpenNewWindow { get; set; }

        public string Url {
            get {
                // ExternalLink wins whenever non-empty; for example with ExternalLink empty and
                // InternalLink set, the internal item's Url() is returned.
                if (!string.IsNullOrEmpty(ExternalLink))
                    return ExternalLink;
                else if (InternalLink != null && InternalLink.Value != null) {
                    return InternalLink.Value.Url();
                }
                // Null when neither link is usable, so callers must handle a missing target.
                return null;
            }
        }
        #endregion
    }
}
