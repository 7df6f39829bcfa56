using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.IO;
using System.Transactions;
using log4net;
using Sysazo.Core.Collections;
using Sysazo.Core.Configuration;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Plugins;
using Sysazo.Core.Properties;
using Sysazo.Core.Repositories;
using Sysazo.Core.Search;
using Sysazo.Core.Security;
using Sysazo.Core.Validation;

namespace Sysazo.Core.Services
{
    /// <summary>
    /// Coordinates content reads and writes across the repository, cache, permissions, tags, blobs
    /// and plugins. Public reads pass through Filter, while internal reads do not.
    /// </summary>
    public class ContentService
    {
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly CacheService _cacheService;
        private readonly IContentRepository _contentRepository;
        private readonly PermissionService _permissionService;
        private readonly PluginService _pluginService;
        private readonly SiteService _siteService;
        private readonly TagService _tagService;
        private readonly ContentTypeService _contentTypeService;
        private readonly BlobService _blobService;
        private readonly IMimeTypeRepository _mimeTypeRepository;
        private static IDictionary<string, MimeType> _mimemap = null;

        public ContentService(CacheService cacheService, IContentRepository contentRepository, PermissionService permissionService, PluginService pluginService, SiteService siteService, TagService tagService, ContentTypeService contentTypeService, BlobService blobService, IMimeTypeRepository mimeTypeRepository)
        {
            _cacheService = cacheService;
            _contentRepository = contentRepository;
            _permissionService = permissionService;
            _pluginService = pluginService;
            _siteService = siteService;
            _tagService = tagService;
            _contentTypeService = contentTypeService;
            _blobService = blobService;
            _mimeTypeRepository = mimeTypeRepository;
        }

        public void AddTranslation(int id, Content translation)
        {
            var content = GetInternal(id, translation.LanguageID, null);

            if (content == null)
            {
                throw new InvalidOperationException("The source content does not exist");
            }
            
            //** Nothing to do.
            if (content.LanguageID == translation.LanguageID) return;
            
            // Tell the language table to insert into the current content table.
            translation.ID = content.ID;

            // Insert a new pointer object.
            Insert(translation);
        }

        private void CheckDeletePermission(Content content)
        {
            if (!_permissionService.HasPermission(AccessMask.Delete, content.Permission))
            {
                throw new PermissionException(EntityType.Content, content.ID, AccessMask.Delete);
            }
        }

        private void CheckEditPermission(Content content)
        {
            if (!_permissionService.HasPermission(AccessMask.Edit, content.Permission))
            {
                throw new PermissionException(EntityType.Content, content.ID, AccessMask.Edit);
            }
        }

        public void Publish(Content draft, bool createVersion)
        {
            if (draft == null || !draft.IsDraft)
            {
                throw new InvalidOperationException("Could not find a draft to publish.");
            }

            CheckEditPermission(draft);

            Content original = GetInternal(draft.ID, draft.LanguageID, null);

            // The plugin runs before the transaction, so a plugin that throws stops the publish
            // before anything is written.
            _pluginService.Execute(Hook.OnContentPublish, original, draft);

            Content content = null;

            using (TransactionScope scope = new TransactionScope())
            {
                if (createVersion && !original.IsTransient)
                {
                    // The next version number is the highest existing version plus one, with null
                    // versions counted as 0. For example, versions 1, 2 and 4 give 5, and no
                    // versions give 1. A transient original has never been published, so no
                    // version is saved for it.
                    original.Version = original.Versions.IsNullOrEmpty() ? 1 : original.Versions.Max(x => x.Version ?? 0) + 1;
                    _contentRepository.Insert(original);
                }

                // Save the unprocessed tags.
                IList<string> tags = draft.Tags;
                
                // Remove the current tags to retain a reference count (before removing the draft).
                _tagService.Set(draft, null);
                
                _contentRepository.Publish(draft);

                // The published row is read back so the tags attach to it rather than to the draft
                // object.
                content = _contentRepository.Get(draft.ID, draft.LanguageID);

                // Set the unprocessed tags.
                _tagService.Set(content, tags);

                scope.Complete();
            }

            // The cache is told only after the transaction commits, so a rollback leaves the cache
            // untouched.
            _cacheService.OnContentUpdated(original, content);

            // Return from the cache in order to get correct user name for modified and create by.
            content = Get<Content>(draft.ID, draft.LanguageID);

            _pluginService.Execute(Hook.OnContentPublished, original, content);
        }

        public Content Lock(int id, int languageID)
        {
            return Lock(id, languageID, SysazoContext.Current.User.ID);
        }

        public Content Lock(int id, int languageID, int userID)
        {
            Content content = GetInternal(id, languageID, null);

            if (content == null || content.LanguageID != languageID)
            {
                throw new InvalidOperationException("The content item to lock does not exist.");
            }

            // Skip lock if it's already locked by the same user.
            if (content.IsLocked && content.LockedByID == userID)
            {
                return content;
            }

            CheckEditPermission(content);

            _pluginService.Execute(Hook.OnContentLock, content);

            // Lock times are stored in UTC.
            content.Locked = DateTime.UtcNow;
            content.LockedByID = userID;

            _contentRepository.Update(content);
            _cacheService.OnContentUpdated(content, content);

            // Return from the cache in order to get correct user name for lock.
            Content lockedContent = Get<Content>(id, languageID);

            _pluginService.Execute(Hook.OnContentLocked, lockedContent);

            return content;
        }

        public Content CopyToRoot(int sourceID, int sourceLanguageID, int destinationLanguageID, bool recursive)
        {
            return Copy(sourceID, sourceLanguageID, null, destinationLanguageID, recursive);
        }

        public Content Copy(int sourceID, int sourceLanguageID, int destinationID, bool recursive)
        {
            return Copy(sourceID, sourceLanguageID, destinationID, null, recursive);
        }

        internal Content Copy(int sourceID, int languageID, int? destinationID, int? destinationLanguageID, bool recursive)
        {
            Content source = GetInternal(sourceID, languageID, null);

            if (source == null || source.LanguageID != languageID)
            {
                throw new InvalidOperationException("The item to copy does not exist.");
            }

            Content destination = destinationID == null ? null : GetInternal((int)destinationID, languageID, null);

            if (destination != null && destinationLanguageID != null && destination.LanguageID != destinationLanguageID)
            {
                throw new InvalidOperationException("The language of the destination does not match destinationLanguageID.");
            }

            if (recursive)
            {
                // Copying into one's own subtree would make the recursive copy walk into its own
                // output, so it is rejected. A null destinationID never matches here.
                if (GetDescendantsInternal(sourceID, languageID, null, null).Any(x => x.ID == destinationID))
                {
                    throw new InvalidOperationException("The destination is a sub-item of the source.");
                }
            }

            if (destinationID != null && destination == null)
            {
                throw new InvalidOperationException("The destination does not exist.");
            }

            if (!_permissionService.HasPermission(EntityType.Content, sourceID, AccessMask.Read))
            {
                throw new PermissionException(EntityType.Content, sourceID, AccessMask.Read);
            }

            if (!_permissionService.HasPermission(EntityType.Content, destinationID, AccessMask.Create))
            {
                throw new PermissionException(EntityType.Content, destinationID, AccessMask.Create);
            }

            IList<string> tags = _tagService.Get(source);

            // The loaded source object is reused as the new item. Resetting the ID makes Insert
            // create a new row. Tags are read before this line because the lookup needs the
            // original item.
            source.ID = 0;
            source.ParentID = destinationID;

            if (destination != null)
            {
                // The destination's language wins. destinationLanguageID only applies when copying
                // to the root.
                source.LanguageIDInternal = destination.LanguageID;
            }
            else if (destinationLanguageID != null)
            {
                source.LanguageIDInternal = destinationLanguageID.Value;
            }
            
            source.Version = null;
            source.Created = source.Modified = DateTime.UtcNow;
            source.CreatedByID = source.ModifiedByID = SysazoContext.Current.User.ID;

            _pluginService.Execute(Hook.OnContentCopy, source, destination);

            var pemissionService = ServiceLocator.Get<PermissionService>();

            ValidationRunner.Validate(source);

            using (TransactionScope scope = new TransactionScope())
            {
                _contentRepository.Insert(source);

                if (destinationID != null)
                {
                    // Copy access control list from destination.
                    List<AccessControlEntry> accessControlList = pemissionService.GetAccessControlList(EntityType.Content, destinationID);
                    
                    foreach (AccessControlEntry ace in accessControlList)
                    {
                        ace.EntityID = source.ID;
                    }   

                    pemissionService.SetAccessControlList(EntityType.Content, source.ID, accessControlList, RecursionMethod.ItemOnly);
                }

                _tagService.Set(source, tags);

                if (recursive)
                {
                    // Children are looked up by the original sourceID parameter, not source.ID,
                    // which now holds the new copy's ID.
                    IList<Content> children = GetChildrenInternal(sourceID, languageID);

                    foreach (Content child in children)
                    {
                        // Child copies pass null as the destination language, so each takes its
                        // language from the new parent. The nested scopes join the outer ambient
                        // transaction, so the whole tree commits or rolls back together.
                        Copy(child.ID, child.LanguageID, source.ID, null, recursive);   
                    }
                }

                scope.Complete();
            }

            Content content = Get<Content>(source.ID, source.LanguageID);

            _pluginService.Execute(Hook.OnContentCopied, source, content);
            _cacheService.OnContentInserted(content);

            return content;
        }

