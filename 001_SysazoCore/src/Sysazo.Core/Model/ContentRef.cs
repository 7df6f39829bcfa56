using System;
using System.Web.Script.Serialization;
using Sysazo.Core.Helpers;
using Sysazo.Core.Services;

namespace Sysazo.Core.Model
{
    /// <summary>
    /// A reference to a content item in a language. With ID null and LanguageID set it refers to the root of that site language.
    /// The stored key is "ID/LanguageID" (either part may be empty).
    /// </summary>
    [Serializable]
    public class ContentRef : IRef, IDeepCloneable
    {
        private int? _id;
        private int? _languageID;
        [NonSerialized]
        private Content _value;

        public int? ID
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    _value = null;
                }
            }
        }

        public int? LanguageID
        {
            get { return _languageID; }
            set
            {
                if (_languageID != value)
                {
                    _languageID = value;
                    _value = null;
                }
            }
        }

        /// <summary>
        /// Gets the referenced content item in its language (or the current site language if none is given).
        /// </summary>
        [ScriptIgnore]
        public Content Value
        {
            get
            {
                if (_value == null && ID != null)
                {
                    _value = ServiceLocator.Get<ContentService>().Get((int)ID, LanguageID ?? SysazoContext.Current.Site.LanguageID);
                }
                return _value;
            }
        }

        public string Key
        {
            get { return PersistanceHelper.ConvertToString(ID) + "/" + PersistanceHelper.ConvertToString(LanguageID); }
            set
            {
                var parts = (value ?? String.Empty).Split('/');
                ID = PersistanceHelper.ConvertFromString<int?>(parts[0]);
                LanguageID = parts.Length > 1 ? PersistanceHelper.ConvertFromString<int?>(parts[1]) : null;
            }
        }

        object IRef.Value
        {
            get { return Value; }
        }

        public override bool Equals(object obj)
        {
            var r = obj as ContentRef;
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
            var clone = (ContentRef)MemberwiseClone();
            clone._value = null;
            return clone;
        }
    }
}
