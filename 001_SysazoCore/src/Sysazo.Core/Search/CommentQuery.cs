using System.Collections.Generic;
using Sysazo.Core.Model;
using Sysazo.Core.Security;
using Sysazo.Core.Services;

namespace Sysazo.Core.Search
{
    /// <summary>
    /// A comment search. By default: the current site language, comments on content the current user may read
    /// that is not deleted.
    /// </summary>
    public class CommentQuery : Query
    {
        public CommentQuery()
        {
            ContentTypes = new List<ContentType>();
            LanguageID = SysazoContext.Current.Site.LanguageID;
            UserID = SysazoContext.Current.User.ID;
            AccessMask = Security.AccessMask.Read;
            SearchDeleted = false;
        }

        /// <summary>
        /// The content whose comments are searched (null: the roots), with the depths of its subtree relative to it.
        /// </summary>
        public int? ContentID { get; set; }

        public int? MinDepth { get; set; }

        public int? MaxDepth { get; set; }

        /// <summary>
        /// The language searched (null: all languages).
        /// </summary>
        public int? LanguageID { get; set; }

        /// <summary>
        /// Searches every language of the site of <see cref="LanguageID"/>.
        /// </summary>
        public bool SearchAllTranslations { get; set; }

        public Site Site
        {
            get { return LanguageID == null ? null : ServiceLocator.Get<SiteService>().GetInternal(LanguageID.Value); }
        }

        public string Text { get; set; }

        public IList<ContentType> ContentTypes { get; private set; }

        public CommentStatus? CommentStatus { get; set; }

        public int? CreatedByID { get; set; }

        /// <summary>
        /// true: only comments on deleted content, false: only on content not deleted, null: both.
        /// </summary>
        public bool? SearchDeleted { get; set; }

        /// <summary>
        /// The rights the user must have on the commented content (null: no check).
        /// </summary>
        public AccessMask? AccessMask { get; set; }

        public int UserID { get; set; }
    }
}