        /// <summary>
        /// Deletes the specified content.
        /// </summary>
        public void Delete(int id)
        {
            // Get a list of the content that needs to be deleted.
            List<Content> contentList = new List<Content>();
            contentList.Add(GetInternal(id, SysazoContext.Current.Site.LanguageID, null));
            // The items are collected before the delete so the same objects can be handed to the
            // cache and plugins afterwards.
            contentList.AddRange(GetDescendantsInternal(id, SysazoContext.Current.Site.LanguageID, null, null));

            // Make sure the user has the correct permissions to delete all content.
            // Then notify the plugins that the item is being deleted.
            // Throws an exception if aborted.
            contentList.ForEach(d =>
            {
                // Every item must pass the delete check before any plugin runs, and every
                // OnContentDelete plugin runs before the repository call. A failure anywhere
                // aborts with nothing deleted.
                CheckDeletePermission(d);
            });

            contentList.ForEach(d =>
            {
                _pluginService.Execute(Hook.OnContentDelete, d);
            });

            // Only the root ID is passed. The descendants collected above are deleted by the
            // repository along with it.
            _contentRepository.Delete(id);

            // Notify cache service and plugins that the items are deleted.
            contentList.ForEach(d =>
            {
                _cacheService.OnContentDeleted(d);
            });

            contentList.ForEach(d =>
            {
                _pluginService.Execute(Hook.OnContentDeleted, d);
            });
        }

        /// <summary>
        /// Flattens the specified content to a list of content items.
        /// </summary>
        /// <param name="tree">The hierarchical tree to flatten.</param>
        /// <returns>The flattended list of content items.</returns>
        internal List<Content> Flatten(List<Content> tree)
        {
            List<Content> flatList = new List<Content>();

            foreach (Content node in tree)
            {
                // This is a depth-first pre-order walk: each node comes before its children. For
                // example, the tree A(B(C), D) becomes A, B, C, D.
                flatList.Add(node);

                if (!node.ChildrenInternal.IsNullOrEmpty())
                {
                    flatList.AddRange(Flatten(node.ChildrenInternal.ToList()));
                }
                
                // Links are cleared after the children are copied out, so the flat list carries no
                // parent or child references.
                node.ParentInternal = null;
                node.ChildrenInternal = null;
            }

            return flatList;
        }

        /// <summary>
        /// Gets all content items of the specified type.
        /// </summary>
        /// <typeparam name="T">The type of the content item.</typeparam>
        /// <returns>An collection with all content items of the specified type and its descendants.</returns>
        public List<T> GetAll<T>() where T : Content
        {
            return GetAll<T>(SysazoContext.Current.Site.LanguageID);
        }

        /// <summary>
        /// Gets all content items of the specified type filtered by language.
        /// </summary>
        /// <typeparam name="T">The type of the content item.</typeparam>
        /// <param name="languageID">The language of the current site.</param>
        /// <returns>An collection with all content items of the specified type and its descendants filtered by language.</returns>
        public List<T> GetAll<T>(int languageID) where T : Content
        {
            ContentType contentType = _contentTypeService.Get<T>();
            // Subtypes of T are included by content type ID. The final "is T" drops any loaded
            // item whose runtime type is not T.
            List<ContentType> descendantTypes = _contentTypeService.GetDescendants(contentType.Type);
            descendantTypes.Add(contentType);

            List<string> contentTypeIDs = descendantTypes.Select(x => x.ID).ToList();
            List<Content> content = _contentRepository.GetAll(contentTypeIDs, languageID);
            content = Filter(content);
            return content.Where(x => x is T).Cast<T>().ToList();
        }

        /// <summary>
        /// Same as GetAll but without Filter, so unpublished, untranslated and unreadable items are
        /// returned too.
        /// </summary>
        internal List<T> GetAllInternal<T>(int languageID) where T : Content
        {
            ContentType contentType = _contentTypeService.Get<T>();
            List<ContentType> descendantTypes = _contentTypeService.GetDescendants(contentType.Type);
            descendantTypes.Add(contentType);

            List<string> contentTypeIDs = descendantTypes.Select(x => x.ID).ToList();
            List<Content> content = _contentRepository.GetAll(contentTypeIDs, languageID);
            return content.Where(x => x is T).Cast<T>().ToList();
        }

        /// <summary>
        /// Gets the content item with the specified id from the currnet site language.
        /// </summary>
        /// <typeparam name="T">The type of the content item.</typeparam>
        /// <param name="id">The id of the content item to get.</param>
        /// <returns>The content item with the specified id or null if the id does not exist.</returns>
        public T Get<T>(int id) where T : Content
        {
            return Get<T>(id, SysazoContext.Current.Site.LanguageID);
        }

        /// <summary>
        /// Gets the content item with the specified id from the current site language.
        /// </summary>
        /// <typeparam name="T">The content item type.</typeparam>
        /// <param name="id">The id of the content item to get.</param>
        /// <param name="languageID">The id of the language to filter the result by.</param>
        /// <returns>The content item with the specified id.</returns>
        public T Get<T>(int id, int languageID) where T : Content
        {
            return Get(id, languageID) as T;
        }

        /// <summary>
        /// Gets the content item with the specified id from the current site language.
        /// </summary>
        /// <param name="id">The id of the item to get.</param>
        /// <returns>The content item with the specified id.</returns>
        public Content Get(int id)
        {
            return Get(id, SysazoContext.Current.Site.LanguageID);
        }

        /// <summary>
        /// Gets the content item with the specified id from the current site language.
        /// </summary>
        /// <param name="id">The id of the item to get.</param>
        /// <param name="languageID">The id of the language to filter the result by.</param>
        /// <returns>The content with the specified id.</returns>
        public Content Get(int id, int languageID)
        {
            Content content = null;

            // Check if the content item is being previewed.
            // If so we need to get the draft to be able to render the draft content.
            if (SysazoContext.Current.Preview.Mode == PreviewMode.PreviewDraft &&
                SysazoContext.Current.Preview.ID == id && SysazoContext.Current.Preview.LanguageID == languageID)
            {
                content = GetDraftInternal(id, languageID, SysazoContext.Current.User.ID);
            }

            if (content == null)
            {
                content = GetInternal(id, languageID, null);
            }

            // Returns null when the item is missing, deleted, not translated, not published or not
            // readable.
            return Filter(content);
        }

        /// <summary>
        /// Gets the content item with the specified version or current version if version is not specified.
        /// Ignores preview mode.
        /// </summary>
        /// <param name="id">The id of the content to get.</param>
        /// <param name="languageID">The id of the language to get.</param>
        /// <param name="version">The version to get.</param>
        /// <returns>The content item with the specified version or current version if version is not specified.</returns>
        internal Content GetInternal(int id, int languageID, int? version = null)
        {
            Content content = null;

            // A specific version is read straight from the repository, bypassing preview drafts
            // and the cache.
            if (version != null)
            {
                return _contentRepository.GetVersion(id, languageID, (int)version);
            }

            // Check if the content item is being previewed.
            // If so we need to get the draft to be able to render the draft content.
            if (SysazoContext.Current.Preview.Mode == PreviewMode.PreviewDraft &&
                SysazoContext.Current.Preview.ID == id && SysazoContext.Current.Preview.LanguageID == languageID)
            {
                content = GetDraftInternal(id, languageID, SysazoContext.Current.User.ID);
            }

            if (content == null)
            {
                content = _cacheService.OnContentLoad(id, languageID);
            }

            if (content == null)
            {
                content = _contentRepository.Get(id, languageID);

                // The cache is told about the load even when the repository returns null.
                _cacheService.OnContentLoaded(id, languageID, content);
            }

            return content;
        }

