using System;
using System.Collections.Generic;
using Sysazo.Core.Helpers;

namespace Sysazo.Core.Collections
{
    /// <summary>
    /// Named values stored as XML: <c>&lt;d&gt;&lt;p n="name" t="type"&gt;value&lt;/p&gt;...&lt;/d&gt;</c>
    /// (see PersistanceHelper; read back with PersistanceHelper.ToPersistableDictionary).
    /// </summary>
    [Serializable]
    public class PersistableDictionary : Dictionary<string, object>
    {
        public PersistableDictionary()
        {
        }

        protected PersistableDictionary(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The value under key, or null if there is none (callers test <c>MetaData[key] != null</c>).
        /// </summary>
        public new object this[string key]
        {
            get { object value; return TryGetValue(key, out value) ? value : null; }
            set { base[key] = value; }
        }

        /// <summary>
        /// The value as a T (converted if it was stored as another type), or default(T) if there is none.
        /// </summary>
        public T Get<T>(string key)
        {
            object value;
            if (!TryGetValue(key, out value) || value == null)
            {
                return default(T);
            }

            return value is T ? (T)value : PersistanceHelper.ConvertFromString<T>(PersistanceHelper.ConvertToString(value));
        }

        public string ToXml()
        {
            return PersistanceHelper.ToXml(this);
        }

        public override string ToString()
        {
            return ToXml();
        }
    }
}
