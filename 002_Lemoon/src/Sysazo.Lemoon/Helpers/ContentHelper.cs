#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Caching;
using Sysazo.Core;
using Sysazo.Core.Configuration;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Security;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Modules.CoreModule;
using Sysazo.Lemoon.Properties;

#endregion

namespace Sysazo.Lemoon.Helpers
{
    /// <summary>
    /// Provides helper methods for content objects. This class is
    /// attached to the content object in Lemoon.Tag.cshtml, hence
    /// available from views and templates.
    /// </summary>
    public static class ContentHelper
    {
        /// <summary>
        /// Gets the dimensions of an image as text. This method requires that the provided
        /// content is an image, or otherwise return an empty string.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns></returns>
        public static string Dimensions(this Document file)
        {
            // Non-images give an empty string. An image missing either dimension gives "n/a", and
            // 640 by 480 gives "640 x 480".
            if (file is Image)
            {
            	if (((Image) file).Width.HasValue && ((Image) file).Height.HasValue)
            	{
					return string.Format("{0} x {1}", ((Image) file).Width, ((Image) file).Height);
            	} else
            	{
					return "n/a";	
            	}	
            }

            return string.Empty;
        }

        #region Internal Methods

        #region GetContentStatus

        /// <summary>
        /// Gets the lock status of the content item as stated in <see cref="ContentStatus"/>.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <returns></returns>
        internal static ContentStatus GetContentStatus(this Content content)
        {
            // Content from another site counts as IsNull. Later checks rely on content being
            // non-null from this point on.
            if (content == null || content.Site.ID != SysazoContext.Current.Site.ID)
            {
                return ContentStatus.IsNull;
            }

            // A draft counts as Transient only for the user who created it; other users fall
            // through to the checks below.
            if (content != null && content.IsTransient && content.CreatedByID == SysazoContext.Current.User.ID)
            {
                return ContentStatus.Transient;
            }

            // Content in a language other than the site's is reported as Fallback before its lock
            // or permission is checked.
            if (content == null || content.LanguageID != SysazoContext.Current.Site.LanguageID)
            {
                return ContentStatus.Fallback;
            }

            if (content.IsLocked)
            {
                // && binds tighter than ||, so an admin always gets LockedByMe, whoever holds the
                // lock.
                if (content.LockedByID == SysazoContext.Current.User.ID && content.LockedByID != null || SysazoContext.Current.User.IsAdmin)
                {
                    return ContentStatus.LockedByMe;
                }
                return ContentStatus.Locked;
            }

        	var permissionService = Sysazo.Core.Services.ServiceLocator.Get<PermissionService>();
			// Reached only for unlocked content in the site's language; edit permission decides
			// between Editable and None.
			if (permissionService.HasPermission(AccessMask.Edit, content.Permission))
            {
                return ContentStatus.Editable;
            }

            return ContentStatus.None;
        }

        #endregion

        /// <summary>
        /// Determines whether the reference is set and points to a value.
        /// </summary>
        /// <param name="iref">The reference.</param>
        /// <returns></returns>
        public static bool HasValue(this IRef iref)
        {
            // Safe to call on a null reference.
            return iref != null && iref.Value != null;
        }