        public ArchiveList GetArchive(ContentQuery query)
        {
            if (query.MinDepth != null || query.MaxDepth != null)
            {
                // Equal depths are allowed, and the check applies only when both bounds are set.
                if (query.MinDepth > query.MaxDepth && query.MinDepth != null && query.MaxDepth != null)
                {
                    throw new InvalidOperationException("MinDepth must be less than MaxDepth");
                }
            }

            query.CleanupSortItems(ContentColumn.Columns);

            // Make sure that non-authenticated users only see content that has access to.
            if (!SysazoContext.Current.User.Identity.IsAuthenticated)
            {
                query.UserID = UserService.AnonymousID;
                query.AccessMask = AccessMask.Read;
            }

            Stopwatch watch = new Stopwatch();
            watch.Start();

            ArchiveList list = _contentRepository.GetArchive(query);
            query.Count = list.GetCount();

            watch.Stop();

            query.ExecutionTime = watch.Elapsed;

            return list;
        }

        public List<string> GetAliases(int contentID, int languageID)
        {
            return _contentRepository.GetAliases(contentID, languageID);
        }

        public List<Content> GetAncestors(int id, int languageID)
        {
            return Filter(GetAncestorsInternal(id, languageID));
        }

        internal List<Content> GetAncestorsInternal(int id, int languageID)
        {
            List<Content> entities = _cacheService.OnAncestorsLoad(id, languageID);

            if (entities == null)
            {
                entities = _contentRepository.GetAncestors(id, languageID);
                _cacheService.OnAncestorsLoaded(id, languageID, entities);
            }

            return entities;
        }

        public T GetBySlug<T>(string slug) where T : Content
        {
            return GetBySlug<T>(slug, SysazoContext.Current.Site.LanguageID);
        }

        public T GetBySlug<T>(string slug, int languageID) where T : Content
        {
            return GetBySlug(slug, languageID) as T;
        }

        public Content GetBySlug(string slug)
        {
            return GetBySlug(slug, SysazoContext.Current.Site.LanguageID);
        }

        public Content GetBySlug(string slug, int languageID)
        {
            int? id = null;

            if (slug == "/")
            {
                Site site = _siteService.Get(languageID);
                id = site.DefaultContentID;
            }
            else
            {
                id = GetID(slug, languageID);
            }

            if (id == null)
            {
                return null;
            }

            return Get(id.Value, languageID);
        }

        internal Content GetBySlugInternal(string slug, int languageID, int? version = null)
        {
            int? id = GetID(slug, languageID);

            if (id == null)
            {
                return null;
            }

            return GetInternal(id.Value, languageID, version);
        }

        /// <summary>
        /// Gets the cildren of the content with the specified content id.
        /// The language of the site is used as filter.
        /// </summary>
        /// <typeparam name="T">The type to cast the contents to.</typeparam>
        /// <param name="id">The content id of the node to get children for.</param>
        /// <returns>A collection of children to the node with the specified content id.</returns>
        public List<T> GetChildren<T>(int id) where T : Content
        {
            return GetChildren(id).Where(x => x is T).Cast<T>().ToList();
        }

        public List<T> GetChildren<T>(int id, int languageID) where T : Content
        {
            return GetChildren(id, languageID).Where(x => x is T).Cast<T>().ToList();
        }

        public List<Content> GetChildren(int id)
        {
            return GetChildren(id, SysazoContext.Current.Site.LanguageID);
        }

        public List<Content> GetChildren(int id, int languageID)
        {
            return Filter(GetChildrenInternal(id, languageID));
        }

        internal List<Content> GetChildrenInternal(int id, int languageID)
        {
            const int depth = 1;

            List<Content> children = _cacheService.OnDescendantsLoad(id, languageID, depth, null);

            if (children == null)
            {
                children = _contentRepository.GetDescendants(id, languageID, depth, null);
                _cacheService.OnDescendantsLoaded(id, languageID, depth, children, null);
            }

            // Assumes the parent item exists. Its OrderBy decides the order of its children.
            Content content = GetInternal(id, languageID, null);
            
            // Sort using own sort order.
            return Sort(children, content.OrderBy, false);
        }

        /// <summary>
        /// Gets all descendants to the specified id.
        /// </summary>
        /// <typeparam name="T">The type of the content item to retrieve.</typeparam>
        /// <param name="id">The content id of the node to get descendants for.</param>
        /// <param name="depth">The maximum depth to retrieve nodes for.</param>
        /// <returns>A collection of descendants to the node with the specified content id.</returns>
        public List<T> GetDescendants<T>(int id, int? depth) where T : Content
        {
            return GetDescendants<T>(id, SysazoContext.Current.Site.LanguageID, depth);
        }

        public List<T> GetDescendants<T>(int id, int languageID, int? depth) where T : Content
        {
            return GetDescendants<T>(id, languageID, depth, null);
        }

        public List<T> GetDescendants<T>(int id, int languageID, int? depth, DisplayInMenu? displayInMenu) where T : Content
        {
            return GetDescendants(id, languageID, depth, displayInMenu).Where(x => x is T).Cast<T>().ToList();
        }

        /// <summary>
        /// Gets all descendants to the specified id.
        /// </summary>
        /// <param name="id">The content id of the node to get descendants for.</param>
        /// <param name="depth">The maximum depth to retrieve nodes for.</param>
        /// <returns>A collection of descendants to the node with the specified content id.</returns>
        public List<Content> GetDescendants(int id, int? depth)
        {
            return GetDescendants(id, SysazoContext.Current.Site.LanguageID, depth);
        }

        public List<Content> GetDescendants(int id, int languageID, int? depth)
        {
            return GetDescendants(id, languageID, depth, null);
        }

        /// <summary>
        /// Gets all descendants to the specified id.
        /// </summary>
        /// <param name="id">The content id of the node to get descendants for.</param>
        /// <param name="depth">The maximum depth to retrieve nodes for.</param>
        /// <returns>A collection of descendants to the node with the specified content id.</returns>
        public List<Content> GetDescendants(int id, int languageID, int? depth, DisplayInMenu? displayInMenu)
        {
            return Filter(GetDescendantsInternal(id, languageID, depth, displayInMenu));
        }

        /// <summary>
        /// Gets all descendants up to the specified depth of the content with the specified id.
        /// </summary>
        /// <param name="id">The content id of the node to get descendants for.</param>
        /// <param name="depth">The depth limit or null to retrieve all descendants.</param>
        /// <returns>A collection of descendants to the node with the specified content id.</returns>
        internal List<Content> GetDescendantsInternal(int id, int languageID, int? depth, DisplayInMenu? displayInMenu)
        {
            List<Content> descendants = _cacheService.OnDescendantsLoad(id, languageID, depth, displayInMenu);

            if (descendants == null)
            {
                descendants = _contentRepository.GetDescendants(id, languageID, depth, displayInMenu);
                _cacheService.OnDescendantsLoaded(id, languageID, depth, descendants, displayInMenu);
            }

            Content content = GetInternal(id, languageID, null);

            // For more than one level, the flat result is rebuilt into a tree rooted at id so each
            // level can be sorted by its own parent's order, then flattened back. A depth of 1 or
            // less is sorted as a single list.
            if (depth == null || depth > 1)
            {
                // Create a basic hirarchy based on the parent id.
                // This way we have the complete tree to sort items for.
                descendants = descendants.AsHierarchy(id);

                // Sort the hierarchical structure.
                descendants = Sort(descendants, content.OrderBy, true);

                // Flatten the structure again.
                descendants = Flatten(descendants);
            }
            else
            {
                // Sort since the descendants does not have depth.
                descendants = Sort(descendants, content.OrderBy, false);
            }

            return descendants;
        }

        public Content GetDraft(int id, int languageID)
        {
            return GetDraftInternal(id, languageID, SysazoContext.Current.User.ID);
        }

        internal Content GetDraftInternal(int id, int languageID, int userID)
        {
            return _contentRepository.GetDraft(id, languageID, userID);
        }

        internal int? GetID(string slug, int languageID)
        {
            int? id = _cacheService.OnContentIDLoad(slug, languageID);

            if (id == null)
            {
                Content content = _contentRepository.Get(slug, languageID);
                // int.MinValue marks "no such slug" so that misses are cached too. Repeated
                // lookups of an unknown slug then skip the repository. This relies on no real
                // content ID being int.MinValue.
                id = content == null ? int.MinValue : content.ID;

                // Cache both existing and non-existing items using contentID.
                _cacheService.OnContentIDLoaded(slug, languageID, id);
            }

            // Return null if int.MinValue as content does not exist.
            return id == int.MinValue ? null : id;
        }

        /// <summary>
        /// Checks if the specified slug exists. Ignores the siteID of the slug.
        /// </summary>
        /// <param name="slug">The slug to check.</param>
        /// <returns>True if the slug exists, otherwise false.</returns>
        public bool SlugExists(string slug, int languageID)
        {
            Content content = _contentRepository.Get(slug, languageID);

            // A match in another language does not count, so the language must equal the one asked
            // for.
            return content != null && content.LanguageID == languageID;
        }

