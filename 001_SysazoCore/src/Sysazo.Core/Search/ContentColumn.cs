using System.Collections.Generic;

namespace Sysazo.Core.Search
{
    /// <summary>
    /// The columns content can be sorted by.
    /// </summary>
    public static class ContentColumn
    {
        /// <summary>
        /// Five sortable content columns, given by name rather than as enum values.
        /// </summary>
        public static readonly IEnumerable<string> Columns = new[] { "Created", "Modified", "ShortTitle", "Title", "Weight" };
    }
}
