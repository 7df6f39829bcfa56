using System.Collections.Generic;

namespace Sysazo.Core.Search
{
    /// <summary>
    /// The columns roles can be sorted by.
    /// </summary>
    public static class RoleColumn
    {
        public static readonly IEnumerable<string> Columns = new[] { "ID", "Name", "Description", "Created", "Modified", "Guid" };
    }
}
