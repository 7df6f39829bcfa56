using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Sysazo.Core.Collections;
using Sysazo.Core.Model;

namespace Sysazo.Core.Helpers
{
    /// <summary>
    /// Converts persisted values to and from strings and XML, and reads and writes the [Persisted] properties
    /// of objects. A value is stored as <c>&lt;p n="name" t="type"&gt;value&lt;/p&gt;</c>, a dictionary as
    /// <c>&lt;d&gt;&lt;p .../&gt;...&lt;/d&gt;</c> (what the repositories query with <c>/d/p[@n=...]</c>).
    /// </summary>
    public static class PersistanceHelper
    {
        #region Strings

        /// <summary>
        /// Converts a value to its persisted string: invariant culture, booleans as true/false, dates round-trip,
        /// references by their Key, lists as their items separated by commas (a comma within an item as \,).
        /// </summary>
        public static string ConvertToString(this object value)
        {
            if (value == null) return null;
            if (value is string) return (string)value;
            if (value is bool) return (bool)value ? "true" : "false";
            if (value is DateTime) return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            if (value is Enum) return value.ToString();
            if (value is IRef) return ((IRef)value).Key;
            if (value is IEnumerable) return string.Join(",", ((IEnumerable)value).Cast<object>().Select(x => ConvertToString(x)?.Replace(",", "\\,")));
            return TypeDescriptor.GetConverter(value).ConvertToInvariantString(value);
        }

        public static T ConvertFromString<T>(string value)
        {
            return (T)ConvertFromString(value, typeof(T));
        }

        public static object ConvertFromString(string value, Type type)
        {
            if (type == typeof(string) || type == typeof(object)) return value;

            var elementType = GetElementType(type);
            if (value == null || (value.Length == 0 && elementType == null))
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }

            var underlyingType = Nullable.GetUnderlyingType(type) ?? type;
            if (underlyingType == typeof(DateTime))
            {
                return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            if (underlyingType.IsEnum) return Enum.Parse(underlyingType, value, true);
            if (typeof(IRef).IsAssignableFrom(type))
            {
                var reference = (IRef)Activator.CreateInstance(type);
                reference.Key = value;
                return reference;
            }
            if (elementType != null)
            {
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                foreach (var item in value.Length == 0 ? new string[0] : Regex.Split(value, @"(?<!\\),"))
                {
                    list.Add(ConvertFromString(item.Replace("\\,", ","), elementType));
                }
                return AsType(list, type, elementType);
            }
            return TypeDescriptor.GetConverter(underlyingType).ConvertFromInvariantString(value);
        }

        // A list of the items as the array type, or the list itself.
        private static object AsType(IList list, Type type, Type elementType)
        {
            if (!type.IsArray) return list;
            var array = Array.CreateInstance(elementType, list.Count);
            list.CopyTo(array, 0);
            return array;
        }

        #endregion

        #region Types

