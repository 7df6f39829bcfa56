using System;

namespace Sysazo.Core.Model
{
    /// <summary>
    /// How a persisted property is laid out in forms (css classes, alignment and size).
    /// </summary>
    [Serializable, AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class LayoutAttribute : Attribute
    {
        public string Layout { get; set; }

        public string Custom { get; set; }

        public string Align { get; set; }

        public string Width { get; set; }

        public string Height { get; set; }
    }
}
