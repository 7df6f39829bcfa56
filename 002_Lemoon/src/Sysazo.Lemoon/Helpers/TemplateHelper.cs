/*
 * Decides which template a content item uses, and lists the template and master page files
 * available under the application's Lemoon folder; both listings read the directory through
 * PathHelper.GetFileNames.
 */
using Sysazo.Core;
using Sysazo.Core.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;

namespace Sysazo.Lemoon.Helpers
{
    internal static class TemplateHelper
    {
        internal static string GetTemplate(Content content)
        {
            if (content == null) return null;
            // The content's own template wins over its content type's, which wins over the site's;
            // the result is null when all three are null.
            return content.Template ?? content.ContentType.Template ?? content.Site.Template;
        }

        internal static Dictionary<string, string> GetTemplates()
        {
            return GetFiles(string.Format("{0}Lemoon/Templates", SysazoContext.Current.ApplicationDirectory), ".aspx");
        }

        internal static Dictionary<string, string> GetMasterPages()
        {
            return GetFiles(string.Format("{0}Lemoon/MasterPages", SysazoContext.Current.ApplicationDirectory), ".master");
        }

        /// <summary>
        /// Keys are application-relative virtual paths and values are bare names: a file Page.aspx
        /// gives the key "~/Lemoon/Templates/Page.aspx" mapped to "Page". An extension other than
        /// these two yields an empty dictionary.
        /// </summary>
        private static Dictionary<string, string> GetFiles(string path, string extension)
        {
            var result = new Dictionary<string, string>();

            foreach (string f in PathHelper.GetFileNames(path, true))
            {
                if (f.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                {
                    if (extension.Equals(".master", StringComparison.OrdinalIgnoreCase))
                    {
                        result.Add("~/Lemoon/MasterPages/" + Path.GetFileName(f), Path.GetFileNameWithoutExtension(f));
                    }
                    else if (extension.Equals(".aspx", StringComparison.OrdinalIgnoreCase))
                    {
                        result.Add("~/Lemoon/Templates/" + Path.GetFileName(f), Path.GetFileNameWithoutExtension(f));
                    }
                }
            }

            return result;
        }
    }
}
