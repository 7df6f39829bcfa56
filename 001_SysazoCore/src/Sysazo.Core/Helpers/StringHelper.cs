using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Sysazo.Core.Helpers
{
    public static class StringHelper
    {
        // "{{" and "}}" are literal braces, "{name}" a placeholder. Names the values lack are left in place,
        // so a template can be filled in steps (the repositories fill {join}/{where} before {top}/{orderby}).
        private static readonly Regex _placeholder = new Regex(@"\{\{|\}\}|\{(\w+)\}", RegexOptions.Compiled);

        /// <summary>
        /// Fills the named placeholders of the format from the (case-insensitive) properties of values.
        /// </summary>
        public static string NamedFormat(this string format, object values)
        {
            var properties = TypeDescriptor.GetProperties(values);
            return _placeholder.Replace(format, m =>
            {
                if (m.Value == "{{") return "{";
                if (m.Value == "}}") return "}";
                var property = properties.Find(m.Groups[1].Value, true);
                return property == null ? m.Value : Convert.ToString(property.GetValue(values));
            });
        }

        public static string Ellipsis(this string text, int length)
        {
            if (text == null || text.Length <= length) return text;
            return text.Substring(0, length) + "...";
        }

        // The following return the whole text when the separator is not found.

        public static string LeftBefore(this string text, string separator)
        {
            int index = text.IndexOf(separator, StringComparison.Ordinal);
            return index < 0 ? text : text.Substring(0, index);
        }

        public static string LeftBeforeLast(this string text, string separator)
        {
            return LeftBeforeLast(text, separator, StringComparison.Ordinal);
        }

        public static string LeftBeforeLast(this string text, string separator, StringComparison comparison)
        {
            int index = text.LastIndexOf(separator, comparison);
            return index < 0 ? text : text.Substring(0, index);
        }

        public static string RightAfter(this string text, string separator)
        {
            int index = text.IndexOf(separator, StringComparison.Ordinal);
            return index < 0 ? text : text.Substring(index + separator.Length);
        }

        public static string RightAfterLast(this string text, string separator)
        {
            int index = text.LastIndexOf(separator, StringComparison.Ordinal);
            return index < 0 ? text : text.Substring(index + separator.Length);
        }

        public static string ToTitleCase(this string text)
        {
            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(text);
        }
    }
}
