using System.Collections.Generic;

namespace Sysazo.Core.Search
{
    /// <summary>
    /// The columns comments can be sorted by.
    /// </summary>
    public static class CommentColumn
    {
        /// <summary>
        /// Fourteen sortable comment columns; readonly fixes the reference, not the array behind
        /// it.
        /// </summary>
        public static readonly IEnumerable<string> Columns = new[] { "ID", "ParentID", "ContentID", "LanguageID", "Title", "Body", "Created", "CreatedBy", "Modified", "ModifiedBy", "Name", "Email", "Url", "Status" };
    }
}
