using System;
using System.ComponentModel.DataAnnotations;
using System.ServiceModel.Syndication;
using System.Web.Script.Serialization;

using Sysazo.Core.Helpers;
using Sysazo.Core.Services;

namespace Sysazo.Core.Model {
    /// <summary>
    /// A comment on a content
	/// </summary>
	/// <remarks>
	/// Comments are Feed-able, and can be anonymous. If you want this in the front-end, make 
	/// sure you have a template-item for this (or do it through webservices)
	/// </remarks>
    [Serializable]
	public class Comment : IFeedItem, IDeepCloneable {
		/// <summary>
		/// These lazily loaded references are not serialized, so after deserialization they start
		/// null and are loaded again through ServiceLocator on first access.
		/// </summary>
		[NonSerialized]
		private Content _content;
		[NonSerialized]
		private User _createdBy;
		[NonSerialized]
		private User _modifiedBy;

        public Comment()
        {
            Created = Modified = DateTime.UtcNow;
            // Requires SysazoContext.Current and its User to be set when a comment is built. Both
            // timestamps start equal in UTC, and new comments default to Approved.
            CreatedByID = ModifiedByID = SysazoContext.Current.User.ID;
            Status = CommentStatus.Approved;
        }

        #region Properties

        public int ID { get; internal set; }

        /// <summary>
        /// A reference to a parent post
        /// </summary>
        public int? ParentID { get; set; }

        /// <summary>
        /// The reference to the content
        /// </summary>
        public int ContentID { get; set; }

        /// <summary>
        /// The language id of the content
        /// </summary>
        public int LanguageID { get; set; }

        /// <summary>
        /// The content the comment is referring to
        /// </summary>
        [ScriptIgnore]
        public Content Content {
			// The first non-null result is cached. Changing ContentID or LanguageID afterwards
			// does not reload it, and a null lookup is retried on every access.
			get { return _content ?? (_content = ServiceLocator.Get<ContentService>().Get<Content>(ContentID, LanguageID)); }
			internal set { this._content = value; }
		}

        /// <summary>
        /// A title for the comment
        /// </summary>
        [StringLength(255)]
		public string Title { get; set; }

        /// <summary>
        /// The textual body of the comment
        /// </summary>
        [Required]
		public string Body { get; set; }

        /// <summary>
        /// When the comment was created
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// The user that created the comment
        /// </summary>
        [ScriptIgnore]
        public User CreatedBy {
			get { return _createdBy ?? (_createdBy = ServiceLocator.Get<UserService>().Get(CreatedByID)); }
			internal set { this._createdBy = value; }
		}

        /// <summary>
        /// The id of the user that created the comment
        /// </summary>
        public int CreatedByID { get; set; }

        /// <summary>
        /// The name of the commenter, if the creator is user this will be the user's given name
        /// </summary>
        [StringLength(255)]
        public string Name { get; set; }

        /// <summary>
        /// The emailaddress of the commenter, if the creator is user this might be null.
        /// </summary>
        [StringLength(255)]
        [RegularExpression("^(?i:(?<local>(?!\\.)(\"([^\"\\r\\\\]|\\\\[\"\\r\\\\])*\"|([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\\.)\\.)*)(?<!\\.))@(?<domain>(?:[a-z0-9][-a-z0-9]{0,61}[a-z0-9])|(?:[a-z0-9]\\.|[a-z0-9][-a-z0-9]{0,61}[a-z0-9]\\.)*(?:aero|arpa|asia|biz|cat|com|coop|edu|gov|info|int|jobs|mil|mobi|museum|name|net|org|pro|tel|travel|[a-z][a-z])))$")]
        public string Email { get; set; }

        /// <summary>
        /// An url for the commenter, might contain the users url
        /// </summary>
        [StringLength(255)]
        [RegularExpression("^(?i:((https?|ftp)://|(www|ftp)\\.)[\\w]+(.[\\w]+)([\\w\\-\\.,@?^=%&amp;:/~\\+#]*[\\w\\-\\@?^=%&amp;/~\\+#]))$")]
        public string Url { get; set; }

        /// <summary>
        /// What status the content has
        /// </summary>
        public CommentStatus Status { get; set; }

        /// <summary>
        /// When it was modified
        /// </summary>
        public DateTime Modified { get; set; }

        /// <summary>
        /// The user that modified this comment
        /// </summary>
        [ScriptIgnore]
        public User ModifiedBy
        {
			// There is no setter. Once loaded, this stays cached even if ModifiedByID changes
			// later.
			get { return _modifiedBy ?? (_modifiedBy = ServiceLocator.Get<UserService>().Get(ModifiedByID)); }
        }

        /// <summary>
        /// The id of the User that modified this
        /// </summary>
        public int ModifiedByID { get; set; }

        #endregion

        #region IFeedable Members

        public SyndicationItem AutoFeedItem(bool showFull)
        {
            // The title falls back to the creator's name only when Name is null, so an empty Name
            // is used as it is. Reading Content and CreatedBy here may hit the services. The body
            // goes through HtmlSafe before Linkify, so links are added to the already processed
            // text.
            var item = new SyndicationItem
            {
                Title = new TextSyndicationContent((Name ?? CreatedBy.Name) + " : \"" + Content.Title + "\""),
				Content = new TextSyndicationContent(HtmlHelper.Linkify(HtmlHelper.HtmlSafe(Body, true), "nofollow"), TextSyndicationContentKind.Html)
            };
            return item;
        }

        #endregion

		#region IDeepCloneable Members

		public object DeepClone() {
			// The copy shares strings and values with the source; only the lazy references are
			// dropped below.
			var clone = (Comment)MemberwiseClone();

			// Null values that exists as objects in the content-item that would be attached
			// to the datacontext. This is a way to "detach" the object from the datacontext
			// and to load it at a later point (lazy). This relies on that things have not 
			// been disposed in the current datacontext.
			clone._content = null;
			clone._createdBy = null;
			clone._modifiedBy = null;
			return clone;
		}

		#endregion
	}
}
