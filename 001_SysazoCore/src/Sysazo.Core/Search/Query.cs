using System;
using System.Collections.Generic;
using System.Linq;

namespace Sysazo.Core.Search
{
    /// <summary>
    /// Paging, sorting and counting shared by the queries. Not abstract: the admin API binds a plain
    /// Query (PageIndex, PageSize) from the request.
    /// </summary>
    public class Query
    {
        public Query()
        {
            OrderBy = new List<SortItem>();
        }

        /// <summary>
        /// The page to get, 0-based.
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// The number of items on a page, 0 for all items.
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// The total number of matches; set by the search. When already set, the search does not count again.
        /// </summary>
        public int? Count { get; set; }

        /// <summary>
        /// Only count the matches, do not get them.
        /// </summary>
        public bool CountOnly { get; set; }

        public IList<SortItem> OrderBy { get; private set; }

        public TimeSpan ExecutionTime { get; set; }

        /// <summary>
        /// Keeps the sort items whose column is one of the columns (spelled as there, direction ASC or DESC)
        /// and drops the others: the sort items are written into the SQL as they are.
        /// </summary>
        public void CleanupSortItems(IEnumerable<string> columns)
        {
            for (var i = OrderBy.Count - 1; i >= 0; i--)
            {
                var item = OrderBy[i];
                var column = item == null ? null : Match(columns, item.Column);
                var direction = item == null ? null : Match(Enum.GetNames(typeof(SortDirection)), item.Direction);

                if (column == null || (item.Direction != null && direction == null))
                {
                    OrderBy.RemoveAt(i);
                }
                else
                {
                    OrderBy[i] = new SortItem(column, direction);
                }
            }
        }

        private static string Match(IEnumerable<string> names, string name)
        {
            return names.FirstOrDefault(x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
