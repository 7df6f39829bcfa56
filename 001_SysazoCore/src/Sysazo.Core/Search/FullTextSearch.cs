using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Sysazo.Core.Search
{
    /// <summary>
    /// Turns the text a user searches for into a full-text search condition (CONTAINS/CONTAINSTABLE):
    /// every word or "quoted phrase" a quoted term, all of them required; a term ending with * matches
    /// the words that begin with it.
    /// </summary>
    public class FullTextSearch
    {
        private static readonly Regex _terms = new Regex("\"([^\"]*)\"|[^\\s\"]+");

        public FullTextSearch(string text, FullTextSearchOptions options)
        {
            var terms = new List<string>();

            foreach (Match match in _terms.Matches(text ?? string.Empty))
            {
                var term = (match.Groups[1].Success ? match.Groups[1].Value : match.Value).Trim();

                if ((options & FullTextSearchOptions.TrimPrefixAll) == FullTextSearchOptions.TrimPrefixAll)
                {
                    term = term.TrimStart('*').Trim();
                }

                if (term.Trim('*').Length > 0)
                {
                    terms.Add("\"" + term + "\"");
                }
            }

            NormalForm = string.Join(" AND ", terms);
        }

        /// <summary>
        /// The search condition.
        /// </summary>
        public string NormalForm { get; private set; }

        /// <summary>
        /// The locale identifier of a language code, for the LANGUAGE of a full-text search (0, neutral, if unknown).
        /// </summary>
        public int GetLCID(string languageCode)
        {
            try
            {
                return CultureInfo.CreateSpecificCulture(languageCode).LCID;
            }
            catch (ArgumentException)
            {
                return 0;
            }
        }
    }
}
