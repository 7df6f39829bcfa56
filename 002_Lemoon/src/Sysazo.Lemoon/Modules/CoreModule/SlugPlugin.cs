/*
 * Builds URL slugs for content and keeps each one unique within its language. Inserts and updates
 * fill an empty slug from the title. A copy strips a trailing numeric suffix from the source slug
 * and runs it through Slugify again, so a fresh suffix is chosen. Slugify also keeps a document's
 * file extension separate from the name and appends a counter until the name is free.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Plugins;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Services;
using log4net;

namespace Sysazo.Lemoon.Modules.CoreModule
{
    [Serializable]
    [Author("Sysazo Software")]
    [DefaultValues("IsEnabled", true)]
    [Render(ResourceType = typeof(Resources), Description = "SlugPlugin_Description")]
    public class SlugPlugin : Plugin
    {
        #region Private

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Matches every character that is not a lowercase ASCII letter, digit, hyphen or
        /// whitespace; these are deleted after lowercasing and accent folding, so dots go too.
        /// </summary>
        private static readonly Regex _slug = new Regex(@"[^a-z0-9\-\s]", RegexOptions.Compiled);
        private static readonly Regex _whitespace = new Regex(@"\s+", RegexOptions.Compiled);
        private static readonly Regex _hyphens = new Regex(@"-{2,}", RegexOptions.Compiled);

        #endregion

        /// <summary>
        /// Only documents keep an extension; for other content the whole slug is the name. Example:
        /// document slug report-3.pdf becomes report, then report.pdf, which Slugify turns into
        /// report-1.pdf if report.pdf is taken.
        /// </summary>
        public void OnContentCopy(Content source, Content destination)
        {
            string slug = source.Slug;
            string extension = null;

            if (source is Document && source.Slug.IndexOf('.') > 0)
            {
                slug = source.Slug.LeftBeforeLast(".");
                extension = source.Slug.RightAfterLast(".");
            }

            // Only a hyphen plus digits at the very end counts as a suffix: page-2 becomes page,
            // while page2 is left alone.
            if (Regex.IsMatch(slug, @"-[0-9]+$"))
            {
                slug = slug.LeftBeforeLast("-");
            }

            if (extension != null)
            {
                slug = slug + "." + extension;
            }

            source.Slug = Slugify(slug, source.LanguageID, source is Document);
        }

        public void OnContentInsert(Content inserted)
        {
            SetSlug(inserted);
        }

        public void OnContentUpdate(Content original, Content updated)
        {
            SetSlug(updated);
        }

        /// <summary>
        /// Only a null or empty slug is replaced, so a slug that is already set survives later
        /// updates even when the title changes.
        /// </summary>
        private void SetSlug(Content content)
        {
            if (string.IsNullOrEmpty(content.Slug))
            {
                content.Slug = Slugify(content.Title, content.LanguageID, content is Document);
            }
        }

        /// <summary>
        /// Returns null for null or empty input. Example: " My Photo_1.JPG " with file set
        /// lowercases to my photo_1.jpg, the underscore becomes a hyphen, jpg is split off and the
        /// base collapses to my-photo-1, giving my-photo-1.jpg.
        /// </summary>
        public string Slugify(string input, int? languageID, bool file)
        {
            if (string.IsNullOrEmpty(input))
            {
                return null;
            }

            // http://en.wikipedia.org/wiki/Latin1
            char[] diacritics = new char[] { '_', 'à', 'á', 'â', 'ã', 'ä', 'å', 'ç', 'è', 'é', 'ê', 'ë', 'ì', 'í', 'î', 'ï', 'ñ', 'ò', 'ó', 'ô', 'õ', 'ö', 'ø', 'ù', 'ú', 'û', 'ü', 'ý', 'ÿ', 'þ', 'ð', 'ß', 'æ' };
            // The arrays are parallel: each character is replaced by the one at the same index, so
            // both must keep the same length.
            char[] normals   = new char[] { '-', 'a', 'a', 'a', 'a', 'a', 'a', 'c', 'e', 'e', 'e', 'e', 'i', 'i', 'i', 'i', 'n', 'o', 'o', 'o', 'o', 'o', 'o', 'u', 'u', 'u', 'u', 'y', 'y', 'p', 'd', 's', 'a' };

            string output = input.Trim().ToLower();

            // Remove diacritics
            for (var i = 0; i < diacritics.Length; i++)
            {
                output = output.Replace(diacritics[i], normals[i]);
            }

            // The raw input needs a dot after its first character for the text after the last dot
            // to become the extension; the filter then strips the dot itself.
            file = file && input.IndexOf('.') > 0;
            string extension = string.Empty;
            if (file)
            {
                int lastDot = output.LastIndexOf('.');
                extension = _slug.Replace(output.Substring(lastDot), string.Empty);
                output = _slug.Replace(output.Substring(0, lastDot), string.Empty);
            }
            else
            {
                output = _slug.Replace(output, string.Empty);
            }

            output = output.Trim();
            output = _whitespace.Replace(output, "-");
            output = _hyphens.Replace(output, "-");

            if (output.Length > 255 - extension.Length)
            {
                output = output.Substring(0, 255 - extension.Length);
            }
            // Removes hyphens left at either end, for example from a leading underscore or from a
            // length cut just after a hyphen.
            while (output.StartsWith("-"))
            {
                output = output.RightAfter("-");
            }
            while (output.EndsWith("-"))
            {
                output = output.LeftBeforeLast("-");
            }
            string slug = output;
            if (file)
            {
                slug = output + "." + extension;
            }

            if (languageID != null)
            {
                int i = 1;
                // Runs only when a language is given. A clash is a folder or file of that name in
                // the application directory, or an existing slug in that language. Tries go base,
                // base-1 to base-9, then one random five-digit number; if that also clashes, the
                // next pass throws.
                while (Directory.Exists(Core.SysazoContext.Current.ApplicationDirectory + slug) || File.Exists(Core.SysazoContext.Current.ApplicationDirectory + slug) || ContentService.SlugExists(slug, languageID.Value))
                {
                    if (i == 10)
                    {
                        i = new Random().Next(10000, 99999);
                        _log.DebugFormat("Trying random index: {0}, for slug: {1}", i + 1, slug);
                    }
                    else if (i > 10)
                    {
                        throw new Exception(string.Format("Could not generate unique slug: {0}.", slug));
                    }

                    if (file)
                    {
                        slug = output + "-" + i++ + "." + extension;
                    }
                    else
                    {
                        slug = output + "-" + i++;
                    }
                }
            }

            return slug;
        }
    }
}
