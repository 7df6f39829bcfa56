using System;
using System.Reflection;

namespace Sysazo.Core.Model
{
    /// <summary>
    /// A string that is either a literal value or, when <see cref="ResourceType"/> is set,
    /// the name of a static resource property on that type.
    /// </summary>
    public class LocalizableString
    {
        private readonly string _propertyName;

        public LocalizableString(string propertyName)
        {
            _propertyName = propertyName;
        }

        public string Value { get; set; }

        public Type ResourceType { get; set; }

        public string GetLocalizableValue()
        {
            if (ResourceType == null || Value == null)
            {
                return Value;
            }

            var property = ResourceType.GetProperty(Value, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);

            if (property == null || property.PropertyType != typeof(string))
            {
                throw new InvalidOperationException(String.Format("The resource type {0} has no string property {1} for {2}.", ResourceType.FullName, Value, _propertyName));
            }

            return (string)property.GetValue(null, null);
        }
    }
}