        /// <summary>
        /// Gets the path of the content item with the specified id.
        /// </summary>
        /// <returns>The path of the content item with the specified id excluding the sitemap id.</returns>
        public string GetPath(int id, int languageID)
        {
            string path = String.Empty;

            List<Content> nodes = GetAncestorsInternal(id, languageID);
            
            nodes.Add(GetInternal(id, languageID, null));

            for (int i = 0; i < nodes.Count; i++)
            {
                // The site's default item is left out of paths. For example, the ancestors home
                // (the default item) and "products", followed by "shoes", give "products/shoes".
                // Only the first node is checked for this.
                if (i == 0 && nodes[i].ID == nodes[0].Site.DefaultContentID)
                {
                    continue;
                }

                if (path != String.Empty)
                {
                    path += "/";
                }

                path += nodes[i].Slug;
            }

            return path;
        }

        public List<Content> GetRoots(int siteID)
        {
            return GetRoots(siteID, SysazoContext.Current.Site.LanguageID);
        }

        public List<Content> GetRoots(int siteID, int languageID)
        {
            return GetSitemap(siteID, languageID, 0);
        }

        public List<Content> GetSitemap(int siteID, int languageID, int? depth)
        {
            return GetSitemap(siteID, languageID, depth, DisplayInMenu.SitemapOnly);
        }

        /// <summary>
        /// Gets the sitemap with items that should be included.
        /// </summary>
        /// <returns>The sitemap with items that should be included.</returns>
        public List<Content> GetSitemap(int siteID, int languageID, int? depth, DisplayInMenu? displayInMenu)
        {
            return Filter(GetSitemapInternal(siteID, languageID, depth, displayInMenu));
        }

        /// <summary>
        /// Gets the sitemap with items that should be included.
        /// </summary>
        /// <returns>The sitemap with items that should be included.</returns>
        internal List<Content> GetSitemapInternal(int siteID, int languageID, int? depth, DisplayInMenu? displayInMenu)
        {
            List<Content> sitemap = _cacheService.OnSitemapLoad(siteID, languageID, depth, displayInMenu);

            if (sitemap == null)
            {
                sitemap = _contentRepository.GetSitemap(siteID, languageID, depth, displayInMenu);
                _cacheService.OnSitemapLoaded(siteID, languageID, sitemap, depth, displayInMenu);
            }

            Site site = _siteService.Get(languageID);

            // Sitemap roots are depth 0, so any depth above 0 needs the tree sort. GetRoots passes
            // 0 and gets a single sorted list.
            if (depth == null || depth > 0)
            {
                // Create a basic hirarchy based on the parent id.
                // This way we have the complete tree to sort items for.
                sitemap = sitemap.AsHierarchy(null);

                // Sort the hierarchical structure.
                sitemap = Sort(sitemap, site.OrderBy, true);

                // Flatten the structure again.
                sitemap = Flatten(sitemap);
            }
            else
            {
                // Sort since the descendants does not have depth.
                sitemap = Sort(sitemap, site.OrderBy, false);
            }

            return sitemap;
        }

        /// <summary>
        /// Gets a list with all content items that are translated within the content tree.
        /// </summary>
        /// <param name="id">The id of the content.</param>
        /// <returns>A list with all content items that are translated within the content tree.</returns>
        public List<Content> GetTranslations(int id)
        {
            List<Content> translations = GetTranslationsInternal(id);

            return Filter(translations);
        }

        /// <summary>
        /// Gets a list with all content items that are translated within the content tree.
        /// </summary>
        /// <param name="id">The id of the content.</param>
        /// <returns>A list with all content items that are translated within the content tree.</returns>
        internal List<Content> GetTranslationsInternal(int id)
        {
            return _contentRepository.GetTranslations(id);
        }

        public Content GetVersion(int id, int languageID, int version)
        {
            Content content = GetInternal(id, languageID, version);

            content = content != null && content.LanguageID == languageID ? content : null;

            return Filter(content);
        }

        /// <summary>
        /// Gets the versions item of the specified content item.
        /// </summary>
        /// <param name="id">The id of the content item to get versions for.</param>
        /// <returns>The versions of the content item with the specified id or 
        /// an empty collection if there are no versions of the content.</returns>
        internal List<Content> GetVersionsInternal(int id, int languageID)
        {
            return _contentRepository.GetVersions(id, languageID);
        }

        /// <summary>
        /// Gets the versions item of the specified content item matching the current language.
        /// </summary>
        /// <param name="id">The id of the content item to get versions for.</param>
        /// <returns>The versions of the content item with the specified id or 
        /// an empty collection if there are no versions of the content.</returns>
        public List<Content> GetVersions(int id, int languageID)
        {
            List<Content> versions = GetVersionsInternal(id, languageID);

            return Filter(versions);
        }

        public void Insert(Content content)
        {
            if (!_permissionService.HasPermission(EntityType.Content, content.ParentID, AccessMask.Create))
            {
                throw new PermissionException(EntityType.Content, content.ParentID, AccessMask.Create);
            }

            InsertInternal(content);
        }

        /// <summary>
        /// Inserts a new content into the repository.
        /// </summary>
        /// <param name="content">The content to insert.</param>
        internal void InsertInternal(Content content)
        {
            // The plugin runs before validation, so plugins can fill in values that validation
            // then checks.
            _pluginService.Execute(Hook.OnContentInsert, content);

            ValidationRunner.Validate(content);

            //** Get specified language and validate it.
            Site site = _siteService.GetInternal(content.LanguageID);

            if (site == null)
            {
                throw new InvalidOperationException(String.Format("The site with language id [{0}] does not exist.", content.LanguageID));
            }

            //** Get parent and validate that the site is the same.
            Content parent = content.ParentID == null ? null : GetInternal(content.ParentID.Value, SysazoContext.Current.Site.LanguageID, null);

            if (parent != null)
            {
                Site parentSite = _siteService.GetInternal(parent.LanguageID);

                if (parentSite == null || parentSite.ID != site.ID)
                {
                    throw new InvalidOperationException("Child items must belong to the same site as the parent.");
                }
            }

            //** If it's a document we need to handle the inputstream.
            if (content is Document)
            {
                Document document = content as Document;

                //** New file.
                if (document.Stream != null)
                {
                    Blob blob = new Blob
                    {
                        Name = document.Name
                    };

                    _blobService.Insert(blob, document.Stream);

                    document.BlobID = blob.ID;
                    document.BlobName = blob.Name;
                    document.Size = blob.Size;

                    _pluginService.Execute(Hook.OnBlobInserted, document);
                }
                else if (document.BlobID != Guid.Empty)
                {
                    Blob blob = _blobService.Get(document.BlobID);

                    if (blob == null)
                    {
                        throw new InvalidOperationException("Blob " + document.BlobID + " does not exist.");
                    }

                    document.BlobName = blob.Name;
                    document.Size = blob.Size;
                }
                else
                {
                    throw new InvalidOperationException("Input stream or BlobID must be specified.");
                }
            }

            using (TransactionScope scope = new TransactionScope())
            {
                _contentRepository.Insert(content);

                // Tags are stored only for content types with tagging enabled.
                if (content.ContentType.IsTaggingEnabled)
                {
                	_tagService.Set(content, content.Tags.ToList());
                }

                scope.Complete();
            }

            _cacheService.OnContentInserted(content);
            _pluginService.Execute(Hook.OnContentInserted, content);
        }

