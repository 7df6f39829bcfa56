using System;
using System.Collections.Generic;
using Sysazo.Core.Model;
using Sysazo.Core.Security;
using Sysazo.Core.Services;

namespace Sysazo.Core.Search
{
    /// <summary>
    /// A content search. By default: the current site language (with fallback), what the current user may read,
    /// published, searchable and not deleted.
    /// </summary>
    public class ContentQuery : Query
    {
        public ContentQuery()
        {
            ContentTypes = new List<string>();
            Tags = new List<string>();
            LanguageID = SysazoContext.Current.Site.LanguageID;
            UserID = SysazoContext.Current.User.ID;
            AccessMask = Security.AccessMask.Read;
            SearchDate = DateTime.UtcNow;
            SearchDeleted = false;
            SearchNonSearchable = false;
            SearchUnPublished = false;
        }

        #region Tree

        /// <summary>
        /// The item whose subtree is searched (null: the roots), with the depths relative to it.
        /// </summary>
        public int? ParentID { get; set; }

        public int? MinDepth { get; set; }

        public int? MaxDepth { get; set; }

        #endregion

        #region Language

        /// <summary>
        /// The language searched (null: all languages).
        /// </summary>
        public int? LanguageID { get; set; }

        public LanguageMode LanguageMode { get; set; }

        /// <summary>
        /// The site language of <see cref="LanguageID"/>.
        /// </summary>
        public Site Site
        {
            get { return LanguageID == null ? null : ServiceLocator.Get<SiteService>().GetInternal(LanguageID.Value); }
        }

        #endregion

        #region Filters

        public string Text { get; set; }

        /// <summary>
        /// Also searches the text of the files.
        /// </summary>
        public bool SearchInFiles { get; set; }

        public IList<string> ContentTypes { get; private set; }

        public ContentTypeMode ContentTypeMode { get; set; }

        /// <summary>
        /// Searches the content not of the <see cref="ContentTypes"/>.
        /// </summary>
        public bool InvertContentTypes { get; set; }

        public ContentSection? ContentSection { get; set; }

        public DisplayInMenu? DisplayInMenu { get; set; }

        /// <summary>
        /// Searches the content not shown in the <see cref="DisplayInMenu"/> places.
        /// </summary>
        public bool InvertDisplayInMenu { get; set; }

        public IList<string> Tags { get; set; }

        public TagFilterMode TagFilterMode { get; set; }

        public int? CreatedByID { get; set; }

        public int? LockedByID { get; set; }

        /// <summary>
        /// Created from this date on.
        /// </summary>
        public DateTime? FromDate { get; set; }

        /// <summary>
        /// Created up to this date.
        /// </summary>
        public DateTime? ToDate { get; set; }

        /// <summary>
        /// A value the content's metadata must have.
        /// </summary>
        public PersistedValue MetaDataValue { get; set; }

        /// <summary>
        /// A value one of the content's persisted properties must have.
        /// </summary>
        public PersistedValue PropertyValue { get; set; }

        #endregion

        #region Status

        /// <summary>
        /// true: only deleted content, false: only content not deleted, null: both. The same for the other Search* filters.
        /// </summary>
        public bool? SearchDeleted { get; set; }

        public bool? SearchLocked { get; set; }

        public bool? SearchNonSearchable { get; set; }

        /// <summary>
        /// true: only unpublished content; false: only content published at <see cref="SearchDate"/>.
        /// </summary>
        public bool? SearchUnPublished { get; set; }

        public DateTime SearchDate { get; set; }

        /// <summary>
        /// Also searches the new (transient) content that has not been published yet.
        /// </summary>
        public bool SearchTransient { get; set; }

        #endregion

        #region Access

        /// <summary>
        /// The rights the user must have on the content (null: no check).
        /// </summary>
        public AccessMask? AccessMask { get; set; }

        public int UserID { get; set; }

        #endregion
    }
}
