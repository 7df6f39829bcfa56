/*
 * Keeps cached copies of content, comments, extensions, permissions, settings, sites, users,
 * roles, dashboards, widgets and tags in an ICacheProvider, one region per kind. Each kind follows
 * the same pattern: a Load method returns the cached value or null, the caller fetches from
 * storage on a miss and passes the result to the matching Loaded method, and mutation hooks
 * (Inserted, Updated, Removed and similar) remove the affected keys. Lists are usually cached as
 * ID lists, with each item cached under its own key. A list load rebuilds the list item by item
 * and falls back to a repository for any item no longer cached. Keys are built by
 * StringHelper.NamedFormat from the key templates and an anonymous object whose property names
 * match the placeholders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using Sysazo.Core.Caching;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Repositories;

namespace Sysazo.Core.Services
{
    /// <summary>
    /// The content templates are built so that one key can be a leading part of others. ContentKey
    /// "{id}/" begins every ContentTranslationKey for that id; with id 5 it gives "5/", which
    /// begins "5/1" and "5/2". DescendantsKey begins every DescendantsDepthKey, and SitemapKey
    /// begins every SitemapDepthKey. ContentIDKey starts with "/", so its keys never begin with an
    /// id prefix such as "5/". CommentsKey has the same shape as ContentTranslationKey, but it
    /// lives in the Comment region.
    /// </summary>
    public class CacheService
    {
        //Contents
        private const string ContentIDKey = "/{slug}/{languageID}";

        //Content
        private const string ContentKey = "{id}/";

        //Content
        private const string ContentTranslationKey = "{id}/{languageID}";

        //Content
        private const string ContentAncestorsKey = "Ancestors:{id}";

        //Content
        private const string ContentDescendantsKey = "Descendants:{id}/";

        //Content
        private const string ContentDescendantsDepthKey = "Descendants:{id}/{depth}/{menu}";

        //Content
        private const string SitemapKey = "Sitemap:{siteID}/";

        //Content
        private const string SitemapDepthKey = "Sitemap:{siteID}/{depth}/{menu}";

        //Comments
        private const string CommentsKey = "{id}/{languageID}";

        //Extensions
        private const string ExtensionsKey = "Extensions";

        //Extension
        private const string ExtensionKey = "{id}";

        //AccessControlList
        private const string AccessControlListKey = "{entityType}/{entityID}";

        //Setting
        private const string SettingKey = "{siteID}/{name}/{system}";

        //Sites
        private const string SitesKey = "Sites";

        //Bindings
        private const string BindingsKey = "Bindings";

        //User
        private const string UserKey = "{id}";

        //UserID
        private const string UserIDKey = "{provider}:{username}";

        //Role
        private const string RoleKey = "{id}";

        //Roles
        private const string RolesKey = "Roles:{userID}";

        //Dashboards
        private const string DashboardsKey = "Dashboards";

        //Dashboards
        private const string WidgetsKey = "Widgets:{dashboardID}";

        //Dashboards
        private const string WidgetKey = "Widget:{widgetID}";

        //Tags
        private const string TagsKey = "Tags:{contentID}/{languageID}/{draftBy}";

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Every entry is read and written through this provider as a region plus a string key. The
        /// repositories are used only to refill single items missing during list rebuilds and to
        /// read ancestors or descendants when working out what to invalidate.
        /// </summary>
        private readonly ICacheProvider _cache;
        private readonly IContentRepository _contentRepository;
        private readonly IWidgetRepository _widgetRepository;
        private readonly IRoleRepository _roleRepository;

        public CacheService(ICacheProvider cache,
                            IContentRepository contentRepository,
                            IRoleRepository roleRepository,
                            IWidgetRepository widgetRepository)
        {
            _cache = cache;
            _contentRepository = contentRepository;
            _roleRepository = roleRepository;
            _widgetRepository = widgetRepository;
        }

        /// <summary>
        /// Clear cache
        /// </summary>
        public void Clear()
        {
            // Drops every region at once, including permissions and settings, so every later Load
            // misses until the Loaded hooks refill it.
            _cache.Clear();
        }

        /// <summary>
        /// Clear cache by the specified cache region
        /// </summary>
        /// <param name="region">CacheRegion</param>
        public void Clear(CacheRegion region)
        {
            _cache.Clear(region);
        }

        #region Content

        internal void OnAliasSet(
            Content content,
            IList<string> oldAliases,
            IList<string> newAliases)
        {
            // Union removes duplicates, so an alias present in both lists is removed once. Both
            // the old and the new aliases are dropped, so the next lookup of either slug goes back
            // to storage.
            IEnumerable<string> aliases = oldAliases.Union(newAliases);
            foreach (string alias in aliases)
            {
                // Only slug-to-id entries in the content's own language are removed. The same slug
                // in other languages keeps its cached id.
                _cache.Remove(CacheRegion.Content,
                              StringHelper.NamedFormat(
                                  ContentIDKey, new { slug = alias, languageID = content.LanguageID }));
            }
        }

        internal void OnContentDeleted(Content deleted)
        {
            // Passing false removes only the entries under the "{id}/" prefix. Ancestor and
            // sitemap lists that still hold this id are not touched here.
            ClearContentCache(deleted, false);
        }

        internal Content OnContentLoad(int id, int languageID)
        {
            // Returns null on a miss. The list loaders below treat null as "fetch from the
            // repository".
            return _cache.Get<Content>(
                CacheRegion.Content,
                StringHelper.NamedFormat(
                    ContentTranslationKey, new { id = id, languageID = languageID }));
        }

        internal void OnContentLoaded(int id, int languageID, Content content)
        {
            string cacheKey = StringHelper.NamedFormat(
                ContentTranslationKey, new { id = id, languageID = languageID });
            // The first cached copy wins. Later Loaded calls for the same id and language do not
            // replace it, so stale data leaves the cache only through the removal hooks.
            if (!_cache.Exists(CacheRegion.Content, cacheKey))
            {
                _cache.Put(CacheRegion.Content, cacheKey, content);
            }
        }

        internal List<Content> OnAncestorsLoad(int contentID, int languageID)
        {
            var contents = new List<Content>();

            // The ancestor chain is cached as IDs only, under a key without language. One cached
            // chain therefore serves every language, and the items are looked up per language.
            List<int> ids = _cache.Get<List<int>>(
                CacheRegion.Content,
                StringHelper.NamedFormat(
                    ContentAncestorsKey, new { id = contentID }));
            if (ids != null)
            {
                Content cont = null;
                foreach (int id in ids)
                {
                    //Load parent from cache
                    cont = OnContentLoad(id, languageID);
                    // On an item miss, the item is read from the repository and cached, so later
                    // calls for the same list skip the database.
                    if (cont == null)
                    {
                        //Load parent from DB
                        cont = _contentRepository.Get(id, languageID);

                        //Cache the parent
                        OnContentLoaded(id, languageID, cont);
                    }
                    // An id whose repository read returns null is left out, so the returned list
                    // can be shorter than the cached id list.
                    if (cont != null)
                    {
                        contents.Add(cont);
                    }
                }
            }

            // Because contents stays empty when ids is null, null is returned only when no id list
            // is cached at all. A cached empty list gives back an empty list, which the caller can
            // treat as a hit.
            if (ids == null && contents.Count <= 0)
            {
                return null;
            }
            return contents;
        }

        internal void OnAncestorsLoaded(int contentID, int languageID, List<Content> ancestors)
        {
            // The ids are kept in the order given. OnAncestorsLoad returns items in that order.
            var ids = new List<int>();
            foreach (Content descendant in ancestors)
            {
                ids.Add(descendant.ID);
                // Each ancestor is cached through OnContentLoaded, so existing entries for that id
                // and language are kept rather than overwritten.
                OnContentLoaded(descendant.ID, languageID, descendant);
            }
            _cache.Put(
                CacheRegion.Content,
                StringHelper.NamedFormat(
                    ContentAncestorsKey, new { id = contentID }), ids);
        }

        internal List<Content> OnDescendantsLoad(
            int contentID,
            int languageID,
            int? depth,
            DisplayInMenu? displayInMenu)
        {
            var contents = new List<Content>();
            // Depth and menu filter are part of the key, so each combination has its own id list.
            // All of these keys begin with "Descendants:{id}/", which lets ClearContentCache drop
            // every combination with one prefix.
            List<int> ids = _cache.Get<List<int>>(
                CacheRegion.Content,
                StringHelper.NamedFormat(
                    ContentDescendantsDepthKey,
                    new { id = contentID, depth = depth, menu = displayInMenu }));
            if (ids != null)
            {
                Content cont = null;
                foreach (int id in ids)
                {
                    //Load content from cache
                    cont = OnContentLoad(id, languageID);
                    if (cont == null)
                    {
                        //Load content from DB
                        cont = _contentRepository.Get(id, languageID);

                        //Cache the content
                        OnContentLoaded(id, languageID, cont);
                    }
                    // The menu filter is applied again on read. An item is kept only if it has
                    // every flag bit of the requested value. For example, if the request sets two
                    // bits and the item has only one, the AND leaves one bit, which does not equal
                    // the request, so the item is skipped.
                    if (cont != null)
                    {
                        //Filter out invisible in menu items if required
                        if ((displayInMenu != null) &&
                            ((int)(displayInMenu & cont.DisplayInMenu) != (int)displayInMenu))
                        {
                            continue;
                        }
                        contents.Add(cont);
                    }
                }
            }
            // This follows the same null rule as OnAncestorsLoad. Items dropped by the menu filter
            // still count as a hit, even if nothing remains.
            if (ids == null && contents.Count <= 0)
            {
                return null;
            }
            return contents;
        }

        internal void OnDescendantsLoaded(
            int contentID,
            int languageID,
            int? depth,
            List<Content> descendants,
            DisplayInMenu? displayInMenu)
        {
            // The language is not in the list key, but the items are cached under this language. A
            // later load in another language reads the same id list and fills items from the
            // repository.
            var ids = new List<int>();
            foreach (Content descendant in descendants)
            {
                ids.Add(descendant.ID);

                OnContentLoaded(descendant.ID, languageID, descendant);
            }
            _cache.Put(
                CacheRegion.Content,
                StringHelper.NamedFormat(
                    ContentDescendantsDepthKey,
                    new { id = contentID, depth = depth, menu = displayInMenu }), ids);
        }

        internal int? OnContentIDLoad(string slug, int languageID)
        {
            // Returns the content id for a slug, or null when the slug is not cached.
            return _cache.Get<int?>(
                CacheRegion.Content,
                StringHelper.NamedFormat(ContentIDKey, new { slug = slug, languageID = languageID }));
        }

        internal void OnContentIDLoaded(string slug, int languageID, int? id)
        {
            // The stored id may itself be null. A Get on this key then returns null, which a
            // caller cannot tell apart from a miss.
            _cache.Put(
                CacheRegion.Content,
                StringHelper.NamedFormat(ContentIDKey, new { slug = slug, languageID = languageID }), id);
        }

        internal List<Content> OnSitemapLoad(
            int siteID, int languageID, int? depth, DisplayInMenu? displayInMenu)
        {
            var contents = new List<Content>();
            // Works like OnDescendantsLoad, but keyed by site. All depth and menu variants begin
            // with "Sitemap:{siteID}/", which is the prefix removed by the content hooks.
            List<int> ids = _cache.Get<List<int>>(
                CacheRegion.Content,
                StringHelper.NamedFormat(
                    SitemapDepthKey,
                    new { siteID = siteID, depth = depth, menu = displayInMenu }));
            if (ids != null)
            {
                Content cont = null;
                foreach (int id in ids)
                {
                    //Load content from cache
                    cont = OnContentLoad(id, languageID);
                    if (cont == null)
                    {
                        //Load content from DB
                        cont = _contentRepository.Get(id, languageID);

                        //Cache the content
                        OnContentLoaded(id, languageID, cont);
                    }
                    // A missing item is skipped, and items are then kept only if they have all
                    // requested menu flag bits, as in the descendants loader.
                    if (cont != null)
                    {
                        //Filter out invisible in menu items if required
                        if ((displayInMenu != null) &&
                            ((int)(displayInMenu & cont.DisplayInMenu) != (int)displayInMenu))
                        {
                            continue;
                        }
                        contents.Add(cont);
                    }
                }
            }
            if (ids == null && contents.Count <= 0)
            {
                return null;
            }
            return contents;
        }

        internal void OnSitemapLoaded(
            int siteID,
            int languageID,
            List<Content> sitemap,
            int? depth,
            DisplayInMenu? displayInMenu)
        {
            // The id list keeps the sitemap's order. Items already cached for this language are
            // not replaced.
            var ids = new List<int>();
            foreach (Content content in sitemap)
            {
                ids.Add(content.ID);
                OnContentLoaded(content.ID, languageID, content);
            }
            _cache.Put(
                CacheRegion.Content,
                StringHelper.NamedFormat(
                    SitemapDepthKey,
                    new { siteID = siteID, depth = depth, menu = displayInMenu }), ids);
        }


        /// <summary>
        /// Called when a content has been inserted into the database
        /// </summary>
        /// <param name="content"></param>
        internal void OnContentInserted(Content content)
        {
            // A null content does nothing. Otherwise the slug is mapped to the new id first, so a
            // lookup by slug hits right away.
            if (content != null)
            {
                _cache.Put(
                    CacheRegion.Content,
                    StringHelper.NamedFormat(
                        ContentIDKey, new { slug = content.Slug, languageID = content.LanguageID }), content.ID);

                // true also drops the site's sitemaps and the descendant lists of every ancestor,
                // since the new item belongs in those lists.
                ClearContentCache(content, true);
            }
        }

        /// <summary>
        /// Called when a content has been removed from the database
        /// </summary>
        /// <param name="removed"></param>
        internal void OnContentRemoved(Content removed)
        {
            ClearContentCache(removed, false);
        }

        /// <summary>
        /// Called when a content is moved to a different parent
        /// </summary>
        /// <param name="original"></param>
        /// <param name="moved"></param>
        /// <param name="ancestors"></param>
        internal void OnContentMoved(Content original, Content moved, List<Content> ancestors)
        {
            // Two key sets are built. Ancestor-chain keys go in s and are removed exactly.
            // Prefixes go in removeKeys, and each prefix removes every entry that begins with it.
            var removeKeys = new List<string>();

            // "{id}/" removes every cached translation of the moved item.
            removeKeys.Add(StringHelper.NamedFormat(ContentKey, new { id = moved.ID }));
            var s = new List<string>();
            s.Add(StringHelper.NamedFormat(ContentAncestorsKey, new { id = moved.ID }));
            // The descendants are read with null depth and menu, so no filter applies. Every
            // descendant's ancestor chain now runs through a new parent and must be dropped.
            List<Content> c = _contentRepository.GetDescendants(moved.ID, moved.LanguageID, null, null);
            s.AddRange(c.ConvertAll(v =>
            StringHelper.NamedFormat(ContentAncestorsKey, new { id = v.ID })));


            // The ancestors passed in are used first. Their descendant lists (all depths and menu
            // filters) are removed, and so is the sitemap of the original site.
            removeKeys.AddRange(ancestors.ConvertAll(v =>
                StringHelper.NamedFormat(ContentDescendantsKey,
                                             new { id = v.ID })));

            removeKeys.Add(StringHelper.NamedFormat(SitemapKey, new { siteID = original.Site.ID }));
            // The parameter is then replaced by the repository's current chain for the moved item.
            // The descendant lists of those ancestors and of moved.Site are dropped too, so the
            // lists on both sides of the move are cleared.
            ancestors = _contentRepository.GetAncestors(moved.ID, moved.LanguageID);
            removeKeys.AddRange(ancestors.ConvertAll(v =>
                StringHelper.NamedFormat(ContentDescendantsKey,
                                             new { id = v.ID })));
            removeKeys.Add(StringHelper.NamedFormat(SitemapKey, new { siteID = moved.Site.ID }));

            // Ancestor keys have no trailing slash and are removed exactly, because "Ancestors:5"
            // would also begin "Ancestors:50".
            _cache.Remove(CacheRegion.Content, s.ToArray());
            _cache.RemoveStartingWith(CacheRegion.Content, removeKeys.ToArray());
        }

        /// <summary>
        /// Called when a content has been restored
        /// </summary>
        /// <param name="restored"></param>
        internal void OnContentRestored(Content restored)
        {
            ClearContentCache(restored, false);
        }

        /// <summary>
        /// Called when a content has been reverted
        /// </summary>
        /// <param name="current"></param>
        /// <param name="reverted"></param>
        internal void OnContentReverted(Content current, Content reverted)
        {
            ClearContentCache(current, false);
        }

        /// <summary>
        /// Called when the content has been updated
        /// </summary>
        /// <param name="original"></param>
        /// <param name="updated"></param>
        internal void OnContentUpdated(Content original, Content updated)
        {
            // A null original does nothing. On a slug change, the new slug is mapped before the
            // old one is removed. Descendant and sitemap lists are cleared only when
            // DisplayInMenuInternal changed, since only then can menu-filtered lists differ.
            if (original != null)
            {
                if (updated.Slug != original.Slug)
                {
                    _cache.Put(
                        CacheRegion.Content,
                        StringHelper.NamedFormat(
                            ContentIDKey, new { slug = updated.Slug, languageID = updated.LanguageID }),
                        updated.ID);

                    // Only the old slug in the original language is removed. Other aliases are
                    // handled by OnAliasSet.
                    _cache.Remove(
                        CacheRegion.Content,
                        StringHelper.NamedFormat(
                            ContentIDKey, new { slug = original.Slug, languageID = original.LanguageID }));
                }

                //Factor DisplayInMenu
                ClearContentCache(original, original.DisplayInMenuInternal != updated.DisplayInMenuInternal);
            }
        }

        /// <summary>
        /// Clear all cache regarding the specific content
        /// </summary>
        /// <param name="content">Content</param>
        /// <param name="clearDescendants">Boolean</param>
        private void ClearContentCache(Content content, bool clearDescendants)
        {
            // Slug mappings and ancestor chains are never touched here. Every key added is used as
            // a prefix in one RemoveStartingWith call at the end.
            var removeKeys = new List<string>();

            // "{id}/" matches every language's copy of this content, for example "5/1" and "5/2"
            // for id 5.
            removeKeys.Add(StringHelper.NamedFormat(ContentKey, new { id = content.ID }));
            //Also remove the Sitemap cache and Descendants cache
            if (clearDescendants)
            {
                // The site prefix removes every depth and menu variant of that site's sitemap.
                removeKeys.Add(StringHelper.NamedFormat(SitemapKey, new { siteID = content.Site.ID }));

                // Content without ParentID skips the repository call. In that case only the item
                // and the sitemap are removed.
                if (content.ParentID.HasValue)
                {
                    //Remove cache to descendants of ancestors
                    List<Content> ancestors = _contentRepository.GetAncestors(content.ID, content.LanguageID);
                    // Each ancestor's "Descendants:{id}/" prefix drops all its cached descendant
                    // lists, because this item may appear in any of them.
                    removeKeys.AddRange(ancestors.ConvertAll(ancestor =>
                        StringHelper.NamedFormat(ContentDescendantsKey,
                                                 new { id = ancestor.ID })));
                }
            }

            // Removal runs after all keys are gathered, so the repository reads above see the
            // cache in its old state but do not depend on it.
            _cache.RemoveStartingWith(CacheRegion.Content, removeKeys.ToArray());
        }

        #endregion Content

        #region Comments

        internal IList<Comment> OnCommentsLoad(int contentID, int languageID)
        {
            // Returns null on a miss. Each content and language pair has its own list in the
            // Comment region.
            return _cache.Get<List<Comment>>(
                CacheRegion.Comment,
                StringHelper.NamedFormat(CommentsKey, new { id = contentID, languageID = languageID }));
        }

        internal void OnCommentsLoaded(int contentID, int languageID, IList<Comment> comments)
        {
            // ToList stores a List copy, so the cached value matches the List<Comment> type that
            // OnCommentsLoad reads back.
            _cache.Put(
                CacheRegion.Comment,
                StringHelper.NamedFormat(CommentsKey, new { id = contentID, languageID = languageID }),
                comments.ToList());
        }

        internal void OnCommentInserted(Comment comment)
        {
            // Insert, update and remove all just drop the list for the comment's content and
            // language. The next load then rebuilds it from storage.
            _cache.Remove(
                CacheRegion.Comment,
                StringHelper.NamedFormat(
                    CommentsKey, new { id = comment.ContentID, languageID = comment.LanguageID }));
        }

        internal void OnCommentUpdated(Comment comment)
        {
            _cache.Remove(
                CacheRegion.Comment,
                StringHelper.NamedFormat(
                    CommentsKey, new { id = comment.ContentID, languageID = comment.LanguageID }));
        }

        internal void OnCommentRemoved(Comment comment)
        {
            _cache.Remove(
                CacheRegion.Comment,
                StringHelper.NamedFormat(
                    CommentsKey, new { id = comment.ContentID, languageID = comment.LanguageID }));
        }

        #endregion Comments

        #region Extensions

        internal Extension OnExtensionLoad(string id)
        {
            return _cache.Get<Extension>(
                CacheRegion.Extension,
                StringHelper.NamedFormat(ExtensionKey, new { id = id }));
        }

        internal void OnExtensionLoaded(string id, Extension extension)
        {
            _cache.Put(
                CacheRegion.Extension,
                StringHelper.NamedFormat(ExtensionKey, new { id = id }), extension);
        }

        internal List<Extension> OnExtensionsLoad()
        {
            var extensions = new List<Extension>();
            // The full set is cached as an array of ids under one fixed key. Each extension is
            // cached under its own id key.
            string[] ids = _cache.Get<string[]>(CacheRegion.Extension, ExtensionsKey);
            if (ids != null)
            {
                Extension ext = null;
                foreach (string id in ids)
                {
                    ext = OnExtensionLoad(id);
                    if (ext != null)
                    {
                        extensions.Add(ext);
                    }
                }
            }

            // Null means a full miss: there is no id array, or at least one listed extension is
            // gone from the cache. For example, with three ids and two cached items, counts 3 and
            // 2 differ, so null is returned and the caller reloads all of them. An empty id array
            // returns an empty list.
            if (ids == null || (ids.Length > 0 && ids.Length != extensions.Count))
            {
                return null;
            }
            return extensions;
        }

        internal void OnExtensionsLoaded(List<Extension> extensions)
        {
            // Array positions follow the input list, so the order is kept on load.
            var ids = new string[extensions.Count];

            Extension e = null;
            for (int idx = 0; idx < extensions.Count; idx++)
            {
                e = extensions[idx];
                ids[idx] = e.ID;
                _cache.Put(
                    CacheRegion.Extension,
                    StringHelper.NamedFormat(ExtensionKey, new { id = e.ID }), e);
            }

            // The id array is written last, after every item it names.
            _cache.Put(CacheRegion.Extension, ExtensionsKey, ids);
        }

        internal void OnExtensionUpdated(Extension extension)
        {
            // An update replaces the item directly instead of removing it. The id array stays
            // valid because the id is unchanged.
            _cache.Put(
                CacheRegion.Extension,
                StringHelper.NamedFormat(ExtensionKey, new { id = extension.ID }), extension);
        }

        internal void OnExtensionRemoved(string id)
        {
            _cache.Remove(
                CacheRegion.Extension,
                StringHelper.NamedFormat(ExtensionKey, new { id = id }));
        }

        internal void OnExtensionsRegistered()
        {
            // Registration clears the whole Extension region, including the id array, so the next
            // OnExtensionsLoad returns null.
            _cache.Clear(CacheRegion.Extension);
        }

        #endregion Extensions

        #region AccessControlEntries

        internal List<AccessControlEntry> OnAccessControlListLoad(
            Security.EntityType entityType, int? entityID)
        {
            // The key includes the entity type and an optional entity id. Returns null on a miss.
            return _cache.Get<List<AccessControlEntry>>(
                CacheRegion.Permission,
                StringHelper.NamedFormat(
                    AccessControlListKey, new { entityType = entityType, entityID = entityID }));
        }

        internal void OnAccessControlListLoaded(
            Security.EntityType entityType,
            int? entityID,
            List<AccessControlEntry> acl)
        {
            _cache.Put(
                CacheRegion.Permission,
                StringHelper.NamedFormat(
                    AccessControlListKey, new { entityType = entityType, entityID = entityID }), acl);
        }

        internal void OnAccessControlListUpdated(Security.EntityType entityType, int? entityID)
        {
            // Any change drops the list for that entity. OnRoleRemoved clears the whole Permission
            // region.
            _cache.Remove(
                CacheRegion.Permission,
                StringHelper.NamedFormat(
                    AccessControlListKey, new { entityType = entityType, entityID = entityID }));
        }

        #endregion AccessControlEntries

        #region Settings

        internal T OnSettingLoad<T>(int? siteID, string name, bool systemSetting)
        {
            // The system flag is part of the key, so a system and a non-system setting with the
            // same site and name are cached apart. On a miss the result is whatever Get<T> gives.
            return _cache.Get<T>(
                CacheRegion.Setting,
                StringHelper.NamedFormat(SettingKey, new { siteID = siteID, name = name, system = systemSetting }));
        }

        internal void OnSettingLoaded<T>(int? siteID, string name, bool systemSetting, T value)
        {
            _cache.Put(
                CacheRegion.Setting,
                StringHelper.NamedFormat(SettingKey, new { siteID = siteID, name = name, system = systemSetting }),
                value);
        }

        internal void OnSettingRemoved(int? siteID, string name)
        {
            // This always uses system = false, so only the non-system entry for this site and name
            // is removed.
            _cache.Remove(
                CacheRegion.Setting,
                StringHelper.NamedFormat(SettingKey, new { siteID = siteID, name = name, system = false }));
        }

        internal void OnSettingUpdated(int? siteID, string name, bool systemSetting)
        {
            // Removes the entry so the next load reads the setting again.
            _cache.Remove(
                CacheRegion.Setting,
                StringHelper.NamedFormat(SettingKey, new { siteID = siteID, name = name, system = systemSetting }));
        }

        #endregion Settings

        #region Sites

        internal List<Binding> OnBindingsLoad()
        {
            // Bindings and sites are each cached as one whole list under a fixed key in the Site
            // region.
            return _cache.Get<List<Binding>>(CacheRegion.Site, BindingsKey);
        }

        internal void OnBindingsLoaded(List<Binding> bindings)
        {
            _cache.Put(CacheRegion.Site, BindingsKey, bindings);
        }

        internal void OnBindingsSet()
        {
            // Setting bindings drops the cached list instead of updating it.
            _cache.Remove(CacheRegion.Site, BindingsKey);
        }

        internal List<Site> OnSitesLoad()
        {
            return _cache.Get<List<Site>>(CacheRegion.Site, SitesKey);
        }

        internal void OnSitesLoaded(List<Site> sites)
        {
            _cache.Put(CacheRegion.Site, SitesKey, sites);
        }

        internal void OnSiteInserted()
        {
            _cache.Remove(CacheRegion.Site, SitesKey);
        }

        internal void OnSiteUpdated()
        {
            _cache.Remove(CacheRegion.Site, SitesKey);
        }

        internal void OnLanguageRemoved(int languageID)
        {
            // Removing a language clears the whole Site region, both Sites and Bindings, whatever
            // languageID is.
            _cache.Clear(CacheRegion.Site);
        }

        #endregion Sites

        #region Users

        internal User OnUserLoad(int id)
        {
            // Returns null on a miss. Users are keyed by id alone.
            return _cache.Get<User>(CacheRegion.User, StringHelper.NamedFormat(UserKey, new { id = id }));
        }

        internal void OnUserLoaded(User user)
        {
            // A null user is not cached, so a failed lookup keeps missing and is read from storage
            // again.
            if (user != null)
            {
                _cache.Put(
                    CacheRegion.User, StringHelper.NamedFormat(UserKey, new { id = user.ID }), user);
            }
        }

        internal int? OnUserIDLoad(string username, string providerName)
        {
            // Maps provider and username to an id, with the provider first in the key. A null
            // return means a miss.
            return _cache.Get<int?>(
                CacheRegion.User,
                StringHelper.NamedFormat(UserIDKey, new { username = username, provider = providerName }));
        }

        internal void OnUserIDLoaded(string username, string providerName, int? id)
        {
            _cache.Put(
                CacheRegion.User,
                StringHelper.NamedFormat(UserIDKey, new { username = username, provider = providerName }), id);
        }

        internal void OnUserUpdated(User original, User updated)
        {
            // Only the id-keyed entry of original is removed. The next OnUserLoad reads the
            // updated user.
            _cache.Remove(CacheRegion.User, StringHelper.NamedFormat(UserKey, new { id = original.ID }));
        }

        internal void OnUserDeleted(User deleted)
        {
            _cache.Remove(CacheRegion.User, StringHelper.NamedFormat(UserKey, new { id = deleted.ID }));
        }

        internal void OnUserRestored(User restored)
        {
            _cache.Remove(CacheRegion.User, StringHelper.NamedFormat(UserKey, new { id = restored.ID }));
        }

        internal void OnUserAddedToRole(int id)
        {
            // Role membership changes drop only the user's role-id list. Cached Role objects stay
            // valid.
            _cache.Remove(CacheRegion.Role, StringHelper.NamedFormat(RolesKey, new { userID = id }));
        }

        internal void OnUserRemovedFromRole(int id)
        {
            _cache.Remove(CacheRegion.Role, StringHelper.NamedFormat(RolesKey, new { userID = id }));
        }

        #endregion Users

        #region Roles

        internal Role OnRoleLoad(int id)
        {
            return _cache.Get<Role>(CacheRegion.Role, StringHelper.NamedFormat(RoleKey, new { id = id }));
        }

        internal void OnRoleLoaded(Role role)
        {
            if (role != null)
            {
                _cache.Put(
                    CacheRegion.Role,
                    StringHelper.NamedFormat(RoleKey, new { id = role.ID }), role);
            }
        }

        internal List<Role> OnRolesLoad(int userID)
        {
            var roles = new List<Role>();

            // A user's roles are cached as role ids. Each Role is cached once under its own key
            // and can be shared across users.
            List<int> ids =
                _cache.Get<List<int>>(CacheRegion.Role, StringHelper.NamedFormat(RolesKey, new { userID = userID }));
            if (ids != null)
            {
                Role role = null;
                string cacheKey = null;
                foreach (int id in ids)
                {
                    cacheKey = StringHelper.NamedFormat(RoleKey, new { id = id });
                    role = _cache.Get<Role>(CacheRegion.Role, cacheKey);
                    // On a miss the role is read from the repository and cached. OnRoleLoaded
                    // ignores null, and a null role is then left out of the list.
                    if (role == null)
                    {
                        role = _roleRepository.Get(id);
                        OnRoleLoaded(role);
                    }
                    if (role != null)
                    {
                        roles.Add(role);
                    }
                }
            }
            // Null only when no id list is cached. A cached empty list returns an empty list, so a
            // user with no roles counts as a hit.
            if (ids == null && roles.Count <= 0)
            {
                return null;
            }
            return roles;
        }

        internal void OnRolesLoaded(int userID, List<Role> roles)
        {
            // Only the ids are stored. The Role objects are cached separately through
            // OnRoleLoaded.
            List<int> ids = roles.ConvertAll(x => x.ID);
            _cache.Put(CacheRegion.Role, StringHelper.NamedFormat(RolesKey, new { userID = userID }), ids);
        }

        internal void OnRoleRemoved(int id)
        {
            // Removes only the role's own entry. Users' role-id lists may still name this id, and
            // OnRolesLoad then tries the repository and skips the id if it returns null.
            _cache.Remove(CacheRegion.Role, StringHelper.NamedFormat(RoleKey, new { id = id }));
            //Role permissions may have been cached in memory at this point
            _cache.Clear(CacheRegion.Permission);
        }

        internal void OnRoleUpdated(int id)
        {
            _cache.Remove(CacheRegion.Role, StringHelper.NamedFormat(RoleKey, new { id = id }));
        }

        #endregion Roles

        #region Dashboards

        internal void OnDashboardInserted(Dashboard dashboard)
        {
            // All dashboards are cached as one list, so any insert, update or remove drops that
            // whole list.
            _cache.Remove(CacheRegion.Dashboard, DashboardsKey);
        }

        internal void OnDashboardRemoved(int dashboardID)
        {
            _cache.Remove(CacheRegion.Dashboard, DashboardsKey);
            // Removing a dashboard also drops its widget-id list. Widget entries keyed by widget
            // id stay until they are removed one by one.
            _cache.Remove(CacheRegion.Dashboard, StringHelper.NamedFormat(WidgetsKey, new { dashboardID = dashboardID }));
        }

        internal void OnDashboardUpdated(Dashboard dashboard)
        {
            _cache.Remove(CacheRegion.Dashboard, DashboardsKey);
        }

        internal List<Dashboard> OnDashboardsLoad()
        {
            return _cache.Get<List<Dashboard>>(CacheRegion.Dashboard, DashboardsKey);
        }

        internal void OnDashboardsLoaded(List<Dashboard> dashboards)
        {
            _cache.Put(CacheRegion.Dashboard, DashboardsKey, dashboards);
        }

        internal Widget OnWidgetLoad(int id)
        {
            return _cache.Get<Widget>(CacheRegion.Dashboard, StringHelper.NamedFormat(WidgetKey, new { widgetID = id }));
        }

        internal void OnWidgetLoaded(Widget widget)
        {
            if (widget != null)
            {
                _cache.Put(CacheRegion.Dashboard, StringHelper.NamedFormat(WidgetKey, new { widgetID = widget.ID }), widget);
            }
        }

        internal List<Widget> OnWidgetsLoad(int dashboardID)
        {
            var widgets = new List<Widget>();
            // The widget ids for a dashboard are cached as one list. Each widget is cached under
            // its own key in the same Dashboard region.
            List<int> ids = _cache.Get<List<int>>(CacheRegion.Dashboard, StringHelper.NamedFormat(WidgetsKey, new { dashboardID = dashboardID }));
            if (ids != null)
            {
                Widget widget = null;
                string cacheKey = null;
                foreach (int id in ids)
                {
                    cacheKey = StringHelper.NamedFormat(WidgetKey, new { widgetID = id });
                    widget = _cache.Get<Widget>(CacheRegion.Dashboard, cacheKey);
                    if (widget == null)
                    {
                        widget = _widgetRepository.Get(id);
                        OnWidgetLoaded(widget);
                    }
                    if (widget != null)
                    {
                        widgets.Add(widget);
                    }
                }
            }
            // Unlike OnRolesLoad, any empty result returns null, including a cached empty id list.
            // A dashboard with no widgets is therefore read from storage on every call.
            if (widgets.Count <= 0)
            {
                return null;
            }
            return widgets;
        }

        internal void OnWidgetsLoaded(int dashboardID, List<Widget> widgets)
        {
            // Only widget ids are stored. The widgets themselves are cached by OnWidgetLoaded.
            List<int> ids = widgets.ConvertAll(x => x.ID);
            _cache.Put(CacheRegion.Dashboard, StringHelper.NamedFormat(WidgetsKey, new { dashboardID = dashboardID }), ids);
        }

        internal void OnWidgetRemoved(int id)
        {
            _cache.Remove(CacheRegion.Dashboard, StringHelper.NamedFormat(WidgetKey, new { widgetID = id }));
        }

        internal void OnWidgetUpdated(Widget widget)
        {
            _cache.Remove(CacheRegion.Dashboard, StringHelper.NamedFormat(WidgetKey, new { widgetID = widget.ID }));
            // The dashboard's id list is dropped too, since the update may change which widgets
            // belong to it.
            _cache.Remove(CacheRegion.Dashboard, StringHelper.NamedFormat(WidgetsKey, new { dashboardID = widget.DashboardID }));
        }

        internal void OnWidgetInserted(Widget widget)
        {
            // An insert drops only the id list. The new widget gets its own entry the next time
            // the list is rebuilt.
            _cache.Remove(CacheRegion.Dashboard, StringHelper.NamedFormat(WidgetsKey, new { dashboardID = widget.DashboardID }));
        }
        #endregion Dashboards

        #region Taxonomies

        internal IList<string> OnTagsLoad(Content content)
        {
            // The key's last part is ModifiedByID for a draft and 0 otherwise. A draft's tags are
            // thus cached per editor, apart from the published tags of the same content and
            // language.
            return _cache.Get<List<string>>(
                CacheRegion.Taxonomy,
                StringHelper.NamedFormat(
                    TagsKey,
                    new { contentID = content.ID, languageID = content.LanguageID, draftBy = (content.IsDraft ? content.ModifiedByID : 0) }));
        }

        internal void OnTagsLoaded(Content content, IList<string> tags)
        {
            // This uses the same key rule as OnTagsLoad, so the Put and the Get must both see the
            // same IsDraft and ModifiedByID values on content to meet.
            _cache.Put(
                CacheRegion.Taxonomy,
                StringHelper.NamedFormat(
                    TagsKey,
                    new { contentID = content.ID, languageID = content.LanguageID, draftBy = (content.IsDraft ? content.ModifiedByID : 0) }),
                tags);
        }

        #endregion Taxonomies
    }
}
