/*
 * Resolves admin theme URLs from the configured theme, falling back to the default theme when a
 * file is missing. Each answer is cached per host and relative path.
 */
using System.Web;
using System.IO;
using Sysazo.Core.Configuration;
using Sysazo.Lemoon.Helpers;
using System.Web.Security;
using Sysazo.Core.Helpers;
using Sysazo.Core;
using Sysazo.Core.Services;

namespace Sysazo.Lemoon.Services
{
    public class ThemeService
    {
        public static string CurrentThemeUrl
        {
            get
            {
                return PathHelper.ResolveUrl(string.Format("~/admin/theme/{0}/", SysazoConfiguration.Current.Theme.Name));
            }
        }

        public static string GetUrl(string relativeUrl)
        {
            string key = string.Format("theme-{0}-{1}", HttpContext.Current.Request.Url.Host, relativeUrl);
            
            string imageUrl = (string)HttpRuntime.Cache[key];
            if (imageUrl == null)
            {
                imageUrl = PathHelper.ResolveUrl(string.Format("~/admin/theme/{0}/{1}", SysazoConfiguration.Current.Theme.Name, relativeUrl));
                if (!File.Exists(HttpContext.Current.Server.MapPath(imageUrl)))
                    imageUrl = PathHelper.ResolveUrl(string.Format("~/admin/theme/{0}/{1}", SysazoConfiguration.Current.DefaultTheme.Name, relativeUrl));

                // Once cached, the answer is reused as is. A file added to the current theme later
                // is not picked up while the entry stays in the cache.
                HttpRuntime.Cache[key] = imageUrl;
            }

            return imageUrl;
        }
    }
}