        public Content Move(int sourceID, int destinationID)
        {
            Content source = GetInternal(sourceID, SysazoContext.Current.Site.LanguageID, null);

            if (source == null)
            {
                throw new InvalidOperationException("The item to move does not exist.");
            }

            if (sourceID == destinationID)
            {
                throw new InvalidOperationException("Cannot move item to self.");
            }

            // Moving to the current parent returns at once, with no permission check and no plugin
            // call.
            if (source.ParentID == destinationID)
            {
                // Nothing to do.
                return source;
            }

            Content destination = GetInternal(destinationID, SysazoContext.Current.Site.LanguageID, null);

            if (destination == null)
            {
                throw new InvalidOperationException("The new parent does not exist.");
            }

            List<Content> children = GetDescendantsInternal(sourceID, SysazoContext.Current.Site.LanguageID, null, null);

            // Moving an item under its own descendant would create a cycle in the tree.
            if (children.Any(d => d.ID == destinationID))
            {
                throw new InvalidOperationException("Cannot move item to one of its own descendants.");
            }

            // Moving needs delete rights on the source, since it leaves its old place, and create
            // rights on the new parent.
            CheckDeletePermission(source);

            if (!_permissionService.HasPermission(EntityType.Content, destinationID, AccessMask.Create))
            {
                throw new PermissionException(EntityType.Content, destinationID, AccessMask.Create);
            }

            _pluginService.Execute(Hook.OnContentMove, source, destination);

            // Ancestors are captured before the move so the cache can drop entries for the old
            // path.
            List<Content> ancestors = GetAncestorsInternal(source.ID, source.LanguageID);

            if (source.Site.ID != destination.Site.ID)
            {
                using (TransactionScope scope = new TransactionScope())
                {
                    // A move across sites first reassigns every language version to the target
                    // site, then changes the parent, all in one transaction.
                    MoveToRootInternal(source, destination.Site.ID);

                    _contentRepository.Move(sourceID, destinationID);

                    scope.Complete();
                }
            }
            else
            {
                _contentRepository.Move(sourceID, destinationID);
            }

            var pemissionService = ServiceLocator.Get<PermissionService>();

            // Copy access control list from destination.
            List<AccessControlEntry> accessControlList = pemissionService.GetAccessControlList(EntityType.Content, destinationID);

            foreach (AccessControlEntry ace in accessControlList)
            {
                ace.EntityID = source.ID;
            }   

            // The destination's access list replaces the moved item's own list, and the
            // replacement also reaches all of its descendants.
            pemissionService.SetAccessControlList(EntityType.Content, source.ID, accessControlList, RecursionMethod.ItemAndDescendants);

            Content content = _contentRepository.Get(sourceID, SysazoContext.Current.Site.LanguageID);

            _cacheService.OnContentMoved(source, content, ancestors);
            // Return from the cache in order to get correct path.
            content = GetInternal(sourceID, SysazoContext.Current.Site.LanguageID, null);

            _pluginService.Execute(Hook.OnContentMoved, source, content);

            return content;
        }

        public Content MoveToRoot(int sourceID, int siteID)
        {
            Content source = GetInternal(sourceID, SysazoContext.Current.Site.LanguageID, null);

            if (source == null)
            {
                throw new InvalidOperationException("The item to move does not exist.");
            }

            Site destination = _siteService.GetAllInternal().FirstOrDefault(x => x.ID == siteID);

            if (destination == null)
            {
                throw new InvalidOperationException("The destination site does not exist.");
            }

            CheckDeletePermission(source);

            if (!_permissionService.HasPermission(EntityType.Site, siteID, AccessMask.Create))
            {
                throw new PermissionException(EntityType.Site, siteID, AccessMask.Create);
            }

            _pluginService.Execute(Hook.OnContentMove, source, null);

            List<Content> ancestors = GetAncestorsInternal(source.ID, source.LanguageID);

            if (source.Site.ID != siteID)
            {
                MoveToRootInternal(source, siteID);
            }
            else
            {
                _contentRepository.Move(sourceID, null);
            }

            Content content = _contentRepository.Get(sourceID, destination.LanguageID);

            _cacheService.OnContentMoved(source, content, ancestors);
            // Return from the cache in order to get correct path.
            content = GetInternal(sourceID, destination.LanguageID, null);

            _pluginService.Execute(Hook.OnContentMoved, source, content);

            return content;
        }

        internal void MoveToRootInternal(Content source, int siteID)
        {
            List<Site> sourceLanguages = _siteService.GetLanguagesInternal(source.Site.ID);
            List<Site> destinationLanguages = _siteService.GetLanguagesInternal(siteID);

            // Make sure that all the site languages exist in the new site if moving between sites with different languages.
            if (sourceLanguages.Count != 1 || destinationLanguages.Count != 1)
            {
                List<string> missingLanguages = new List<string>();

                foreach (Site language in sourceLanguages)
                {
                    if (!destinationLanguages.Exists(x => x.LanguageCode == language.LanguageCode))
                    {
                        missingLanguages.Add(language.LanguageCode);
                    }
                }

                if (!missingLanguages.IsNullOrEmpty())
                {
                    throw new InvalidOperationException("The destination site is missing the following languages: " + missingLanguages.Join<string>(", ", x => x));
                }
            }

            using (TransactionScope scope = new TransactionScope())
            {
                List<Content> tree = GetDescendantsInternal(source.ID, source.LanguageID, null, null);
                // The root goes first so it is moved before its descendants.
                tree.Insert(0, source); // Insert root item as first child in the collection.
                
                foreach (var content in tree)
                {
                    foreach (var translation in GetTranslationsInternal(content.ID))
                    {
                        // Tags and aliases are detached before the move and reattached afterwards
                        // to the moved row in its new language.
                        IList<string> tags = _tagService.Get(translation);
                        _tagService.Set(translation, null);

                        List<string> aliases = GetAliases(translation.ID, translation.LanguageID);
                        SetAliases(translation.ID, translation.LanguageID, null);
                        
                        int destinationLanguage = 0;

                        // Support moving to site with different number of languages.
                        if (sourceLanguages.Count == 1 && destinationLanguages.Count == 1)
                        {
                            destinationLanguage = destinationLanguages[0].LanguageID;
                        }
                        else
                        {
                            destinationLanguage = destinationLanguages.SingleOrDefault(x => x.LanguageCode == translation.Site.LanguageCode).LanguageID;
                        }

                        // Make sure that slugs stay unique before moving content.
                        if (SlugExists(translation.Slug, destinationLanguage))
                        {
                            // Update the slug to make it unique before moving.
                            translation.Slug = GetIndexedSlug(translation.Slug, destinationLanguage, translation is Document);
                            _contentRepository.Update(translation);
                        }

                        _contentRepository.Move(translation.ID, translation.LanguageID, destinationLanguage);

                        Content moved = _contentRepository.Get(translation.ID, destinationLanguage);
                        _tagService.Set(moved, tags);

                        // Aliases that already exist as slugs in the target language are dropped
                        // instead of failing the move.
                        aliases = aliases.Where(x => !SlugExists(x, destinationLanguage)).ToList();
                        
                        SetAliases(moved.ID, moved.LanguageID, aliases);
                    }
                }

                scope.Complete();
            }
        }

        private string GetIndexedSlug(string slug, int languageID, bool file)
        {
            string slice = slug;
            string extension = String.Empty;

            // File always have an extension.
            file = file && slug.IndexOf('.') > 0;

            // Stem and extension are kept apart so the counter goes before the extension, e.g.
            // "name-3.ext" rather than "name.ext-3".
            if (file)
            {
                extension = slug.RightAfterLast(".");
                slice = slug.LeftBeforeLast(".");
            }

            slug = file ? slice + "." + extension : slice;
            int index = 1;

            // Candidates are tried in a fixed order: the slug itself, then suffixes 1 to 9, then
            // one random suffix from 10000 to 99998. If that is also taken, the next pass throws.
            // For a file "report.pdf" the candidates are "report-1.pdf", "report-2.pdf" and so on.
            // A candidate is rejected if it clashes with a directory or file under the application
            // directory, or with an existing slug in the language.
            while (Directory.Exists(SysazoContext.Current.ApplicationDirectory + slug) ||
                File.Exists(SysazoContext.Current.ApplicationDirectory + slug) ||
                SlugExists(slug, languageID))
            {
                // just in case validate that we don't have an infinite loop.
                // This hard coded value should never occur since unlimited recursion.
                if (index == 10)
                {
                    // Switch to something random.
                    index = new Random().Next(10000, 99999);
                    _log.DebugFormat("Trying random index: {0}, for slug: {1}", (index + 1), slug);
                }
                else if (index > 10)
                {
                    throw new Exception(String.Format("Could not generate unique slug: {0}.", slug));
                }

                if (file)
                {
                    slug = slice + "-" + index++ + "." + extension;
                }
                else
                {
                    slug = slice + "-" + index++;
                }
            }

            return slug;
        }

        /// <summary>
        /// Removes the content item with the specified id permanently from the database. This removes all language versions and versions of the content item.
        /// </summary>
        /// <param name="id">The id of the content item to be removed.</param>
        public void Remove(int id)
        {
            List<Content> content = new List<Content>();
            content.Add(GetInternal(id, SysazoContext.Current.Site.LanguageID, null));
            content.AddRange(GetDescendantsInternal(id, SysazoContext.Current.Site.LanguageID, null, null));

            content.ForEach(x =>
            {
                CheckDeletePermission(x);
            });

            content.ForEach(x =>
            {
                _pluginService.Execute(Hook.OnContentRemove, x);
            });

            // This removal is permanent. Blobs are only released after the rows are gone, so the
            // reference check sees the final state.
            _contentRepository.Remove(id);

            // Remove binary files.
            content.ForEach(x =>
            {
                RemoveBlob(x);
            });

            content.ForEach(x =>
            {
                _cacheService.OnContentRemoved(x);
            });

            content.ForEach(x =>
            {
                _pluginService.Execute(Hook.OnContentRemoved, x);
            });
        }

