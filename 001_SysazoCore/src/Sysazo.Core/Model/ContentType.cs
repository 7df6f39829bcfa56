using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Web.Script.Serialization;

using Sysazo.Core.Helpers;
using Sysazo.Core.Search;
using Sysazo.Core.Services;

namespace Sysazo.Core.Model {
    /// <summary>
    /// The ContentType holds information about a content-node and xsl file that should
    /// be used to display this content-node.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{ID}")]
    public class ContentType : Extension {
		/// <summary>
		/// These are caches rebuilt on demand; they are not serialized and are reset on clone.
		/// </summary>
		[NonSerialized]
		private Type _type;
		[NonSerialized]
		private IList<ContentType> _children;
		[NonSerialized]
		private ContentType _parent;

        /// <summary>
        /// A new instance sorts children by Weight ascending and has an empty, non-null
        /// AllowedChildren list.
        /// </summary>
        public ContentType() {
            OrderBy = new SortItem("Weight", "ASC");
            AllowedChildren = new List<string>();
        }

        public Commenting Commenting { get; set; }

        /// <summary>
        /// Should this content be displayed in menus?
        /// </summary>
        public DisplayInMenu DisplayInMenu { get; set; }

        /// <summary>
        /// Tells a search provider if this content should be indexed or not
        /// </summary>
        public bool IsSearchable { get; set; }

        /// <summary>
        /// Determines if tagging is enabled on this contenttype or not
        /// </summary>
        public bool IsTaggingEnabled { get; set; }

        /// <summary>
		/// For a XSLT-template this is the compiled xslfile name, for a NVelocityTemplate this is the path to the .vm-file. For a aspx this is the logical path to the .aspx file.
        /// </summary>
        [StringLength(256)]
        public string Template { get; set; }

        /// <summary>
        /// A field to sort this contents children
        /// </summary>
        public SortItem OrderBy {
            get; set;
        }

        /// <summary>
        /// A list of all pagetypes that are children of this pagetype. This is the reverse of Parentname.
        /// </summary>
        public IList<string> AllowedChildren { get; set; }

		/// <summary>
		/// Finds the type for the class, looking it up on first access.
		/// </summary>
		public Type Type {
			// A null result is not cached, so an unresolved ID is looked up again on each access;
			// IsLoaded and IsAbstract depend on this.
			get { return _type ?? (_type = BootStrapper.GetExtensionType(ID)); }
		}

		public override bool IsLoaded {
			get { return Type != null; }
		}

        /// <summary>
        /// Checks if this contenttype is abstract or not
        /// </summary>
        public bool IsAbstract {
            get {
                // A type that cannot be resolved counts as not abstract.
                return Type != null && Type.IsAbstract;
            }
        }

		/// <summary>
		/// A list of all children of this contenttype
		/// </summary>
		[ScriptIgnore]
		public IList<ContentType> Children {
			// The list is read-only and cached for this instance's lifetime, so later changes in
			// the service are not seen here.
			get { return _children ?? (_children = ServiceLocator.Get<ContentTypeService>().GetChildren(this.Type).AsReadOnly()); }
		}

		/// <summary>
		/// A reference to this contenttypes parent, if any
		/// </summary>
		[ScriptIgnore]
		public ContentType Parent {
			get { return _parent ?? (_parent = ServiceLocator.Get<ContentTypeService>().GetParent(Type)); }
		}

		#region IDeepCloneable Members

		public override object DeepClone() {
			var clone = (ContentType)base.DeepClone();
            // OrderBy and AllowedChildren are copied so that editing the clone's sort or child
            // list leaves the source untouched. The caches are cleared so the clone resolves its
            // own.
            clone.OrderBy = this.OrderBy != null ? new SortItem(this.OrderBy.Column, this.OrderBy.Direction) : null;
            clone.AllowedChildren = (IList<string>)PersistanceHelper.Copy(this.AllowedChildren);
			clone._type = null;
			clone._children = null;
			clone._parent = null;
			return clone;
		}

		#endregion
	}
}
