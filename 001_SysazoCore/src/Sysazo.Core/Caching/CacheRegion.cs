namespace Sysazo.Core.Caching
{
    /// <summary>
    /// The regions of the cache, each cleared on its own.
    /// </summary>
    public enum CacheRegion
    {
        Comment,
        Content,
        Dashboard,
        Extension,
        Permission,
        Role,
        Setting,
        Site,
        Taxonomy,
        User
    }
}
