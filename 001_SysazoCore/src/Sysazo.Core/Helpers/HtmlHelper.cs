using System;
using System.Text.RegularExpressions;
using System.Web;

namespace Sysazo.Core.Helpers
{
    public static class HtmlHelper
    {
        // The page break the editor inserts: what comes before it is the short version of a text.
        private static readonly Regex _more = new Regex(@"<!--\s*pagebreak\s*-->", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex _tag = new Regex(@"<[^>]*>", RegexOptions.Compiled);
        private static readonly Regex _url = new Regex(@"\b(?:https?://|www\.)[^\s<""']+", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex _absolute = new Regex(@"^([a-z][a-z0-9+.\-]*:|//|#)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex _link = new Regex(@"\b(href|src)\s*=\s*([""'])(.*?)\2", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static string HtmlSafe(this string text)
        {
            return HttpUtility.HtmlEncode(text);
        }

        /// <summary>
        /// Encodes plain text for HTML; with lineBreaks its line breaks become &lt;br /&gt;.
        /// </summary>
        public static string HtmlSafe(string text, bool lineBreaks)
        {
            var html = HttpUtility.HtmlEncode(text);
            return lineBreaks && html != null ? html.Replace("\r\n", "\n").Replace("\n", "<br />") : html;
        }

        /// <summary>
        /// Escapes text for a quoted JavaScript string (line breaks are left to the caller).
        /// </summary>
        public static string JsSafe(this string text)
        {
            return text == null ? null : text.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
        }

        public static string StripHtml(this string html)
        {
            return html == null ? null : HttpUtility.HtmlDecode(_tag.Replace(html, string.Empty));
        }

        public static bool HasMore(string html)
        {
            return html != null && _more.IsMatch(html);
        }

        public static string Less(string html)
        {
            return _more.Split(html, 2)[0];
        }

        /// <summary>
        /// Turns the web addresses in (encoded) text into links with the given rel attribute.
        /// </summary>
        public static string Linkify(string html, string rel)
        {
            return html == null ? null : _url.Replace(html, m => string.Format("<a href=\"{0}{1}\" rel=\"{2}\">{1}</a>",
                m.Value.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? "http://" : string.Empty, m.Value, rel));
        }

        /// <summary>
        /// Resolves the relative href and src attributes of the HTML against the root url (e.g. a site's url).
        /// </summary>
        public static string ToAbsoluteUrls(this string html, string root)
        {
            if (html == null) return null;
            var baseUri = new Uri(root);
            return _link.Replace(html, m =>
            {
                var url = HttpUtility.HtmlDecode(m.Groups[3].Value);
                if (_absolute.IsMatch(url)) return m.Value;
                return m.Groups[1].Value + "=" + m.Groups[2].Value + HttpUtility.HtmlAttributeEncode(new Uri(baseUri, url).ToString()) + m.Groups[2].Value;
            });
        }
    }
}