        /// <summary>
        /// Removes the content item with the specified id permanently removing all versions of the content item.
        /// </summary>
        /// <param name="id">The id of the content item to remove permanently.</param>
        public void Remove(int id, int languageID)
        {
            Content content = GetInternal(id, languageID, null);
            
            CheckDeletePermission(content);

            _contentRepository.RemoveTranslation(id, languageID);

            // Remove binary file.
            RemoveBlob(content);

            _cacheService.OnContentRemoved(content);
        }

        /// <summary>
        /// Removes the version with the specified version id.
        /// </summary>
        /// <param name="id">The id of the content item to remove version for.</param>
        /// <param name="languageID">The language of the content item.</param>
        /// <param name="version">The version to remove.</param>
        public void Remove(int id, int languageID, int version)
        {
            Content content = GetInternal(id, languageID, version);
            
            CheckDeletePermission(content);

            _contentRepository.RemoveVersion(id, languageID, version);

            // Remove binary file if no reference to it exists.
            RemoveBlob(content);
        }

        private void RemoveBlob(Content removed)
        {
            if (removed != null && removed is Document)
            {
                Document document = removed as Document;

                // Versions and copies can carry the same BlobID, so the blob is only deleted when
                // no other row still refers to it. A null or non-document item is ignored.
                if (_contentRepository.IsOnlyReference(document.BlobID, document.ID, document.LanguageID, document.Version))
                {
                    _blobService.Remove(document.BlobID);
                }
            }
        }

        /// <summary>
        /// Restores the content item with the specified id.
        /// </summary>
        public void Restore(int id)
        {
            List<Content> content = new List<Content>();
            content.Add(GetInternal(id, SysazoContext.Current.Site.LanguageID, null));
            content.AddRange(GetDescendantsInternal(id, SysazoContext.Current.Site.LanguageID, null, null));

            content.ForEach(d =>
            {
                CheckDeletePermission(d);
            });

            content.ForEach(d =>
            {
                _pluginService.Execute(Hook.OnContentRestore, d);
            });

            _contentRepository.Restore(id);

            content.ForEach(d =>
            {
                _cacheService.OnContentRestored(d);
            });

            content.ForEach(d =>
            {
                _pluginService.Execute(Hook.OnContentRestored, d);
            });
        }

        /// <summary>
        /// Revert the content to the content with the specified id and version.
        /// </summary>
        /// <param name="id">The id of the content to revert to specified version.</param>
        /// <param name="languageID">The language id.</param>
        /// <param name="version">The version to revert the content to.</param>
        /// <returns>The current version of the specified content after reverting it.</returns>
        public Content Revert(int id, int languageID, int version)
        {
            Content content = GetInternal(id, languageID, null);
            Content originalVersion = GetInternal(id, languageID, version);

            // Make sure the item to revert to exists.
            if (originalVersion == null)
            {
                throw new ArgumentException("Could not find item to revert.");
            }

            CheckEditPermission(content);

            _pluginService.Execute(Hook.OnContentRevert, content, originalVersion);

            using (TransactionScope scope = new TransactionScope())
            {
                // The current item is kept as a new version, e.g. with versions 1 to 3 it becomes
                // version 4. The chosen version then has its version cleared and is written back
                // as the current item.
                content.Version = content.Versions.IsNullOrEmpty() ? 1 : content.Versions.Max(x => x.Version ?? 0) + 1;
                _contentRepository.Insert(content);

                originalVersion.Version = null;
                _contentRepository.Update(originalVersion);

                scope.Complete();
            }

            originalVersion = _contentRepository.Get(id, languageID);

            _cacheService.OnContentReverted(content, originalVersion);

            // Return from the cache in order to get correct user name for modified and create by.
            originalVersion = Get<Content>(id, languageID);

            _pluginService.Execute(Hook.OnContentReverted, content, originalVersion);

            return originalVersion;
        }

        public void SaveDraft(Content draft)
        {
            if (draft == null)
            {
                throw new ArgumentNullException("draft");
            }

            // Update within user save.
            draft.Modified = DateTime.UtcNow;
            draft.ModifiedByID = SysazoContext.Current.User.ID;
            Content original = GetDraftInternal(draft.ID, draft.LanguageID, SysazoContext.Current.User.ID);

            if (original == null)
            {
                if (!draft.IsTransient)
                {
                    // A draft of an item never saved (ID 0) is marked transient. A flag that is
                    // already set is kept.
                    draft.IsTransient = draft.ID == 0;
                }

                draft.IsDraft = true;

                Insert(draft);
            }
            else
            {
                // Keep transient from content.
                draft.IsTransient = original.IsTransient;

                Update(draft);
            }
        }

        /// <summary>
        /// Searches for content items.
        /// </summary>
        /// <param name="query">The query to use when searching for content.</param>
        /// <returns>An paged list representing an subset of content items matching the query.</returns>
        public PagedList<Content> Search(ContentQuery query)
        {
            if (query.MinDepth != null || query.MaxDepth != null)
            {
                if (query.MinDepth > query.MaxDepth && query.MinDepth != null && query.MaxDepth != null)
                {
                    throw new InvalidOperationException("MinDepth must be less than MaxDepth");
                }
            }

            query.CleanupSortItems(ContentColumn.Columns);

            // Apply search filters for preview mode.
            if (SysazoContext.Current.Preview.Mode == PreviewMode.PreviewSite)
            {
                if (SysazoContext.Current.Preview.AsAnonymous)
                {
                    query.UserID = UserService.AnonymousID;
                }

                query.SearchDate = SysazoContext.Current.Preview.Date ?? DateTime.UtcNow;
                query.SearchUnPublished = SysazoContext.Current.Preview.UnPublished;
            }

            _pluginService.Execute(Hook.OnContentSearch, query);

            Stopwatch watch = new Stopwatch();
            watch.Start();

            PagedList<Content> results = _contentRepository.Search(query);

            watch.Stop();

            // The timing covers only the repository call, not the plugins.
            query.ExecutionTime = watch.Elapsed;

            _pluginService.Execute(Hook.OnContentSearched, query, results);

            return results;
        }

        public PagedList<Content> Search(DraftQuery query)
        {
            query.CleanupSortItems(ContentColumn.Columns);

            Stopwatch watch = new Stopwatch();
            watch.Start();

            PagedList<Content> criterias = _contentRepository.Search(query);

            watch.Stop();

            query.ExecutionTime = watch.Elapsed;

            return criterias;
        }

        /// <summary>
        /// Gets the number of contents within a content section.
        /// </summary>
        /// <param name="section">The content section to query.</param>
        /// <returns>The number of contents within the content section.</returns>
        public int GetCount(ContentSection section)
        {
            ContentQuery query = new ContentQuery
            {
                LanguageID = null,
                ContentSection = section,
                AccessMask = null,
                SearchLocked = null,
                SearchNonSearchable = null,
                SearchUnPublished = null,
                CountOnly = true
            };

            _contentRepository.Search(query);

            // The repository writes the total into query.Count, and a missing count reads as 0.
            return query.Count ?? 0;
        }

        /// <summary>
        /// Sets the specified aliases associated with the content.
        /// </summary>
        /// <param name="contentID">The content to apply the aliases to.</param>
        /// <param name="aliases">The aliases to associate with the content. Specify an empty collection to remove any existing aliases.</param>
        /// <exception cref="ValidationException">One of the aliases is invalid or already used by another content item.</exception>
        public void SetAliases(int contentID, int languageID, IList<string> aliases)
        {
            Content content = GetInternal(contentID, languageID, null);

            // A missing item, or one found only in another language, is silently ignored.
            if (content == null || content.LanguageID != languageID)
            {
                return;
            }

            List<string> current = GetAliases(contentID, languageID);
            // null clears all aliases, and duplicates are collapsed before comparing.
            List<string> updated = aliases == null ? new List<string>() : aliases.Distinct().ToList();

            // Skip update if aliases are not changed.
            if (_tagService.AreEquivalent(current, updated)) return;

            CheckEditPermission(content);

            List<ValidationError> errors = new List<ValidationError>();

            foreach (string alias in updated)
            {
                // An alias is one or more segments joined by single slashes, made of letters,
                // digits and a set of URL punctuation. For example, "a/b" passes, while "/a", "a/"
                // and "a//b" fail.
                if (!Regex.IsMatch(alias, "^([a-zA-Z0-9-_\\.!~\\*'\\(\\);:@&=\\+\\$,]+(/[a-zA-Z0-9-_\\.!~\\*'\\(\\);:@&=\\+\\$,]+)*)$"))
                {
                    errors.Add(new ValidationError("aliases", String.Format(Resources.Validation_Alias, alias)));
                }

                int? existing = GetID(alias, languageID);

                // An alias may not point at another item, nor repeat the item's own slug.
                if ((existing != null && existing.Value != content.ID) || content.Slug == alias)
                {
                    errors.Add(new ValidationError("aliases", String.Format(Resources.Validation_AliasIsNotUnique, alias)));
                }
            }

            // All invalid aliases are reported together rather than stopping at the first.
            if (errors.Count > 0)
            {
                throw new ValidationException(errors);
            }

            _contentRepository.SetAliases(contentID, languageID, updated);

            _cacheService.OnAliasSet(content, current, updated);
        }

