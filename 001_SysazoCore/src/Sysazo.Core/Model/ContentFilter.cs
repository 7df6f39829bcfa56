using System;

namespace Sysazo.Core.Model
{
    /// <summary>
    /// Which unpublished content the current request may see. A set flag lets that kind of
    /// unpublished content through the filter of <c>ContentService.TryFilter</c>.
    /// </summary>
    [Flags]
    public enum ContentFilter
    {
        /// <summary>Unpublished content that is not transient.</summary>
        Published = 1,
        /// <summary>Transient (new, unsaved) content, for its creator.</summary>
        Transient = 2,
        /// <summary>Unpublished content, for administrators and its last modifier.</summary>
        Author = 4,
        /// <summary>Public site: published content plus the user's own new and modified items.</summary>
        PublishedCreate = Transient | Author,
        /// <summary>Admin and daemons: all content.</summary>
        Unpublished = Published | Transient | Author
    }
}
