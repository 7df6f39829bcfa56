using System;

namespace Sysazo.Core.Model
{
    /// <summary>
    /// Where a content item is shown (stored as tinyint): in menus, in the admin tree, in the sitemap.
    /// </summary>
    [Flags]
    public enum DisplayInMenu : byte
    {
        Never = 0,
        MenuOnly = 1,
        /// <summary>Shown in the content tree.</summary>
        ShowAlways = 2,
        SitemapOnly = 4,
        AutoInclude = MenuOnly | SitemapOnly,
        Always = MenuOnly | ShowAlways | SitemapOnly
    }
}
