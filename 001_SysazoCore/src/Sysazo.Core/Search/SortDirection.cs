namespace Sysazo.Core.Search
{
    /// <summary>
    /// The directions a <see cref="SortItem.Direction"/> can name.
    /// </summary>
    public enum SortDirection
    {
        ASC,
        DESC
    }
}
