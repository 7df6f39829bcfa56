using System;

namespace Sysazo.Core.Search
{
    [Flags]
    public enum FullTextSearchOptions
    {
        None = 0,
        /// <summary>Removes the wildcards that begin a term: a full-text term can only end with one.</summary>
        TrimPrefixAll = 1
    }
}