        /// <summary>
        /// Gets the status attributes (as class names) and notices (as tool tips) for the specified content item.
        /// </summary>
        /// <param name="content"></param>
        /// <param name="languageID"></param>
        /// <returns></returns>
        internal static string[] GetStatusAttributes(Content content, Int32 languageID)
        {
            List<String> statusAttributes = new List<String>();
            List<String> notices = new List<String>();

            // Returns two strings: index 0 holds space-separated CSS class names, and index 1
            // holds the tooltip text.
            if (!content.ContentType.IsLoaded)
            {
                statusAttributes.Add("notloaded");
                notices.Add(String.Format(Resources.ContentTypeMissing, content.ContentType.DisplayName));
            }

            if (content.IsTransient)
            {
                statusAttributes.Add("draft");
                statusAttributes.Add("notpublished");
                notices.Add(Resources.PageIsTransient);
            }

            if (content.IsLocked)
            {
                statusAttributes.Add("locked");
                notices.Add(String.Format(Resources.PageIsCheckedOut, content.LockedBy.DisplayName));

                if (content.LockedByID == SysazoContext.Current.User.ID && content.LockedByID != null)
                {
                    // "draft" can appear twice when a transient item is also locked by the current
                    // user.
                    statusAttributes.Add("draft");
                }
            }

            // Marks content as notpublished when it is unpublished or outside its
            // PublishedFrom/PublishedTo window, compared in UTC. The notice is added only when it
            // is unpublished.
            if (((content.IsPublished) && (((content.PublishedFrom == null) || (content.PublishedFrom.Value <= DateTime.UtcNow)) && ((content.PublishedTo == null) || (content.PublishedTo.Value >= DateTime.UtcNow)))) == false)
            {
                statusAttributes.Add("notpublished");
                if (!content.IsPublished) notices.Add(Resources.PageIsNotPublished);
            }

            if (content.PublishedFrom != null || content.PublishedTo != null)
            {
                statusAttributes.Add("date");

                // Dates are stored in UTC and shown in local time with the short "g" pattern.
                if (content.PublishedFrom != null && content.PublishedTo != null) { notices.Add(String.Format(Resources.PublishedBetween, content.PublishedFrom.Value.ToLocal().ToString("g"), content.PublishedTo.Value.ToLocal().ToString("g"))); }
                else if (content.PublishedFrom != null) { notices.Add(String.Format(Resources.PublishedFrom, content.PublishedFrom.Value.ToLocal().ToString("g"))); }
                else if (content.PublishedTo != null) { notices.Add(String.Format(Resources.PublishedTo, content.PublishedTo.Value.ToLocal().ToString("g"))); }
            }

            // Compares against the requested language, not the site language used in
            // GetContentStatus.
            if (content.LanguageID != languageID)
            {
                statusAttributes.Add("fallback");
                notices.Add(Resources.NotTranslated);
            }

            string[] statusAndNotice = new String[] { String.Empty, String.Empty };

            statusAndNotice[0] = statusAttributes.Join(" ", x => x);
            // Each notice's trailing periods are trimmed, the notices are joined, and one period
            // is added at the end. For example, "Locked." and "Not translated" become "Locked. Not
            // translated.".
            statusAndNotice[1] = notices.Join(". ", x => x.TrimEnd('.'));

            if (!String.IsNullOrEmpty(statusAndNotice[1]))
            {
                statusAndNotice[1] += ".";
            }

            return statusAndNotice;
        }

        #endregion

        #region Selected Content (UI Helpers)

        /// <summary>
        /// Gets the title to be used in menus: the short title if set, otherwise the shortened title.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <returns></returns>
        public static string MenuTitle(this Content content)
        {
            if (content == null)
            {
                return string.Empty;
            }

            // Only a null ShortTitle falls back. An empty ShortTitle is returned as is, and long
            // titles are cut by Ellipsis at 64.
            return content.ShortTitle ?? StringHelper.Ellipsis(content.Title, 64);
        }

        /// <summary>
        /// Gets the siteroot or section of the selected content, if any.
        /// </summary>
        /// <returns></returns>
        public static Content TopContent()
        {
            return TopContent(SysazoContext.Current.Content);
        }

        /// <summary>
        /// Gets the siteroot or section of the selected content, if any.
        /// </summary>
        /// <returns></returns>
        public static Content TopContent(this Content content)
        {
            // With fewer than two ancestors, the content itself is returned.
            if (content == null) return null;
            // Returns the second entry of Ancestors.
            if (content.Ancestors.Count > 1) return content.Ancestors[1];
            return content;
        }

        /// <summary>
        /// Determines whether the specified selected content is selected.
        /// </summary>
        /// <param name="selectedContent">Selected content, if any.</param>
        /// <returns>
        /// 	<c>true</c> if the specified selected content is selected; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsSelected(this Content selectedContent)
        {
            if (SysazoContext.Current.Content == null || selectedContent == null)
            {
                return false;
            }

            if (SysazoContext.Current.Content.ID == selectedContent.ID)
            {
                return true;
            }

            // SingleOrDefault throws if the same ID appears more than once among the ancestors.
            return SysazoContext.Current.Content.Ancestors.SingleOrDefault(x => x.ID == selectedContent.ID) != null;
        }