        /// <summary>
        /// Sets which language of the item that is published.
        /// </summary>
        /// <param name="id">Id of the item to change publish status.</param>
        /// <param name="languageID">Language of the item to change publish status for.</param>
        /// <param name="published">Published yes or no.</param>
        /// <param name="publishedFrom">Date to publish from.</param>
        /// <param name="publishedTo">Date to publish until.</param>
        /// <param name="method">The recursion method.</param>
        public void SetVisibility(int id, int? languageID, bool published, DateTime? publishedFrom, DateTime? publishedTo, RecursionMethod method)
        {
            List<Content> content = new List<Content>();

            if (method == RecursionMethod.ItemOnly || method == RecursionMethod.ItemAndDescendants)
            {
                Content parent = GetInternal(id, languageID ?? SysazoContext.Current.Site.LanguageID, null);

                if (parent != null)
                {
                    // With a language given, the item itself is included only if it exists in that
                    // language.
                    if (languageID == null || parent.LanguageID == languageID) content.Add(parent);
                }
            }

            if (method == RecursionMethod.DescendantsOnly || method == RecursionMethod.ItemAndDescendants)
            {
                List<Content> descendants = GetDescendantsInternal(id, languageID ?? SysazoContext.Current.Site.LanguageID, null, null);

                if (languageID != null)
                {
                    content.AddRange(descendants.Where(x => x.LanguageID == languageID));
                }
                else
                {
                    content.AddRange(descendants);
                }
            }

            // Validate permission for all content items.
            content.ForEach(x => { CheckEditPermission(x); });

            using (TransactionScope scope = new TransactionScope())
            {
                foreach (Content item in content)
                {
                    item.IsPublished = published;
                    item.PublishedFrom = publishedFrom;
                    item.PublishedTo = publishedTo;

                    _contentRepository.Update(item);

                    _cacheService.OnContentUpdated(item, item);
                }

                scope.Complete();
            }
        }

        /// <summary>
        /// Sorts the content using the specified order.
        /// </summary>
        /// <returns>A content collection sorted in the specified order.</returns>
        internal List<Content> Sort(IEnumerable<Content> source, SortItem sort, bool recursive)
        {
            // Column and direction are compared case-sensitively. Any direction other than "DESC"
            // sorts ascending, and any column not listed falls through to the weight sort.
            if (sort.Column == "Created")
            {
                if (sort.Direction == "DESC")
                {
                    source = source.OrderByDescending(i => i.Created);
                }
                else
                {
                    source = source.OrderBy(i => i.Created);
                }
            }
            else if (sort.Column == "ShortTitle")
            {
                if (sort.Direction == "DESC")
                {
                    source = source.OrderByDescending(i => i.ShortTitle ?? i.Title);
                }
                else
                {
                    source = source.OrderBy(i => i.ShortTitle ?? i.Title);
                }
            }
            else if (sort.Column == "Modified")
            {
                if (sort.Direction == "DESC")
                {
                    source = source.OrderByDescending(i => i.Modified);
                }
                else
                {
                    source = source.OrderBy(i => i.Modified);
                }
            }
            else if (sort.Column == "Title")
            {
                if (sort.Direction == "DESC")
                {
                    source = source.OrderByDescending(i => i.Title);
                }
                else
                {
                    source = source.OrderBy(i => i.Title);
                }
            }
            else
            {
                // Nulls last when sorting using "Weight".
                if (sort.Direction == "DESC")
                {
                    // The same key is used in descending order, so here the unweighted items sort
                    // ahead of weights below 32767.
                    source = source.OrderByDescending(i => i.Weight == null? i.ID + Int16.MaxValue: i.Weight.Value);
                }
                else
                {
                    // Items without a weight get a key of their ID plus 32767. In ascending order
                    // they come after every weight below 32767 and are ordered by ID among
                    // themselves. For example, ID 5 with no weight sorts as 32772, after weight
                    // 100.
                    source = source.OrderBy(i => i.Weight == null? i.ID + Int16.MaxValue: i.Weight.Value);
                }
            }

            // Sort the children according to their own sort order.
            if (recursive)
            {
                // Each level is sorted by its own parent's OrderBy rather than the top-level
                // order, so a subtree can use a different order from the one above it.
                foreach (Content content in source)
                {
                    if (!content.ChildrenInternal.IsNullOrEmpty())
                    {
                        content.ChildrenInternal = Sort(content.ChildrenInternal, content.OrderBy, recursive);
                    }
                }
            }

            return source.ToList();
        }

        public Content Discard(int id, int languageID)
        {
            return Discard(id, languageID, SysazoContext.Current.User.ID);
        }

        /// <summary>
        /// Releases the lock associated with the current user on the content item with the specified id and retrieves the locked item.
        /// </summary>
        /// <param name="id">The id of the content item to unlock.</param>
        /// <returns>The unlocked content item.</returns>
        public Content Discard(int id, int languageID, int userID)
        {
            Content content = GetInternal(id, languageID, null);

            CheckEditPermission(content);

            using (TransactionScope scope = new TransactionScope())
            {
                // The user's draft is removed and any lock on the item is cleared, in one
                // transaction.
                _contentRepository.RemoveDraft(id, languageID, userID);

                if (content.IsLocked)
                {
                    content.Locked = null;
                    content.LockedByID = null;

                    _contentRepository.Update(content);
                }

                scope.Complete();
            }

            _cacheService.OnContentUpdated(content, content);

            // Return from the cache in order to get correct user name for lock.
            return Get<Content>(id, languageID);
        }

        /// <summary>
        /// Releases the lock associated with the current user on the content item with the specified id and retrieves the unlocked item.
        /// </summary>
        /// <param name="id">The id of the content item to unlock.</param>
        /// <returns>The unlocked content item.</returns>
        public Content Unlock(int id, int languageID)
        {
            Content content = GetInternal(id, languageID, null);

            if (content == null || content.LanguageID != languageID)
            {
                throw new InvalidOperationException("The content item to unlock does not exist.");
            }

            // Skip unlock if it's already unlocked.
            if (!content.IsLocked)
            {
                return content;
            }

            CheckEditPermission(content);

            _pluginService.Execute(Hook.OnContentUnlock, content);

            content.Locked = null;
            content.LockedByID = null;

            _contentRepository.Update(content);
            _cacheService.OnContentUpdated(content, content);

            // Return from the cache in order to get correct user name for lock.
            Content unlockedContent = Get<Content>(id, languageID);

            _pluginService.Execute(Hook.OnContentUnlocked, unlockedContent);

            return unlockedContent;
        }

        public void Update(Content content)
        {
            Update(content, false);
        }

