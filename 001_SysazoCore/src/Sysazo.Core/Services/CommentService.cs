/*
 * Coordinates comment reads and writes between the comment repository, a cache service and plugin
 * hooks. Insert, Remove and Update follow a fixed order: before-hook, validation where present,
 * repository call, cache notification, after-hook. Because the before-hook runs ahead of
 * validation, any change a plugin makes to the comment is validated too. The comments for one
 * content item and language are loaded in full through the cache and paged in memory. Search
 * applies the anonymous-user restrictions and records how long the repository call took.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sysazo.Core.Model;
using Sysazo.Core.Collections;
using System.Diagnostics;
using Sysazo.Core.Search;
using Sysazo.Core.Repositories;
using Sysazo.Core.Plugins;
using Sysazo.Core.Security;
using Sysazo.Core.Validation;

namespace Sysazo.Core.Services
{
    public class CommentService
    {
        private readonly CacheService _cacheService;
        private readonly ICommentRepository _commentRepository;
        private readonly PluginService _pluginService;
        private readonly ContentService _contentService;

        public CommentService(CacheService cacheService, PluginService pluginService, ContentService contentService,
            ICommentRepository commentRepository)
        {
            _cacheService = cacheService;
            _pluginService = pluginService;
            _contentService = contentService;
            _commentRepository = commentRepository;
        }

        public Comment Get(Int32 id)
        {
            return _commentRepository.Get(id);
        }

        /// <summary>
        /// Clearing language, content and access mask and asking only for a count gives the total
        /// over all comments, subject to the anonymous restrictions in Search. An unset Count is
        /// returned as 0.
        /// </summary>
        public Int32 GetCount()
        {
            CommentQuery query = new CommentQuery();
            query.LanguageID = null;
            query.ContentID = null;
            query.CountOnly = true;
            query.AccessMask = null;
            Search(query);
            return query.Count ?? 0;
        }

        /// <summary>
        /// Adds up the counts of every translation of the content. Each call loads or reuses that
        /// translation's cached list. Page size 1 keeps the copied page small, while the total
        /// still comes from the full list.
        /// </summary>
        public Int32 GetCount(Int32 contentID)
        {
            Int32 count = 0;
            foreach (Content translation in _contentService.GetTranslations(contentID))
            {
                PagedList<Comment> comments = GetByContent(translation.ID, translation.LanguageID, 0, 1, null);
                count += comments.TotalItemCount;
            }
            return count;
        }

        /// <summary>
        /// With pageSize 0 no page is cut, so the returned list holds every depth-0 comment for the
        /// content and language.
        /// </summary>
        public Int32 GetCount(Int32 contentID, Int32 languageID)
        {
            return GetByContent(contentID, languageID, 0, 0, null).Count;
        }

        /// <summary>
        /// On a cache miss, loads every depth-0 comment, deleted or not (SearchDeleted is null),
        /// ordered by Created, and hands the list to the cache. All paging afterwards happens in
        /// memory on that list.
        /// </summary>
        public PagedList<Comment> GetByContent(Int32 contentID, Int32 languageID, Int32 pageIndex, Int32 pageSize, Int32? totalItemCount)
        {
            IList<Comment> comments = _cacheService.OnCommentsLoad(contentID, languageID);
            if (comments == null)
            {
                CommentQuery query = new CommentQuery();
                query.LanguageID = languageID;
                query.ContentID = contentID;
                query.MinDepth = 0;
                query.MaxDepth = 0;
                query.SearchDeleted = null;
                query.OrderBy.Add(new SortItem("Created"));
                comments = _commentRepository.Search(query);
                _cacheService.OnCommentsLoaded(contentID, languageID, comments);
            }
            Int32 count = comments.Count; // Do not use Count() extension as it will execute query multiple times
            if (pageSize > 0)
            {
                // pageIndex 2 and pageSize 10 skip 20 comments and take 10. The count passed on
                // stays that of the full list.
                comments = comments.Skip(pageIndex * pageSize).Take(pageSize).ToList();
            }
            return new PagedList<Comment>(comments, pageIndex, pageSize, count);
        }

        public void Insert(Comment comment)
        {
            _pluginService.Execute(Hook.OnCommentInsert, comment);
            ValidationRunner.Validate(comment);
            _commentRepository.Insert(comment);
            _cacheService.OnCommentInserted(comment);
            _pluginService.Execute(Hook.OnCommentInserted, comment);
        }

        /// <summary>
        /// The comment is fetched before deletion so the hooks and the cache receive the object and
        /// not just its ID.
        /// </summary>
        public void Remove(Int32 id)
        {
            Comment comment = Get(id);
            _pluginService.Execute(Hook.OnCommentRemove, comment);
            _commentRepository.Remove(id);
            _cacheService.OnCommentRemoved(comment);
            _pluginService.Execute(Hook.OnCommentRemoved, comment);
        }

        /// <summary>
        /// Throws only when both depths are set and MinDepth is greater; equal depths and a single
        /// bound are accepted.
        /// </summary>
        public PagedList<Comment> Search(CommentQuery query)
        {
            if (query.MinDepth != null || query.MaxDepth != null)
            {
                if (query.MinDepth > query.MaxDepth && query.MinDepth != null && query.MaxDepth != null)
                    throw new InvalidOperationException("MinDepth must be less than MaxDepth");
            }
            query.CleanupSortItems(CommentColumn.Columns);
            if (!SysazoContext.Current.User.Identity.IsAuthenticated)
            {
                // Anonymous users will never have Unpublish permission, no matter what Role assignments say
                query.UserID = UserService.AnonymousID;
                query.AccessMask = AccessMask.Read;
            }
            // ExecutionTime covers only the repository call, not the checks above.
            Stopwatch timer = new Stopwatch();
            timer.Start();
            PagedList<Comment> comments = _commentRepository.Search(query);
            timer.Stop();
            query.ExecutionTime = timer.Elapsed;
            return comments;
        }

        public void Update(Comment comment)
        {
            Comment original = Get(comment.ID);
            _pluginService.Execute(Hook.OnCommentUpdate, original, comment);
            // A Modified value the caller left equal to the stored one is stamped with the current
            // UTC time, and one the caller changed is kept. ModifiedByID works the same way with
            // the current user's ID.
            comment.Modified = original.Modified == comment.Modified ? DateTime.UtcNow : comment.Modified;
            comment.ModifiedByID = original.ModifiedByID == comment.ModifiedByID ? SysazoContext.Current.User.ID : comment.ModifiedByID;
            ValidationRunner.Validate(comment);
            _commentRepository.Update(comment);
            _cacheService.OnCommentUpdated(comment);
            _pluginService.Execute(Hook.OnCommentUpdated, original, comment);
        }
    }
}
