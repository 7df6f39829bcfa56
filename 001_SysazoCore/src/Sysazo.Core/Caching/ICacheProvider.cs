namespace Sysazo.Core.Caching
{
    /// <summary>
    /// A store of objects by region and key.
    /// </summary>
    public interface ICacheProvider
    {
        /// <summary>Returns the cached value, or the default of T when there is none.</summary>
        T Get<T>(CacheRegion region, string key);

        bool Exists(CacheRegion region, string key);

        void Put(CacheRegion region, string key, object value);

        void Remove(CacheRegion region, params string[] keys);

        /// <summary>Removes every key that starts with one of the prefixes.</summary>
        void RemoveStartingWith(CacheRegion region, params string[] prefixes);

        void Clear(CacheRegion region);

        void Clear();
    }
}
