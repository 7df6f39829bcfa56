namespace Sysazo.Core.Collections
{
    /// <summary>
    /// One page of a longer list of items.
    /// </summary>
    public interface IPagedList
    {
        /// <summary>
        /// The number of items on this page.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// The page, 0-based.
        /// </summary>
        int PageIndex { get; }

        /// <summary>
        /// The page, 1-based (PageIndex + 1).
        /// </summary>
        int PageNumber { get; }

        /// <summary>
        /// The number of items on a page, 0 when there is a single page with all items.
        /// </summary>
        int PageSize { get; }

        int PageCount { get; }

        /// <summary>
        /// The number of items on all pages.
        /// </summary>
        int TotalItemCount { get; }
    }
}
