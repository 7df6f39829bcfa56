/*
 * Holds one page's items with the paging figures of the whole list; the page count is worked out
 * once, in the constructor, from the total and the page size.
 */
using System;
using System.Collections.Generic;

namespace Sysazo.Core.Collections
{
    /// <summary>
    /// The items of one page, with the paging of the whole list.
    /// </summary>
    public class PagedList<T> : List<T>, IPagedList
    {
        public PagedList(IEnumerable<T> items, int pageIndex, int pageSize, int totalItemCount)
        {
            if (items != null)
            {
                AddRange(items);
            }

            PageIndex = pageIndex;
            PageSize = pageSize;
            TotalItemCount = totalItemCount;
            // Rounds up, so 25 items at 10 a page give 3 pages; a page size of 0 or less means one
            // page, or none when the list is empty.
            PageCount = pageSize > 0 ? (int)Math.Ceiling(totalItemCount / (double)pageSize) : (totalItemCount > 0 ? 1 : 0);
        }

        public int PageIndex { get; set; }

        public int PageNumber
        {
            get { return PageIndex + 1; }
        }

        public int PageSize { get; set; }

        public int PageCount { get; set; }

        public int TotalItemCount { get; set; }

        public bool HasPreviousPage
        {
            get { return PageIndex > 0; }
        }

        public bool HasNextPage
        {
            get { return PageIndex < PageCount - 1; }
        }
    }
}