        #endregion

        #region AdminUrl

        /// <summary>
        /// Gets the lemoon url.
        /// </summary>
        /// <returns></returns>
        public static string AdminFileUrl(this Document file)
        {
            if (file == null)
            {
                return null;
            }

            // The version segment is added only when Version has a value.
            if (!file.Version.HasValue)
            {
                return PathHelper.ResolveUrl("~/admin/file/" + file.ID + "/" + file.LanguageID);
            }

            return PathHelper.ResolveUrl("~/admin/file/" + file.ID + "/" + file.LanguageID + "/" + file.Version);
        }

        /// <summary>
        /// Gets the lemoon url.
        /// </summary>
        /// <returns></returns>
        public static string AdminUrl(this Site site)
        {
            // A null site or content leads to the admin root.
            if (site == null) return PathHelper.ResolveUrl("~/admin/");

            return PathHelper.ResolveUrl("~/admin/site/default.aspx?lid=" + site.LanguageID);
        }

        /// <summary>
        /// Gets the lemoon url.
        /// </summary>
        /// <returns></returns>
        public static string AdminUrl(this Content content)
        {
            if (content == null) return PathHelper.ResolveUrl("~/admin/");

            // Folder is tested before Document, so the order of these checks matters.
            if (content is Folder)
            {
                return PathHelper.ResolveUrl("~/admin/file/default.aspx?id=" + content.ID);
            }
            if (content is Document)
            {
                if (content.ParentID != null)
                {
                    if (content.Parent is Folder)
                    {
                        return PathHelper.ResolveUrl("~/admin/file/default.aspx?id=" + content.ParentID);
                    }
                    // A document under a non-folder parent links to its public "$languageID/slug"
                    // address, not to the admin pages.
                    return PathHelper.ResolveUrl(String.Format("~/${0}/{1}", content.LanguageID, content.Slug));
                }
                else
                {
                    // A document without a parent is listed at site level by language.
                    return PathHelper.ResolveUrl("~/admin/file/default.aspx?lid=" + content.LanguageID);
                }
            }
            return PathHelper.ResolveUrl("~/admin/content/default.aspx?id=" + content.ID);
        }

        #endregion

        #region FeedUrl

        /// <summary>
        /// Gets the feed URL for this content item based on the content <see cref="FeedType">type</see>.
        /// </summary>
        /// <param name="content"></param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static String FeedUrl(this Content content, FeedType type)
        {
            String url = null;

            if (content.IsFeedEnabled(type))
            {
                // LanguageIDInternal is switched temporarily so the URL is built in the site
                // language. It is then restored so the content object is unchanged for callers.
                Int32 preservedLanguageID = content.LanguageID;

                // Ensure that the URL does not reflect the content's language.
                content.LanguageIDInternal = SysazoContext.Current.Site.LanguageID;
                // Any "/~" language prefix is rewritten to the "$" form.
                url = content.Url(true, false, true, null).Replace("/~", "/$") + "/feed";
                content.LanguageIDInternal = preservedLanguageID;

                // Creates is the default feed type and gets no query string. Other types add their
                // lower-cased name, as in "?type=" plus that name.
                if (type != FeedType.Creates) url += "?type=" + type.ToString().ToLower();
            }

            return url;
        }

        #endregion

        #region Url

        /// <summary>
        /// Gets the URL of the content reference. This method requires the content reference not be null.
        /// </summary>
        /// <param name="cref">The ref.</param>
        /// <returns></returns>
        public static String Url(this ContentRef cref)
        {
            // Returns null instead of throwing for a null or empty reference.
            if (cref == null || cref.Value == null) return null;
            return cref.Value.Url();
        }

        /// <summary>
        /// Gets the URL of the content reference. This method requires the content reference not be null.
        /// </summary>
        /// <param name="cref">The ref.</param>
        /// <param name="includePath">Determines whether the URL should be relative from the root (/).</param>
        /// <returns></returns>
        public static String Url(this ContentRef cref, Boolean includePath)
        {
            if (cref == null || cref.Value == null) return null;
            return cref.Value.Url(includePath);
        }

