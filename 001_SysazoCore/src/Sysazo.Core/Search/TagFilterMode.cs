namespace Sysazo.Core.Search
{
    /// <summary>
    /// Whether content must have all or any of the tags searched for.
    /// </summary>
    public enum TagFilterMode
    {
        All,
        Any
    }
}
