using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Text;
using System.Web.Script.Serialization;
using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Core.Properties;
using Sysazo.Core.Search;
using Sysazo.Core.Security;
using Sysazo.Core.Services;
using Sysazo.Core.Validation;

namespace Sysazo.Core.Model
{
    /// <summary>
    /// A content item in one language (a Translation row), a draft of it or one of its versions.
    /// Values ending in "Internal" are the item's own settings; the public ones fall back to the content type.
    /// The [Persisted] properties of subclasses are stored as the ContentData XML.
    /// </summary>
    [Serializable]
    public class Content : IPersistable, IFeedItem, IValidate
    {
        [NonSerialized]
        private IList<string> _tags;

        public Content()
        {
            ContentTypeID = GetType().FullName;
            Created = Modified = DateTime.UtcNow;
            CreatedByID = ModifiedByID = SysazoContext.Current.User.ID;
            LanguageIDInternal = SysazoContext.Current.Site?.LanguageID ?? 0;
            IsPublished = true;
            AllowedChildrenInternal = new List<string>();
            MetaData = new PersistableDictionary();
        }

        #region Properties

        public int ID { get; set; }

        public int? ParentID { get; set; }

        public string ContentTypeID { get; set; }

        [ScriptIgnore]
        public ContentType ContentType
        {
            get { return ServiceLocator.Get<ContentTypeService>().Get(ContentTypeID); }
        }

        public int LanguageID
        {
            get { return LanguageIDInternal; }
            set { LanguageIDInternal = value; }
        }

        internal int LanguageIDInternal { get; set; }

        /// <summary>
        /// The site language of the item.
        /// </summary>
        [ScriptIgnore]
        public Site Site
        {
            get { return ServiceLocator.Get<SiteService>().GetInternal(LanguageID); }
        }

        /// <summary>
        /// Null for the published item; the number of an older version otherwise.
        /// </summary>
        public int? Version { get; set; }

        public bool IsDraft { get; set; }

        /// <summary>
        /// True while a new item has only been saved as a draft.
        /// </summary>
        public bool IsTransient { get; set; }

        [Required]
        public string Slug { get; set; }

        [Required]
        [Render(Name = "Content_Title_Name", ResourceType = typeof(Resources))]
        public virtual string Title { get; set; }

        // an empty menu title is none: the title stands in for it
        private string _shortTitle;
        public string ShortTitle
        {
            get { return _shortTitle; }
            set { _shortTitle = String.IsNullOrEmpty(value) ? null : value; }
        }

        public string Teaser
        {
            get { return TeaserInternal; }
        }

        internal string TeaserInternal { get; set; }

        public string Template { get; set; }

        public short? Weight { get; set; }

        public SortItem OrderBy
        {
            get { return OrderByInternal ?? ContentType.OrderBy; }
        }

        internal SortItem OrderByInternal { get; set; }

        public Commenting Commenting
        {
            get { return CommentingInternal ?? ContentType.Commenting; }
        }

        internal Commenting? CommentingInternal { get; set; }

        public DisplayInMenu DisplayInMenu
        {
            get { return DisplayInMenuInternal ?? ContentType.DisplayInMenu; }
        }

        internal DisplayInMenu? DisplayInMenuInternal { get; set; }

        internal bool? IsSearchableInternal { get; set; }

        /// <summary>
        /// The content types allowed as children: the item's own list or, when it has none, the content type's.
        /// </summary>
        public IList<string> AllowedChildren
        {
            get { return AllowedChildrenInternal.IsNullOrEmpty() ? ContentType.AllowedChildren : AllowedChildrenInternal; }
        }

        internal IList<string> AllowedChildrenInternal { get; set; }

        public bool IsPublished { get; set; }

        public DateTime? PublishedFrom { get; set; }

        public DateTime? PublishedTo { get; set; }

        public DateTime Created { get; set; }

        public int CreatedByID { get; set; }

        [ScriptIgnore]
        public User CreatedBy
        {
            get { return ServiceLocator.Get<UserService>().Get(CreatedByID); }
        }

        public DateTime Modified { get; set; }

        public int ModifiedByID { get; set; }

        [ScriptIgnore]
        public User ModifiedBy
        {
            get { return ServiceLocator.Get<UserService>().Get(ModifiedByID); }
        }

        public string ChangeDescription { get; set; }

        public DateTime? Deleted { get; set; }

        public int? DeletedByID { get; set; }