        /// <summary>
        /// Gets the URL of the content reference. This method requires the content reference not be null.
        /// </summary>
        /// <param name="cref">The ref.</param>
        /// <param name="includePath">Determines whether the URL should be relative from the root (/).</param>
        /// <param name="includeHost">Determines whether the URL should include the host (http://www.mysite.com).</param>
        /// <returns></returns>
        public static String Url(this ContentRef cref, Boolean includePath, Boolean includeHost)
        {
            if (cref == null || cref.Value == null) return null;
            return cref.Value.Url(includePath, includeHost);
        }

        /// <summary>
        /// Gets the URL for this content item.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <returns></returns>
        public static String Url(this Content content)
        {
            return content.Url(false);
        }

        /// <summary>
        /// Gets the URL for this content item.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="includePath">Determines whether the URL should be relative from the root (/).</param>
        /// <returns></returns>
        public static String Url(this Content content, Boolean includePath)
        {
            return content.Url(includePath, false);
        }

        /// <summary>
        /// Gets the URL for this content item.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="includePath">Determines whether the URL should be relative from the root (/).</param>
        /// <param name="includeHost">Determines whether the URL should include the host (http://www.mysite.com).</param>
        /// <returns></returns>
        public static String Url(this Content content, Boolean includePath, Boolean includeHost)
        {
            return content.Url(includePath, includeHost, false, null);
        }

        /// <summary>
        /// Gets the URL for this content item. Used internally for fallback system.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="includePath">Determines whether the URL should be relative from the root (/).</param>
        /// <param name="includeHost">Determines whether the URL should include the host (http://www.mysite.com).</param>
        /// <param name="forceSwitch">Determines whether the URL should be preceded by a ~lid tag as set in includeHost.</param>
        /// <param name="fromSite">(can be null)</param>
        /// <returns></returns>
        internal static String Url(this Content content, Boolean includePath, Boolean includeHost, Boolean forceSwitch, Site fromSite = null)
        {
            // includeHost is passed by ref because UrlPrefix may already return a full host URL
            // and clear the flag.
            String url = content.UrlPrefix(ref includeHost, forceSwitch, fromSite);

            if (content != null)
            {
                if (content is Document)
                {
                    // Documents are served under the configured file path.
                    url += SysazoConfiguration.Current.FilePath + "/";
                }

                if (includePath)
                {
                    url += ServiceLocator.Get<ContentService>().GetPath(content.ID, content.LanguageID);
                }
                else
                {
                    // A site's root default page gets no slug, so its URL is the bare prefix.
                    if (content.ParentID == null && content.Site.DefaultContentID == content.ID)
                    {
                        url += String.Empty;
                    }
                    else
                    {
                        url += content.Slug;
                    }
                }
            }

            url = PathHelper.ResolveUrl(url);

            if (includeHost)
            {
                // Site.Url already ends with the application path. The resolved URL is therefore
                // cut at that path before the host part is joined on.
                return content.Site.Url() + url.RightAfter(SysazoContext.Current.ApplicationPath);
            }

            return url;
        }

        /// <summary>
        /// Gets the site url.
        /// </summary>
        /// <param name="site">The site.</param>
        /// <returns></returns>
        public static String Url(this Site site)
        {
            // These defaults apply outside a web request.
            String scheme = "http", host = "localhost", port = String.Empty;

            if (HttpContext.Current != null && HttpContext.Current.Request != null)
            {
                scheme = HttpContext.Current.Request.Url.Scheme;
                host = HttpContext.Current.Request.Url.Host;
                // The port is added only when it is not 80.
                if (HttpContext.Current.Request.Url.Port != 80) port = ":" + HttpContext.Current.Request.Url.Port;
            }

            Sysazo.Core.Model.Binding hostBinding = ServiceLocator.Get<SiteService>().GetBestBinding(site);

            if (hostBinding != null)
            {
                // A host binding for the site wins over the request's host, but the scheme and
                // port still come from the request.
                host = hostBinding.HostName;
            }

            return scheme + "://" + host + port + SysazoContext.Current.ApplicationPath;
        }

        #endregion

        #region ThumbUrl

        /// <summary>
        /// Sizes an image to either width or height.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <returns></returns>
        public static String ThumbUrl(this ContentRef cref, Int32 size)
        {
            if (cref == null || !(cref.Value is Document))
            {
                return null;
            }

            return (cref.Value as Document).ThumbUrl(size);
        }

