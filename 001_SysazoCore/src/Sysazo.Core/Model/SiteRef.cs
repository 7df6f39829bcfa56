/*
 * Refers to a site language by its LanguageID and resolves it lazily through SiteService. Key is
 * the stored form of ID, and Value caches the loaded Site in a non-serialized field that changing
 * ID or cloning clears. Equality compares keys and the hash uses ID, so equal refs hash alike.
 */
using System;
using System.Web.Script.Serialization;
using Sysazo.Core.Helpers;
using Sysazo.Core.Services;

namespace Sysazo.Core.Model
{
    /// <summary>
    /// A reference to a site language (by its LanguageID).
    /// </summary>
    [Serializable]
    public class SiteRef : IRef, IDeepCloneable
    {
        private int? _id;
        [NonSerialized]
        private Site _value;

        public int? ID
        {
            get { return _id; }
            set
            {
                // Clears the cached Site only when ID actually changes, so assigning the same
                // value keeps it.
                if (_id != value)
                {
                    _id = value;
                    _value = null;
                }
            }
        }

        /// <summary>
        /// The language of the referenced site: the same number as ID.
        /// </summary>
        public int? LanguageID
        {
            get { return ID; }
        }

        [ScriptIgnore]
        public Site Value
        {
            get
            {
                // A null ID yields null without a lookup; if the lookup returns null, it is
                // repeated on each access.
                if (_value == null && ID != null)
                {
                    _value = ServiceLocator.Get<SiteService>().Get((int)ID);
                }
                return _value;
            }
        }

        public string Key
        {
            get { return PersistanceHelper.ConvertToString(ID); }
            set { ID = PersistanceHelper.ConvertFromString<int?>(value); }
        }

        object IRef.Value
        {
            get { return Value; }
        }

        public override bool Equals(object obj)
        {
            var r = obj as SiteRef;
            return r != null && Key == r.Key;
        }

        public override int GetHashCode()
        {
            return ID == null ? 0 : (int)ID;
        }

        public override string ToString()
        {
            return Key;
        }

        public object DeepClone()
        {
            var clone = (SiteRef)MemberwiseClone();
            clone._value = null;
            return clone;
        }
    }
}
