/*
 * Builds a lookup from language codes to display names out of the neutral cultures .NET knows, and
 * resolves single codes against it. The list is kept in the ASP.NET application cache under one
 * key, so later requests reuse it until the cache drops it.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Sysazo.Core.Services;
using System.Globalization;

namespace Sysazo.Lemoon.Services
{
    public class GlobalizationService
    {
        public static Dictionary<string, string> GetAllLanguages()
        {
            Dictionary<string, string> languages = (Dictionary<string, string>)HttpContext.Current.Cache.Get("lemoon.web.languages");
            

            if (languages == null)
            {
                languages = new Dictionary<string, string>();

                foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.NeutralCultures))
                {
                    // Keys are lowercase two-letter ISO codes. The invariant culture and cultures
                    // whose ISO name is not two letters are skipped, and the first culture to
                    // claim a code wins. For example, Swedish becomes "sv" → "Swedish [sv]".
                    if (!languages.ContainsKey(culture.TwoLetterISOLanguageName.ToLower()) && 
                        culture.LCID != CultureInfo.InvariantCulture.LCID &&
                        culture.TwoLetterISOLanguageName.Length == 2)
                        languages.Add(culture.TwoLetterISOLanguageName.ToLower(), culture.EnglishName + " [" + culture.TwoLetterISOLanguageName.ToLower() + "]");
                }
                
                HttpContext.Current.Cache["lemoon.web.languages"] = languages;
            }

            return languages;
        }

        public static string GetLanguageName(string languageCode)
        {
            if (string.IsNullOrEmpty(languageCode)) 
                return string.Empty;

            Dictionary<string, string> languages = GetAllLanguages();
            string language = string.Empty;
            // The dictionary uses its default case-sensitive comparer against lowercase keys, so
            // "SV" misses and yields an empty string.
            if (languages.TryGetValue(languageCode, out language))
                return language;

            return string.Empty;
        }
    }
}