        /// <summary>
        /// Resizes an image.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <returns></returns>
        public static String ThumbUrl(this ContentRef cref, Int32 width, Int32 height)
        {
            if (cref == null || !(cref.Value is Document))
            {
                return null;
            }

            return (cref.Value as Document).ThumbUrl(width, height);
        }

        /// <summary>
        /// Crops an image.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <returns></returns>
        public static String ThumbUrl(this ContentRef cref, Int32 x, Int32 y, Int32 width, Int32 height)
        {
            if (cref == null || !(cref.Value is Document))
            {
                return null;
            }

            return (cref.Value as Document).ThumbUrl(x, y, width, height);
        }

        /// <summary>
        /// Sizes an image to either width or height.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <returns></returns>
        public static String ThumbUrl(this Document file, Int32 size)
        {
            return file.ThumbUrl(size, false, null);
        }

        /// <summary>
        /// Sizes an image to either width or height. For internal use
        /// </summary>
        /// <param name="size">The size.</param>
        /// <returns></returns>
        internal static String ThumbUrl(this Document file, Int32 size, Boolean forceSwitch, Site fromSite = null)
        {

            // Thumbnails pass includeHost as false. For a document from another site, UrlPrefix
            // then always adds the "$languageID/" switch and never a host.
            Boolean dummy = false;
            String s = file.UrlPrefix(ref dummy, forceSwitch, fromSite);

            // Size 120 gives "{ThumbPath}/120/{slug}" after the prefix.
            return PathHelper.ResolveUrl(String.Format("{0}{1}/{2}/{3}", s, SysazoConfiguration.Current.ThumbPath, size, file.Slug));
        }

        /// <summary>
        /// Resizes an image.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <returns></returns>
        public static String ThumbUrl(this Document file, Int32 width, Int32 height)
        {
            return file.ThumbUrl(width, height, false, null);
        }

        /// <summary>
        /// Resizes an image. For internal use.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <returns></returns>
        internal static String ThumbUrl(this Document file, Int32 width, Int32 height, Boolean forceSwitch, Site fromSite = null)
        {
            Boolean dummy = false;
            String s = file.UrlPrefix(ref dummy, forceSwitch, fromSite);

            // Width 200 and height 100 give "{ThumbPath}/200x100/{slug}".
            return PathHelper.ResolveUrl(String.Format("{0}{1}/{2}x{3}/{4}", s, SysazoConfiguration.Current.ThumbPath, width, height, file.Slug));
        }

        /// <summary>
        /// Crops an image.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <returns></returns>
        public static String ThumbUrl(this Document file, Int32 x, Int32 y, Int32 width, Int32 height)
        {
            return file.ThumbUrl(x, y, width, height, false, null);
        }

        /// <summary>
        /// Crops an image. For internal use.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <returns></returns>
        internal static String ThumbUrl(this Document file, Int32 x, Int32 y, Int32 width, Int32 height, Boolean forceSwitch, Site fromSite = null)
        {
            Boolean dummy = false;
            String s = file.UrlPrefix(ref dummy, forceSwitch, fromSite);

            // x=10, y=20, width=200, height=100 give "{ThumbPath}/10x20-200x100/{slug}".
            return PathHelper.ResolveUrl(String.Format("{0}{1}/{2}x{3}-{4}x{5}/{6}", s, SysazoConfiguration.Current.ThumbPath, x, y, width, height, file.Slug));
        }

        #endregion

        #region UrlPrefix