        [ScriptIgnore]
        public User DeletedBy
        {
            get { return DeletedByID == null ? null : ServiceLocator.Get<UserService>().Get(DeletedByID.Value); }
        }

        public bool IsDeleted
        {
            get { return Deleted != null; }
        }

        public DateTime? Locked { get; set; }

        public int? LockedByID { get; set; }

        [ScriptIgnore]
        public User LockedBy
        {
            get { return LockedByID == null ? null : ServiceLocator.Get<UserService>().Get(LockedByID.Value); }
        }

        public bool IsLocked
        {
            get { return Locked != null; }
        }

        public PersistableDictionary MetaData { get; set; }

        /// <summary>
        /// The tags of the item; loaded on first use unless set.
        /// </summary>
        public IList<string> Tags
        {
            get { return _tags ?? (_tags = ServiceLocator.Get<TagService>().Get(this)); }
            set { _tags = value; }
        }

        /// <summary>
        /// The access of the current user to the item.
        /// </summary>
        [ScriptIgnore]
        public AccessMask Permission
        {
            get { return ServiceLocator.Get<PermissionService>().GetPermission(EntityType.Content, ID).AccessMask; }
        }

        [ScriptIgnore]
        public Content Parent
        {
            get { return ParentInternal ?? (ParentID == null ? null : ServiceLocator.Get<ContentService>().Get(ParentID.Value, LanguageID)); }
        }

        /// <summary>
        /// Set when the item is part of a hierarchy built from a list.
        /// </summary>
        internal Content ParentInternal { get; set; }

        [ScriptIgnore]
        public IList<Content> Children
        {
            get { return ChildrenInternal ?? ServiceLocator.Get<ContentService>().GetChildren(ID, LanguageID); }
        }

        internal IList<Content> ChildrenInternal { get; set; }

        [ScriptIgnore]
        public IList<Content> Ancestors
        {
            get { return ServiceLocator.Get<ContentService>().GetAncestors(ID, LanguageID); }
        }

        [ScriptIgnore]
        public IList<Content> Versions
        {
            get { return ServiceLocator.Get<ContentService>().GetVersionsInternal(ID, LanguageID); }
        }

        [ScriptIgnore]
        public IList<Comment> Comments
        {
            get { return ServiceLocator.Get<CommentService>().GetByContent(ID, LanguageID, 0, int.MaxValue, null); }
        }

        [ScriptIgnore]
        public IList<string> Aliases
        {
            get { return ServiceLocator.Get<ContentService>().GetAliases(ID, LanguageID); }
        }

        public bool IsValid
        {
            get { return Validator.TryValidateObject(this, new ValidationContext(this, null, null), null, true) && AutoValidate().Count == 0; }
        }

        #endregion

        #region IPersistable Members

        /// <summary>
        /// Gets the [Persisted] property values as ContentData XML.
        /// </summary>
        public string ToXml()
        {
            var values = new PersistableDictionary();

            foreach (var value in PersistanceHelper.GetPersistedValues(this))
            {
                values[value.Name] = value.Value;
            }

            return values.ToXml();
        }

        void IPersistable.Load(PersistableDictionary values)
        {
            PersistanceHelper.SetPersistedValues(this, values.Select(x => new PersistedValue { Name = x.Key, Value = x.Value }));
        }

        #endregion

        /// <summary>
        /// Builds the text the item is found by in full-text searches: titles, teaser, tags and the text of its persisted fields.
        /// </summary>
        public virtual string AutoSearchText()
        {
            var text = new StringBuilder();
            var parts = new List<string> { Title, ShortTitle, TeaserInternal };

            if (_tags != null) parts.AddRange(_tags);
            parts.AddRange(PersistanceHelper.GetPersistedValues(this).Select(x => x.Value).OfType<string>());

            foreach (var part in parts.Where(x => !String.IsNullOrEmpty(x)))
            {
                text.AppendLine(HtmlHelper.StripHtml(part));
            }

            return text.ToString();
        }

        /// <summary>
        /// The item's own rules, checked by ValidationRunner after its data annotations; subclasses add theirs.
        /// </summary>
        public virtual List<ValidationError> AutoValidate()
        {
            return new List<ValidationError>();
        }

        public virtual SyndicationItem AutoFeedItem(bool showFull)
        {
            return new SyndicationItem
            {
                Title = new TextSyndicationContent(Title),
                Content = new TextSyndicationContent(HtmlHelper.HtmlSafe(TeaserInternal ?? String.Empty, true), TextSyndicationContentKind.Html)
            };
        }
    }
}
