using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web;
using System.Web.Caching;

namespace Sysazo.Core.Caching
{
    /// <summary>
    /// An ICacheProvider over the ASP.NET application cache (HttpRuntime.Cache). Content is kept as a serialized
    /// snapshot and each Get hands out a copy, as ContentService expects: it changes the item it reads (Copy)
    /// and compares the item it reads with the one it was given (Update, CacheService.OnContentUpdated).
    /// </summary>
    public class HttpCacheProvider : ICacheProvider
    {
        private const string Prefix = "Sysazo:";

        private static Cache Cache
        {
            get { return HttpRuntime.Cache; }
        }

        private static string GetKey(CacheRegion region, string key)
        {
            return Prefix + region + ":" + key;
        }

        public T Get<T>(CacheRegion region, string key)
        {
            object value = Cache[GetKey(region, key)];
            if (value is Snapshot)
            {
                value = ((Snapshot)value).Copy();
            }
            return value is T ? (T)value : default(T);
        }

        public bool Exists(CacheRegion region, string key)
        {
            return Cache[GetKey(region, key)] != null;
        }

        public void Put(CacheRegion region, string key, object value)
        {
            // The cache holds no nulls: an absent key reads as null anyway.
            if (value == null)
            {
                Cache.Remove(GetKey(region, key));
            }
            else
            {
                Cache.Insert(GetKey(region, key), value is Model.Content ? Snapshot.Of(value) : value);
            }
        }

        public void Remove(CacheRegion region, params string[] keys)
        {
            foreach (string key in keys)
            {
                Cache.Remove(GetKey(region, key));
            }
        }

        public void RemoveStartingWith(CacheRegion region, params string[] prefixes)
        {
            RemoveWhere(key => prefixes.Any(x => key.StartsWith(GetKey(region, x), StringComparison.Ordinal)));
        }

        public void Clear(CacheRegion region)
        {
            RemoveWhere(key => key.StartsWith(GetKey(region, string.Empty), StringComparison.Ordinal));
        }

        public void Clear()
        {
            RemoveWhere(key => key.StartsWith(Prefix, StringComparison.Ordinal));
        }

        // A value's serialized form; a value that cannot be serialized is kept as it is.
        private class Snapshot
        {
            private byte[] _data;

            public static object Of(object value)
            {
                try
                {
                    var stream = new MemoryStream();
                    new BinaryFormatter().Serialize(stream, value);
                    return new Snapshot { _data = stream.ToArray() };
                }
                catch (SerializationException)
                {
                    return value;
                }
            }

            public object Copy()
            {
                return new BinaryFormatter().Deserialize(new MemoryStream(_data));
            }
        }

        private static void RemoveWhere(Func<string, bool> predicate)
        {
            var keys = new List<string>();
            foreach (DictionaryEntry entry in Cache)
            {
                var key = entry.Key as string;
                if (key != null && predicate(key))
                {
                    keys.Add(key);
                }
            }
            keys.ForEach(x => Cache.Remove(x));
        }
    }
}