        /// <summary>
        /// Builds the app-relative start of a content URL. It may return an absolute site URL
        /// instead, and may set includeHost to false.
        /// </summary>
        private static String UrlPrefix(this Content content, ref Boolean includeHost, Boolean forceSwitch, Site fromSite)
        {
            if (fromSite == null)
            {
                fromSite = SysazoContext.Current.Site;
            }

            // Shared-site content always uses "~/$SharedID/" and ignores language, fromSite and
            // forceSwitch.
            if (content.Site.ID == SiteService.SharedID)
            {
                return "~/$" + SiteService.SharedID + "/";
            }

            string url = "~/";

            // A switch or host is needed only when both the language and the site differ from
            // fromSite.
            if (fromSite.LanguageID != content.LanguageID && fromSite.ID != content.Site.ID)
            {
                if (content is Document && !includeHost) // This mean that not from the current site.
                {
                    forceSwitch = true;
                }
                else
                {
                    // We must test if there is a domain for this site and language in current environment.
                    Binding siteBinding = ServiceLocator.Get<SiteService>().GetBestBinding(content.Site);
                    if (siteBinding != null)
                    {
                        url = content.Site.Url();
                        // The URL already holds the host, so the caller must not add it again.
                        includeHost = false;
                        forceSwitch = false;
                    }
                    else
                    {
                        forceSwitch = true;
                    }
                }
            }

            // Documents use a "$languageID/" segment and other content uses "~languageID/". For
            // example, language 2 gives "$2/" or "~2/".
            if (forceSwitch)
            {
                if (content is Document)
                {
                    url += "$" + content.LanguageID + "/";
                }
                else
                {
                    url += "~" + content.LanguageID + "/";
                }
            }

            return url;
        }

        #endregion

        #region Feeds

        /// <summary>
        /// Gets a list feed types manually enabled on this content item. A content item may also inherit feed types from
        /// parent folders. Use <see cref="ContentHelper.IsFeedEnabled"/> to test for a particular feed type.
        /// </summary>
        /// <returns></returns>
        public static List<FeedType> Feeds(this Content content)
        {
            // An explicit list stored under "_lemoon_feed_types" takes precedence, even if null is
            // stored there, which yields an empty list. Otherwise one boolean key per type is
            // read, named "_lemoon_feed_" plus the enum name.
            if (content.MetaData["_lemoon_feed_types"] != null)
            {
                return content.MetaData.Get<List<FeedType>>("_lemoon_feed_types") ?? new List<FeedType>();
            }

            List<FeedType> types = new List<FeedType>();

            foreach (FeedType type in Enum.GetValues(typeof(FeedType)))
            {
                if (content.MetaData.Get<Boolean>("_lemoon_feed_" + Enum.GetName(typeof(FeedType), type)))
                {
                    types.Add(type);
                }
            }

            return types;
        }

        /// <summary>
        /// Determines whether a specific type of feed is enabled for this content item.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        /// 	<c>true</c> if [is feed enabled] [the specified type]; otherwise, <c>false</c>.
        /// </returns>
        public static Boolean IsFeedEnabled(this Content content, FeedType type)
        {
            return content.Feeds().Exists(x => x == type);
        }

        /// <summary>
        /// Gets the title to be used in the feed.
        /// </summary>
        /// <returns></returns>
        public static String FeedTitle(this Content content)
        {
            // Falls back to the content title when no feed title is stored.
            return content.MetaData.Get<String>("_lemoon_feed_title") ?? content.Title;
        }

        /// <summary>
        /// Gets the description to be used in the feed.
        /// </summary>
        /// <returns></returns>
        public static String FeedDescription(this Content content)
        {
            return content.MetaData.Get<String>("_lemoon_feed_description");
        }

        /// <summary>
        /// Gets the image to be used in the feed.
        /// </summary>
        /// <returns></returns>
        public static ContentRef FeedImage(this Content content)
        {
            return content.MetaData.Get<ContentRef>("_lemoon_feed_image");
        }

        /// <summary>
        /// Gets the format of the feed (a freeform text to appear at the end of the title).
        /// </summary>
        /// <returns></returns>
        public static String FeedFormat(this Content content)
        {
            return content.MetaData.Get<String>("_lemoon_feed_format");
        }

        /// <summary>
        /// Defines whether the entire page should be in the feed, otherwise only an intro is shown.
        /// </summary>
        /// <returns></returns>
        public static Boolean FeedShowsFull(this Content content)
        {
            // Either flag makes the feed show the whole page.
            return content.MetaData.Get<Boolean>("_lemoon_feed_full") || content.MetaData.Get<Boolean>("_lemoon_feed_ishtml");
        }

        #endregion

        #region Security