        /// <summary>
        /// Whether values of the type can be persisted (converted to a string and back).
        /// </summary>
        public static bool IsPersistable(Type type)
        {
            if (type == null) return false;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type.IsPrimitive || type.IsEnum || type == typeof(decimal) ||
                type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid) || typeof(IRef).IsAssignableFrom(type))
            {
                return true;
            }
            return typeof(IList).IsAssignableFrom(type) && IsPersistable(GetElementType(type));
        }

        /// <summary>
        /// The item type of an array or generic collection type, or null.
        /// </summary>
        public static Type GetElementType(Type type)
        {
            if (type.IsArray) return type.GetElementType();
            if (type == typeof(string)) return null;
            var enumerable = new[] { type }.Concat(type.GetInterfaces())
                .FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable == null ? null : enumerable.GetGenericArguments()[0];
        }

        // The stored type name: full name, plus the assembly's simple name outside mscorlib.
        private static string GetTypeName(Type type)
        {
            return type.Assembly == typeof(object).Assembly ? GetFullName(type) : GetFullName(type) + ", " + type.Assembly.GetName().Name;
        }

        private static string GetFullName(Type type)
        {
            if (type.IsArray) return GetFullName(type.GetElementType()) + "[]";
            if (!type.IsGenericType) return type.FullName;
            return type.GetGenericTypeDefinition().FullName + "[" + string.Join(",", type.GetGenericArguments().Select(x => "[" + GetTypeName(x) + "]")) + "]";
        }

        /// <summary>
        /// A copy of a persisted list or array (a new list holding the same items); other values are returned as they are.
        /// </summary>
        public static object Copy(object value)
        {
            if (!(value is IList)) return value;

            var elementType = GetElementType(value.GetType());
            var copy = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            foreach (var item in (IList)value) copy.Add(item);
            return AsType(copy, value.GetType(), elementType);
        }

        #endregion

        #region Xml

        public static XElement ToXElement(PersistedValue value)
        {
            var element = new XElement("p", new XAttribute("n", value.Name));
            if (value.Value != null)
            {
                element.Add(new XAttribute("t", GetTypeName(value.Value.GetType())));
                element.Value = ConvertToString(value.Value);
            }
            return element;
        }

        public static string ToXml(PersistedValue value)
        {
            return ToXElement(value).ToString(SaveOptions.DisableFormatting);
        }

        public static string ToXml(PersistableDictionary dictionary)
        {
            if (dictionary == null) return null;
            return new XElement("d", dictionary.Where(x => x.Value != null)
                .Select(x => ToXElement(new PersistedValue { Name = x.Key, Value = x.Value }))).ToString(SaveOptions.DisableFormatting);
        }

        public static PersistedValue ToPersistedValue(string xml)
        {
            return ToPersistedValue(XElement.Parse(xml));
        }

        private static PersistedValue ToPersistedValue(XElement element)
        {
            var typeName = (string)element.Attribute("t");
            return new PersistedValue
            {
                Name = (string)element.Attribute("n"),
                // a type that no longer exists keeps its text
                Value = typeName == null ? null : ConvertFromString(element.Value, Type.GetType(typeName) ?? typeof(string))
            };
        }

        public static PersistableDictionary ToPersistableDictionary(this string xml)
        {
            var dictionary = new PersistableDictionary();
            foreach (var element in XElement.Parse(xml).Elements("p"))
            {
                var value = ToPersistedValue(element);
                dictionary[value.Name] = value.Value;
            }
            return dictionary;
        }

        #endregion

        #region Persisted properties

        /// <summary>
        /// The [Persisted] properties of the object with their current values, in Render weight order.
        /// </summary>
        public static List<PersistedField> GetPersistedFields(this object obj)
        {
            return TypeDescriptor.GetProperties(obj).Cast<PropertyDescriptor>()
                .Where(x => x.Attributes.OfType<PersistedAttribute>().Any())
                .Select(x => new PersistedField(x) { Value = x.GetValue(obj) })
                .OrderBy(x => x.Weight ?? short.MaxValue)
                .ToList();
        }

        public static List<PersistedValue> GetPersistedValues(object obj)
        {
            return GetPersistedFields(obj).Select(x => new PersistedValue { Name = x.Name, Value = x.Value }).ToList();
        }

        /// <summary>
        /// Sets the [Persisted] properties of the object that the values name, converting values of another type.
        /// </summary>
        public static void SetPersistedValues(object obj, IEnumerable<PersistedValue> values)
        {
            var properties = TypeDescriptor.GetProperties(obj);
            foreach (var value in values)
            {
                var property = properties.Find(value.Name, false);
                if (property == null || property.IsReadOnly || !property.Attributes.OfType<PersistedAttribute>().Any()) continue;

                // an empty field is stored as null, as an unset one
                var converted = "".Equals(value.Value) && property.PropertyType == typeof(string) ? null
                    : value.Value == null || property.PropertyType.IsInstanceOfType(value.Value)
                    ? value.Value
                    : ConvertFromString(ConvertToString(value.Value), property.PropertyType);
                property.SetValue(obj, converted);
            }
        }

        #endregion
    }
}
