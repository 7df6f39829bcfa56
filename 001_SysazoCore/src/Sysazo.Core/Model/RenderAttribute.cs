using System;

namespace Sysazo.Core.Model
{
    /// <summary>
    /// How an extension or a persisted property is shown: its (localizable) name and description,
    /// its weight among the fields and where it is shown.
    /// </summary>
    [Serializable, AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = false)]
    public class RenderAttribute : Attribute
    {
        private short? _weight;

        public RenderAttribute()
        {
            ShowForDisplay = true;
            ShowForEdit = true;
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public string ExportTitle { get; set; }

        public Type ResourceType { get; set; }

        public bool ShowForDisplay { get; set; }

        public bool ShowForEdit { get; set; }

        public short Weight
        {
            get { return _weight ?? 0; }
            set { _weight = value; }
        }

        public string GetName()
        {
            return new LocalizableString("Name") { Value = Name, ResourceType = ResourceType }.GetLocalizableValue();
        }

        public string GetDescription()
        {
            return new LocalizableString("Description") { Value = Description, ResourceType = ResourceType }.GetLocalizableValue();
        }

        /// <summary>
        /// Gets the weight, or null if none was given.
        /// </summary>
        public short? GetWeight()
        {
            return _weight;
        }
    }
}