        /// <summary>
        /// Applies the permissions from a parent to the content item. Used by Lemoon.Web.Admin.
        /// </summary>
        /// <param name="languageID">The language ID.</param>
        /// <param name="parentID">The parent ID.</param>
        /// <param name="contentID">The content ID.</param>
        public static void InheritPermissions(Int32? languageID, Int32? parentID, Int32 contentID)
        {
            var ps = Sysazo.Core.Services.ServiceLocator.Get<PermissionService>();
            List<AccessControlEntry> inheritedList;

            // A language ID takes precedence: the site's list is copied, and parentID is then
            // ignored.
            if (languageID != null) // We're setting permission for a site.
            {
                inheritedList = ps.GetAccessControlList(EntityType.Site, languageID);
            }
            else
            {
                inheritedList = ps.GetAccessControlList(EntityType.Content, parentID);
            }

            // Each copied entry is retargeted to the content item before saving. ItemOnly limits
            // the change to that item.
            foreach (AccessControlEntry ace in inheritedList)
            {
                ace.EntityType = EntityType.Content;
                ace.EntityID = contentID;
            }

            ps.SetAccessControlList(EntityType.Content, contentID, inheritedList, RecursionMethod.ItemOnly);
        }

        #endregion

        #region PublishCompressedFile

        /// <summary>
        /// This method handles publish of compressed file in Lemoon.Admin.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        internal static void PublishCompressedFile(String source, Folder destination, Site siteDestination, String description)
        {
            String tempDirPath = FileHelper.GetTempDir(true);
            ContentService contentService = ServiceLocator.Get<ContentService>();

            // The archive is expanded into a fresh temporary directory, and files are created from
            // there.
            FileHelper.UncompressFile(source, tempDirPath);

            RecursiveCreateFiles(tempDirPath, destination, siteDestination, description, contentService);

            try
            {
                // A failed cleanup is ignored so it does not undo an import that has already
                // completed.
                System.IO.Directory.Delete(tempDirPath, true);
            }
            catch { }
        }

        /// <summary>
        /// Files are created before subdirectories. parentSite is set only for the top level, so
        /// the top-level items sit at site level with no parent.
        /// </summary>
        private static void RecursiveCreateFiles(String parentDir, Folder parentContent, Site parentSite, String description, ContentService contentService)
        {
            foreach (String filePath in System.IO.Directory.GetFiles(parentDir))
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(filePath);
                // The document type is chosen from the file extension.
                Document document = contentService.ResolveBinaryContent(FileHelper.GetExtension(fileInfo.Name));

                document.Title = fileInfo.Name;

                if (!String.IsNullOrEmpty(description))
                {
                    document.Description = description;
                }

                document.Stream = fileInfo.OpenRead();

                if (parentSite != null)
                {
                    document.ParentID = null;
                    document.LanguageID = parentSite.LanguageID;
                }
                else
                {
                    document.ParentID = parentContent.ID;
                    document.LanguageID = parentContent.LanguageID;
                }

                contentService.Insert(document);

                // Top-level items inherit the site's permissions, and nested ones inherit from
                // their folder.
                if (parentSite != null)
                {
                    InheritPermissions(parentSite.LanguageID, null, document.ID);
                }
                else
                {
                    InheritPermissions(null, parentContent.ID, document.ID);
                }
            }

            foreach (String directoryPath in System.IO.Directory.GetDirectories(parentDir))
            {
                Folder folder = new Folder();
                folder.Title = System.IO.Path.GetFileName(directoryPath);

                if (parentSite != null)
                {
                    folder.ParentID = null;
                    folder.LanguageID = parentSite.LanguageID;
                }
                else
                {
                    folder.ParentID = parentContent.ID;
                    folder.LanguageID = parentContent.LanguageID;
                }

                contentService.Insert(folder);

                // Passing null for the site makes everything below nest under the folder just
                // created.
                RecursiveCreateFiles(directoryPath, folder, null, description, contentService);
            }
        }

        #endregion
    }

    internal static class ContextHelper
    {
        /// <summary>
        /// True for every request location except static files, embedded resources and unknown.
        /// </summary>
        internal static Boolean IsLemoonRequest(this SysazoContext context)
        {
            return context.RequestLocation != RequestLocation.StaticFile
                && context.RequestLocation != RequestLocation.Unknown
                && context.RequestLocation != RequestLocation.EmbeddedResource;
        }
    }
}