        public void Update(Content content, bool createVersion)
        {
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            //** The update is based on the object itself that needs to specify both a valid id and an language id. Version is not allowed.
            if (content.Version != null)
            {
                throw new InvalidOperationException("Cannot update a version.");
            }

            //** Get the original item to see what changes has been made..
            Content original = GetInternal(content.ID, content.LanguageID, null);

            //** Unable to find the original item.
            if (original == null)
            {
                throw new ArgumentException("Could not find the original content item to update.");
            }

            //** Validate permissions if locked.
            if (original.IsLocked && original.LockedByID != SysazoContext.Current.User.ID)
            {
                throw new InvalidOperationException(String.Format("The content item is locked by '{0}' and cannot be updated.", original.LockedBy.DisplayName));
            }

            //** ParentID cannot be same as ID
            if (content.ParentID == content.ID && content.ParentID != null)
            {
                throw new InvalidOperationException("ParentID cannot be same as ID.");
            }

            //** Validate the language id to see if site supports the specified language version.
            if (content.Site == null)
            {
                throw new InvalidOperationException(String.Format("The language [{0}] is not supported by the site.", content.LanguageID));
            }

            //** Validate permissions.
            CheckEditPermission(content);

            _pluginService.Execute(Hook.OnContentUpdate, original, content);

            //** Handle updating parent.
            if (content.ParentID != original.ParentID)
            {
                if (content.ParentID == null)
                {
                    MoveToRoot(content.ID, content.Site.ID);
                }
                else
                {
                    Move(content.ID, (int)content.ParentID);
                }
            }

            //** Coerced previous modified and current modified is the same. Recursion may occur therefore update with current time.
            content.Modified = original.Modified == content.Modified ? DateTime.UtcNow : content.Modified;
            content.ModifiedByID = original.ModifiedByID == content.ModifiedByID ? SysazoContext.Current.User.ID : content.ModifiedByID;

            ValidationRunner.Validate(content);

            // If it's a document we need to handle the inputstream.
            if (content is Document)
            {
                Document document = content as Document;

                // New file.
                if (document.Stream != null)
                {
                    Blob blob = new Blob
                    {
                        Name = document.Name
                    };

                    _blobService.Insert(blob, document.Stream);

                    document.BlobID = blob.ID;
                    document.BlobName = blob.Name;
                    document.Size = blob.Size;

                    _pluginService.Execute(Hook.OnBlobInserted, document);
                }
                else if (document.BlobID != ((Document)original).BlobID)
                {
                    Blob blob = _blobService.Get(document.BlobID);

                    if (blob == null)
                    {
                        throw new InvalidOperationException("Blob " + document.BlobID + " does not exist.");
                    }

                    document.BlobName = blob.Name;
                    document.Size = blob.Size;
                }
            }

            using (TransactionScope scope = new TransactionScope())
            {
                if (createVersion && !original.IsTransient)
                {
                    //** Create a new version by reusing the original values and setting version to newest.
                    original.Version = original.Versions.IsNullOrEmpty() ? 1 : original.Versions.Max(x => x.Version ?? 0) + 1;
                    _contentRepository.Insert(original);
                }

                _contentRepository.Update(content);

                // Tags are rewritten only when tagging is enabled and the tag set actually
                // changed.
                if (content.ContentType.IsTaggingEnabled && !_tagService.AreEquivalent(content.Tags, original.Tags))
                {
                    _tagService.Set(content, content.Tags);
                }

                scope.Complete();
            }

            _cacheService.OnContentUpdated(original, content);
            _pluginService.Execute(Hook.OnContentUpdated, original, content);
        }

        internal void Convert(int id, string contentTypeID)
        {
            Content content = GetInternal(id, SysazoContext.Current.Site.LanguageID, null);

            if (content == null)
            {
                throw new ArgumentException("Content item to convert does not exist", "id");
            }
            
            CheckEditPermission(content);
            
            ContentType toType = _contentTypeService.Get(contentTypeID);

            if (toType == null)
            {
                throw new ArgumentException("The specified content type does not exist.", "contentTypeID");
            }

            // Converting to the same type does nothing and notifies no one.
            if (content.ContentTypeID == toType.ID)
            {
                // Nothing to do.
                return;
            }

            _contentRepository.UpdateContentType(content.ID, contentTypeID);
            _cacheService.OnContentUpdated(content, content);
        }

        internal List<Content> Filter(IList<Content> list)
        {
            // This sequence is lazy. The per-item Filter check runs again when it is enumerated
            // below and again at ToList.
            IEnumerable<Content> filtered = list.Where(x => Filter(x) != null);

            foreach (Content entity in filtered)
            {
                if (!entity.ChildrenInternal.IsNullOrEmpty())
                {
                    // Children are pruned recursively, so a hidden item also disappears from
                    // inside a returned tree.
                    entity.ChildrenInternal = Filter(entity.ChildrenInternal);
                }
            }

            return filtered.ToList();
        }

        internal Content Filter(Content content)
        {
            return TryFilter(content) != FilterReason.None ? null : content;
        }

        internal FilterReason TryFilter(Content content)
        {
            // Check if content doesn't exist or is deleted with recycle bin enabled.
            // Invalid content is filtered independent of permission.
            if (content == null || content.IsDeleted)
            {
                return FilterReason.NotFound;
            }

            // Ignore check if requested document or folder is allowed to fallback.
            bool supportsLanguageFallback =
                (SysazoContext.Current.RequestLocation != RequestLocation.NotSpecified) ||
                (content is Document && (SysazoContext.Current.Site.FallbackMode & FallbackMode.LanguageBinary) == FallbackMode.LanguageBinary) ||
                (content is Folder && (SysazoContext.Current.Site.FallbackMode & FallbackMode.LanguageContainer) == FallbackMode.LanguageContainer) ||
                (SysazoContext.Current.Site.FallbackMode & FallbackMode.LanguageContent) == FallbackMode.LanguageContent;

            if (content.LanguageID != SysazoContext.Current.Site.LanguageID && !supportsLanguageFallback)
            {
                return FilterReason.NotTranslated;
            }

            // Site preview can move "now" to the preview date, so scheduled publish windows are
            // judged as of that date.
            DateTime utcNow = SysazoContext.Current.Preview.Mode != PreviewMode.PreviewSite ? DateTime.UtcNow :
                SysazoContext.Current.Preview.Date ?? DateTime.UtcNow;

            if (!IsPublished(content, utcNow))
            {
                // Previewing item, no need to publish filter.
                if (!((SysazoContext.Current.Preview.Mode == PreviewMode.Preview || SysazoContext.Current.Preview.Mode == PreviewMode.PreviewDraft)
                    && SysazoContext.Current.Preview.ID == content.ID))
                {
                    if (content.IsTransient)
                    {
                        // Always publish transient item to authenticated creator if filter mode is author.
                        if ((SysazoContext.Current.ContentFilter & ContentFilter.Transient) != ContentFilter.Transient ||
                            SysazoContext.Current.User.ID != content.CreatedByID)
                        {
                            return FilterReason.NotPublished;
                        }
                    }
                    else if ((SysazoContext.Current.ContentFilter & ContentFilter.Published) != ContentFilter.Published)
                    {
                        // Only filter content that are not transient.
                        if ((SysazoContext.Current.ContentFilter & ContentFilter.Author) != ContentFilter.Author ||
                            (!SysazoContext.Current.User.IsAdmin && SysazoContext.Current.User.ID != content.ModifiedByID))
                        {
                            if (SysazoContext.Current.Preview.Mode != PreviewMode.PreviewSite || !SysazoContext.Current.Preview.UnPublished)
                            {
                                return FilterReason.NotPublished;
                            }
                        }
                    }
                }
            }

            // Check permissions.
            if (SysazoContext.Current.Preview.Mode == PreviewMode.PreviewSite && SysazoContext.Current.Preview.AsAnonymous)
            {
                Permission permission = _permissionService.GetPermission(UserService.AnonymousID, EntityType.Content, content.ID);

                if (!_permissionService.HasPermission(AccessMask.Read, permission.AccessMask))
                {
                    return FilterReason.Unauthorized;
                }
            }
            else if (!_permissionService.HasPermission(AccessMask.Read, content.Permission))
            {
                return FilterReason.Unauthorized;
            }

            return FilterReason.None;
        }

        internal bool IsPublished(Content content, DateTime date)
        {
            // Both bounds are inclusive, and a draft is never published whatever its flags say.
            if (content.IsPublished && (content.PublishedFrom == null || content.PublishedFrom <= date) &&
                (content.PublishedTo == null || content.PublishedTo >= date) && !content.IsDraft)
            {
                return true;
            }

            return false;
        }

        internal MimeType GetMimeTypeMapping(string extension)
        {
            // The map is static and filled on first use, so it is shared by all instances. Later
            // changes to the stored mime types are not picked up while the process runs.
            if (_mimemap == null)
            {
                _mimemap = new Dictionary<string, MimeType>();
                List<MimeType> mimetypes = _mimeTypeRepository.Get();

                foreach (MimeType mimeType in mimetypes)
                {
                    // With duplicate extensions, the last entry read wins. Lookups use the default
                    // case-sensitive string comparison.
                    _mimemap[mimeType.Extension] = mimeType;
                }
            }

            MimeType ct = null;
            _mimemap.TryGetValue(extension, out ct);
            return ct;
        }

        public string GetMimeType(string extension)
        {
            MimeType mimeType = GetMimeTypeMapping(extension);

            // Unknown extensions fall back to the generic binary type.
            return mimeType != null ? mimeType.Type : "application/octet-stream";
        }

        public Document ResolveBinaryContent(string extension)
        {
            Document content = null;
            MimeType mimeType = GetMimeTypeMapping(extension);

            if (mimeType != null)
            {
                content = ServiceLocator.Get<Content>(mimeType.ContentTypeID) as Document;
            }

            // If there is no mapping, or the resolved instance is not a Document, a plain Document
            // is returned.
            if (content == null)
            {
                content = new Document();
            }

            return content;
        }
    }
}
