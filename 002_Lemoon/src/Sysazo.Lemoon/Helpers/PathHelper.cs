/*
 * Builds file lists and URLs: GetFileNames lists a directory's files, and ResolveUrl maps
 * "~"-prefixed and relative URLs onto the current application path. ResolveEditUrl builds an admin
 * URL and hands it to ParseUrl, which fills {id} and then calls ResolveUrl.
 */
using Sysazo.Core;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Sysazo.Lemoon.Helpers
{
    internal static class PathHelper
    {
        /// <summary>
        /// Returns an empty list, not null, when the directory does not exist; with fullPath false
        /// each entry is passed through RightAfterLast with a backslash.
        /// </summary>
        public static List<string> GetFileNames(string path, bool fullPath)
        {
            List<string> result = new List<string>();
            if (Directory.Exists(path))
            {
                result = Directory.GetFiles(path)
                    .Select(f => f)
                    .ToList();
                if (!fullPath)
                {
                    result = result
                        .Select(f => f.RightAfterLast("\\"))
                        .ToList();
                }
            }
            return result;
        }

        internal static string ResolveUrl(this string url)
        {
            if (string.IsNullOrEmpty(url)) return null;
            if (url.StartsWith("~"))
            {
                // Example: with ApplicationPath "/app/", "~/img/a.png" becomes "/app//img/a.png",
                // and the Replace collapses it to "/app/img/a.png".
                return (SysazoContext.Current.ApplicationPath + url.Substring(1)).Replace("//", "/");
            }
            // Absolute URLs with a scheme and root-relative paths are returned as they are; any
            // other URL gets the application path prepended.
            if (url.IndexOf("://") != -1 || url.StartsWith("/"))
            {
                return url;
            }
            return SysazoContext.Current.ApplicationPath + url;
        }

        internal static string ParseUrl(Content content, string url)
        {
            // Unlike ResolveUrl, empty input gives an empty string rather than null.
            if (string.IsNullOrEmpty(url)) return string.Empty;
            if (content != null)
            {
                url = url.NamedFormat(new { id = content.ID });
            }
            if (url.StartsWith("~")) url = ResolveUrl(url);
            return url;
        }

        internal static string ResolveEditUrl(ContentType type, bool create, int languageID = 0)
        {
            if (languageID == 0)
            {
                // {id} is not among the values supplied here, so ParseUrl fills it from the
                // current content; type is only read when create is true.
                return ParseUrl(SysazoContext.Current.Content, "~/admin/content/edit.aspx?id={id}{actionadd}"
                    .NamedFormat(new { actionadd = create ? string.Format("&action=add&ctid={0}", type.ID.ToString()) : string.Empty }));
            }
            return ParseUrl(SysazoContext.Current.Content, "~/admin/content/edit.aspx?lid={languageid}{actionadd}"
                    .NamedFormat(new { languageid = languageID, actionadd = create ? string.Format("&action=add&ctid={0}", type.ID.ToString()) : string.Empty }));
        }
    }
}
