using System;
using Sysazo.Core.Security;

namespace Sysazo.Core.Model {
	/// <summary>
	/// An access control entry, contains information about a role/user's allowed/denied permissions on an IEntity in the system.
	/// </summary>
	[Serializable]
	public class AccessControlEntry : IDeepCloneable {
		public AccessControlEntry() {
		}

		/// <summary>
		/// The id for the user OR null if this is a role-entry
		/// </summary>
		public int? UserID { get; set; }

		/// <summary>
		/// The id of the role OR null if this is a user-entry
		/// </summary>
		public int? RoleID { get; set; }

		/// <summary>
		/// What type this security entry belongs to, a user, role or a global setting
		/// </summary>
		public EntityType EntityType { get; set; }

		/// <summary>
		/// The id of the type of entity this entry is meant for. 
		/// Or null if it's not meant to be used for a Content or Structure item
		/// </summary>
		public int? EntityID { get; set; }

		public Sysazo.Core.Security.AccessMask AllowMask { get; set; }

		public Sysazo.Core.Security.AccessMask DenyMask { get; set; }

		#region IDeepCloneable Members

		/// <summary>
		/// Creates a Deep Copy of this AccessControlEntry
		/// </summary>
		/// <returns>An Exact copy of this AccessControlEntry</returns>
		public object DeepClone() {
			// MemberwiseClone copies each field as it is, so the clone only stands apart from the
			// source to the extent that these member types are values rather than shared
			// references.
			var clone = (AccessControlEntry)MemberwiseClone();
			return clone;
		}

		#endregion
	}
}
