using System;

namespace Sysazo.Core.Search
{
    /// <summary>
    /// A sort order: a column and a direction ("ASC" or "DESC", see <see cref="SortDirection"/>).
    /// Written as "Column DIR", as in an ORDER BY clause and in the stored OrderBy columns.
    /// </summary>
    [Serializable]
    public class SortItem
    {
        public SortItem()
        {
        }

        /// <summary>
        /// Reads a sort order as written by <see cref="ToString"/>, e.g. "Created DESC".
        /// </summary>
        public SortItem(string value)
        {
            var parts = (value ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            Column = parts.Length > 0 ? parts[0] : null;
            Direction = parts.Length > 1 ? parts[1] : null;
        }

        public SortItem(string column, string direction)
        {
            Column = column;
            Direction = direction;
        }

        public string Column { get; set; }

        public string Direction { get; set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Direction) ? Column : Column + " " + Direction;
        }
    }
}
