using System;

namespace Sysazo.Core.Model
{
    /// <summary>
    /// Marks a property whose value is stored with the object (e.g. in the ContentData XML of a content item).
    /// </summary>
    [Serializable, AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class PersistedAttribute : Attribute
    {
        public bool IsReadOnly { get; set; }
    }
}
