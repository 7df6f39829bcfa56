/*
 * Registers the application's URL routes and maps request URLs back to content. AddLemoonRoutes
 * adds the routes from most specific to the catch-all, because the route table uses the first
 * route that matches. GetByUrlInternal splits a URL into host and path. It picks a site from a
 * "~N/" or "$N/" prefix, a host binding or the current context. It then passes the site and path
 * to GetByPathInternal, which looks up the content by slug in that site's language.
 */
using Sysazo.Core;
using Sysazo.Core.Configuration;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Web.Routing;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Routing;

namespace Sysazo.Lemoon.Helpers
{
    public static class RouteHelper
    {
        public static void AddLemoonRoutes(this RouteCollection routes)
        {
            routes.Add("AdminAPI", new Route("admin/api/{controller}/{action}", new ApiRouteHandler()));
            
            // Routing anchors each constraint to the whole segment, so lid must look like "$2" or
            // "$-1". For the crop routes, "10x20-100x50/a.jpg" under the configured ThumbPath
            // gives x=10, y=20, width=100 and height=50. ThumbPath is read once, at registration.
            routes.Add("ThumbCropLanguage", new Route("{lid}/" + SysazoConfiguration.Current.ThumbPath + "/{x}x{y}-{width}x{height}/{*slug}",
                null, new RouteValueDictionary { { "lid", @"\$-?\d+" }, { "x", @"\d+" }, { "y", @"\d+" }, { "width", @"\d+" }, { "height", @"\d+" } }, new FileRouteHandler()));
            routes.Add("ThumbCrop", new Route(SysazoConfiguration.Current.ThumbPath + "/{x}x{y}-{width}x{height}/{*slug}",
                null, new RouteValueDictionary { { "x", @"\d+" }, { "y", @"\d+" }, { "width", @"\d+" }, { "height", @"\d+" } }, new FileRouteHandler()));
            routes.Add("ThumbDimensionsLanguage", new Route("{lid}/" + SysazoConfiguration.Current.ThumbPath + "/{width}x{height}/{*slug}", null,
                new RouteValueDictionary { { "lid", @"\$-?\d+" }, { "width", @"\d+" }, { "height", @"\d+" } }, new FileRouteHandler()));
            routes.Add("ThumbDimensions", new Route(SysazoConfiguration.Current.ThumbPath + "/{width}x{height}/{*slug}", null,
                new RouteValueDictionary { { "width", @"\d+" }, { "height", @"\d+" } }, new FileRouteHandler()));
            // A bare size such as "200" fails the constraints of the crop and dimension routes
            // above, so it falls through to these.
            routes.Add("ThumbSizeLanguage", new Route("{lid}/" + SysazoConfiguration.Current.ThumbPath + "/{size}/{*slug}", null,
                new RouteValueDictionary { { "lid", @"\$-?\d+" }, { "size", @"\d+" } }, new FileRouteHandler()));
            routes.Add("ThumbSize", new Route(SysazoConfiguration.Current.ThumbPath + "/{size}/{*slug}", null,
                new RouteValueDictionary { { "size", @"\d+" } }, new FileRouteHandler()));
            
            // Admin file routes take lid as a plain, possibly negative number, without the "$"
            // prefix used by the public routes.
            routes.Add("AdminFileVersion", new Route("admin/file/{id}/{lid}/{version}", null,
                new RouteValueDictionary { { "id", @"\d+" }, { "lid", @"-?\d+" }, { "version", @"\d+" } }, new FileRouteHandler()));
            routes.Add("AdminFileLanguage", new Route("admin/file/{id}/{lid}", null,
                new RouteValueDictionary { { "id", @"\d+" }, { "lid", @"-?\d+" } }, new FileRouteHandler()));
            routes.Add("AdminFile", new Route("admin/file/{id}", null,
                new RouteValueDictionary { { "id", @"\d+" } }, new FileRouteHandler()));
            
            routes.Add("FileLanguage", new Route("{lid}/" + SysazoConfiguration.Current.FilePath + "/{*slug}",
                null, new RouteValueDictionary { { "lid", @"\$-?\d+" } }, new FileRouteHandler()));
            routes.Add("File", new Route(SysazoConfiguration.Current.FilePath + "/{*slug}", new FileRouteHandler()));

            // The language catch-all also accepts a "~" prefix, as in "~3/about"; CatchAll matches
            // every remaining URL and must stay last.
            routes.Add("CatchAllLanguage", new Route("{lid}/{*slug}", null, new RouteValueDictionary { { "lid", @"(~|\$)-?\d+" } }, new ContentRouteHandler()));
            routes.Add("CatchAll", new Route("{*slug}", new ContentRouteHandler()));
        }

        internal static Content GetByUrlInternal(string url)
        {
            if (string.IsNullOrEmpty(url)) return null;

            string host = null;
            string path;
            // Only http and https URLs are split into host and path; any other string is treated
            // as a path with no host, which later selects the current site.
            if (Regex.IsMatch(url, "^https?://", RegexOptions.IgnoreCase))
            {
                url = url.RightAfter("//");
                if (url.Contains("/"))
                {
                    host = url.LeftBefore("/");
                    path = "/" + url.RightAfter("/");
                }
                else
                {
                    host = url;
                    path = "/";
                }
            }
            else
            {
                path = url;
            }

            // The application path is removed case-insensitively, so the remaining path can begin
            // with a site prefix.
            if (path.StartsWith(SysazoContext.Current.ApplicationPath, StringComparison.OrdinalIgnoreCase))
            {
                path = path.RightAfter(SysazoContext.Current.ApplicationPath);
            }

            SiteService siteService = ServiceLocator.Get<SiteService>();
            Site site = null;
            int siteID;
            // Example: "$2/news/item" matches with group 2 equal to "2", so site 2 is fetched; the
            // prefix is removed from path even if that lookup finds no site.
            Match m = Regex.Match(path, "^(~|\\$)(-?\\d+)/");
            if (m.Success && int.TryParse(m.Groups[2].Value, out siteID))
            {
                site = siteService.Get(siteID);
                path = path.RightAfter("/");
            }
            if (site == null)
            {
                // An absolute URL whose host has no matching binding leaves site null, so the
                // lookup returns null instead of falling back to the current site.
                if (host != null)
                {
                    Binding b = siteService.GetAllBindings().FirstOrDefault(x => x.HostName.Equals(host, StringComparison.OrdinalIgnoreCase));
                    if (b != null) site = b.Site;
                }
                else
                {
                    site = SysazoContext.Current.Site;
                }
            }
            return GetByPathInternal(site, path);
        }

        internal static Content GetByPathInternal(Site site, string path)
        {
            if (site == null) return null;

            ContentService contentService = ServiceLocator.Get<ContentService>();
            Content result = null;
            // Trailing slashes are trimmed so "news/" and "news" look up the same slug. An empty
            // path means the site's default content, or null when the site has none.
            path = path != null ? path.TrimEnd('/') : path;
            if (string.IsNullOrEmpty(path))
            {
                if (site.DefaultContentID.HasValue)
                {
                    result = contentService.GetInternal(site.DefaultContentID.Value, site.LanguageID);
                }
            }
            else
            {
                string nextPath = path;
                result = contentService.GetBySlugInternal(nextPath, site.LanguageID);
                // On a miss, it retries with the shorter path returned by RightAfter("/") until a
                // slug matches or that call no longer changes the path.
                while (result == null && nextPath.RightAfter("/") != nextPath)
                {
                    nextPath = nextPath.RightAfter("/");
                    result = contentService.GetBySlugInternal(nextPath, site.LanguageID);
                }
            }
            return result;
        }
    }
}
