using System;

namespace Sysazo.Core.Model
{
    /// <summary>
    /// The section of the admin a content type belongs to (Extension.Section); combined in queries and pickers.
    /// </summary>
    [Flags]
    public enum ContentSection
    {
        /// <summary>Site content (pages).</summary>
        Content = 1,
        Folders = 2,
        Files = 4,
        Form = 8,
        Search = 16,
        FileArchive = Folders | Files
    }
}
