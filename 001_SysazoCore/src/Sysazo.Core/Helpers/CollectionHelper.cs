using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using Sysazo.Core.Model;

namespace Sysazo.Core.Helpers
{
    public static class CollectionHelper
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        public static string Join<T>(this IEnumerable<T> items, string separator, Func<T, string> selector)
        {
            return string.Join(separator, items.Select(selector));
        }

        /// <summary>
        /// Returns a deep copy of the list, each item cloned.
        /// </summary>
        public static List<T> DeepClone<T>(this IEnumerable<T> items) where T : IDeepCloneable
        {
            return items.Select(x => (T)x.DeepClone()).ToList();
        }

        /// <summary>
        /// Builds the tree of a flat list of content: returns the items under parentID (for null: the items
        /// whose parent is not in the list) with their ChildrenInternal and ParentInternal set.
        /// </summary>
        public static List<Content> AsHierarchy(this IEnumerable<Content> items, int? parentID = null)
        {
            var list = items.ToList();
            var ids = new HashSet<int>(list.Select(x => x.ID));
            foreach (var item in list)
            {
                var children = list.Where(x => x.ParentID == item.ID).ToList();
                if (children.Count == 0) continue;
                children.ForEach(x => x.ParentInternal = item);
                item.ChildrenInternal = children;
            }
            return parentID != null
                ? list.Where(x => x.ParentID == parentID).ToList()
                : list.Where(x => x.ParentID == null || !ids.Contains(x.ParentID.Value)).ToList();
        }

        /// <summary>
        /// Copies the query string with the given name/value pairs set; a null value removes the name.
        /// </summary>
        public static NameValueCollection Rebuild(this NameValueCollection queryString, params object[] nameValuePairs)
        {
            var result = new NameValueCollection(queryString);
            for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
            {
                var name = Convert.ToString(nameValuePairs[i]);
                if (nameValuePairs[i + 1] == null) result.Remove(name);
                else result[name] = Convert.ToString(nameValuePairs[i + 1]);
            }
            return result;
        }

        public static string AsQueryString(this NameValueCollection queryString)
        {
            return string.Join("&", queryString.AllKeys.Where(x => x != null)
                .SelectMany(key => queryString.GetValues(key).Select(value => HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(value))));
        }
    }
}
