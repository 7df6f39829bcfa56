#region Imports

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Repositories;
using Sysazo.Core.Security;

#endregion

namespace Sysazo.Core.Services {
	/// <summary>
	/// Extension with permission related methods.
	/// </summary>
	public class PermissionService {
		#region Constructors

		public PermissionService(CacheService cacheService, IPermissionRepository permissionRepository, UserService userService) {
			_cacheService = cacheService;
			_permissionRepository = permissionRepository;
			_userService = userService;
		}

		#endregion

		#region Properties

		private readonly CacheService _cacheService;
		private readonly IPermissionRepository _permissionRepository;
		private readonly UserService _userService;

		#endregion

		#region Methods

        /// <summary>
        /// Returns the permission on an entity for the current user.
        /// </summary>
        /// <param name="entityType">Type of the entity.</param>
        /// <param name="entityID">ID of the entity.</param>
        /// <returns>The permission on an entity for the current user.</returns>
        public Permission GetPermission(EntityType entityType, int? entityID) {
            // Unauthenticated users are checked as the anonymous user.
            return GetPermission(SysazoContext.Current.User.Identity.IsAuthenticated ? SysazoContext.Current.User.ID : UserService.AnonymousID,
                entityType, entityID);
        }

        /// <summary>
        /// Returns the permission on an entity for a user.
        /// </summary>
        /// <param name="userID">ID of the user whose permission to return.</param>
        /// <param name="entityType">Type of the entity.</param>
        /// <param name="entityID">ID of the entity.</param>
        /// <returns>The permission on an entity for a user.</returns>
        public Permission GetPermission(int userID, EntityType entityType, int? entityID) {
            // The context's user is reused when the IDs match, so no lookup is made for the
            // current user.
            User user = userID == SysazoContext.Current.User.ID ? SysazoContext.Current.User : _userService.Get(userID);

            // An unknown user has no rights.
            if (user == null) {
                return new Permission(entityType, entityID, AccessMask.None);
            }

            // Admins get all five rights without reading any ACL, so deny entries never apply to
            // them.
            if (user.IsAdmin) {
                return new Permission(entityType, entityID, AccessMask.Read | AccessMask.Create | AccessMask.Edit | AccessMask.Delete | AccessMask.Administer);
            }

            IList<Role> roles = user.Roles;
            // Give permissions to the creators role if the entity was created by this user.
            if (entityID != null) {
                Security.Entity entity = Get(entityType, entityID.Value);
                // Get returns null for Service entities and gives sites no creator, so creator
                // rights apply only to content created by this user.
                if (entity != null && entity.CreatedByID == user.ID && entity.CreatedByID != null) {
                    // The list is copied so adding the Creators role leaves the user's own Roles
                    // untouched.
                    roles = roles.ToList().DeepClone();
                    roles.Add(_userService.GetRole(UserService.CreatorsID));
                }
            }

            // The type-wide ACL (null ID) holds for every entity of the type; an entity's own
            // entries are added to it.
            IEnumerable<AccessControlEntry> acl = GetAccessControlList(entityType, null);
            if (entityID != null) {
                acl = acl.Concat(GetAccessControlList(entityType, entityID));
            }
            // An entry counts when it names this user or one of the roles, including Creators when
            // it was added above.
            IEnumerable<AccessControlEntry> acesForUser = acl.Where(ace => (ace.UserID == userID && ace.UserID != null) || roles.Any(x => x.ID == ace.RoleID && ace.RoleID != null));

            AccessMask allowMask = AccessMask.None;
            AccessMask denyMask = AccessMask.None;

            // Allow and deny bits are gathered over all entries before merging, so the order of
            // entries does not matter and a deny from any entry overrides every allow.
            foreach (AccessControlEntry ace in acesForUser) {
                allowMask |= ace.AllowMask;
                denyMask |= ace.DenyMask;
            }
            AccessMask mask = Merge(allowMask, denyMask);
            return new Permission(entityType, entityID, mask);
        }

        /// <summary>
        /// Returns the ACL on an entity.
        /// </summary>
        /// <param name="entityType">Type of the entity.</param>
        /// <param name="entityID">ID of the entity.</param>
        /// <returns>The ACL of an entity.</returns>
        public List<AccessControlEntry> GetAccessControlList(EntityType entityType, int? entityID) {
            // Cached per type and ID; the null ID caches the type-wide list.
            List<AccessControlEntry> acl = _cacheService.OnAccessControlListLoad(entityType, entityID);
            if (acl == null) {
                acl = _permissionRepository.GetAccessControlList(entityType, entityID);
                _cacheService.OnAccessControlListLoaded(entityType, entityID, acl);
            }
            return acl;
        }

        /// <summary>
        /// Returns whether or not the user of the current context has specified permission for an entity.
        /// </summary>
        /// <param name="entityType">Type of the entity.</param>
        /// <param name="entityID">ID of the entity.</param>
        /// <param name="expectedMask">Mask containing the expected permissions.</param>
        /// <returns>Whether or not the user of the current context has specified permission for an entity.</returns>
        public bool HasPermission(EntityType entityType, int? entityID, AccessMask expectedMask) {
            return HasPermission(SysazoContext.Current.User, entityType, entityID, expectedMask);
        }

        /// <summary>
        /// Returns whether or not a user has specified permission for an entity.
        /// </summary>
        /// <param name="user">The user whose permission to look for.</param>
        /// <param name="entityType">Type of the entity.</param>
        /// <param name="entityID">ID of the entity.</param>
        /// <param name="expectedMask">Mask containing the expected permissions.</param>
        /// <returns>Whether or not a user has specified permission for an entity.</returns>
        public bool HasPermission(User user, EntityType entityType, int? entityID, AccessMask expectedMask) {
            // Asking for no rights always succeeds. The admin shortcut applies only to
            // authenticated users.
            if (expectedMask == AccessMask.None || (user.Identity.IsAuthenticated && user.IsAdmin)) {
                return true;
            }

            Permission permission = GetPermission(user.Identity.IsAuthenticated ? user.ID : UserService.AnonymousID, entityType, entityID);
            return HasPermission(expectedMask, permission.AccessMask);
        }

        /// <summary>
        /// Returns whether or not the expected rights are contained in the actual rights.
        /// </summary>
        /// <param name="expected">Mask containing the expected permissions.</param>
        /// <param name="actual">Mask containing the actual permissions.</param>
        /// <returns>Whether or not the expected rights are contained in the actual rights.</returns>
        public bool HasPermission(AccessMask expected, AccessMask actual) {
            // Every expected bit must be present: expected Read | Edit against actual Read gives
            // false.
            return (expected & actual) == expected;
        }

        /// <summary>
        /// Merges an allow and a deny mask into a meaningful mask.
        /// </summary>
        /// <param name="allowMask">Mask containing the accesses to allow.</param>
        /// <param name="denyMask">Mask containing the accesses to deny.</param>
        /// <returns>A mask that is resulted of combining allow and deny masks.</returns>
        public AccessMask Merge(AccessMask allowMask, AccessMask denyMask) {
            AccessMask result = AccessMask.None;
            // Equal to allow & ~deny over the low eight bits; e.g. allow 0111 and deny 0010 give
            // 0101. Bits above the eighth are dropped.
            for (byte i = 0; i < 8; i++) {
                if ((denyMask & (AccessMask)(1 << i)) == 0) {
                    result |= (allowMask & (AccessMask)(1 << i));
                }
            }
            return result;
        }

        /// <summary>
        /// Sets the ACL of an entity.
        /// </summary>
        /// <param name="entityType">Type of the entity.</param>
        /// <param name="entityID">ID of the entity.</param>
        /// <param name="acl">ACL to set.</param>
        /// <param name="method">Describes if the ACL should be applied to descendants.</param>
        public void SetAccessControlList(EntityType entityType, int entityID, List<AccessControlEntry> acl, RecursionMethod method) {
            // Checked before anything is written, so a mismatched ACL changes neither the store
            // nor the cache.
            if (acl.Any(ace => ace.EntityType != entityType || ace.EntityID != entityID)) {
                throw new InvalidOperationException("Every ACE in the ACL must have the same EntityType and EntityID.");
            }
            _permissionRepository.SetAccessControlList(entityType, entityID, acl, method);
            // The repository may write the ACL to descendants too, so their cached lists are
            // dropped as well; the item's own list is dropped unless the method covers descendants
            // only.
            if (method == RecursionMethod.ItemOnly) {
                _cacheService.OnAccessControlListUpdated(entityType, entityID);
            }
            else {
                if (method == RecursionMethod.ItemAndDescendants) {
                    _cacheService.OnAccessControlListUpdated(entityType, entityID);
                }
                // Only content has descendants here; for other types the loop clears nothing.
                foreach (Security.Entity entity in GetDescendants(entityType, entityID)) {
                    _cacheService.OnAccessControlListUpdated(entityType, entity.ID);
                }
            }
        }

        /// <summary>
        /// Sets the ACL of an entity.
        /// </summary>
        /// <param name="entityType">Type of the entity.</param>
        /// <param name="acl">ACL to set.</param>
        public void SetAccessControlList(EntityType entityType, List<AccessControlEntry> acl) {
            if (acl.Any(ace => ace.EntityType != entityType || ace.EntityID != null)) {
                throw new InvalidOperationException("Every ACE in the ACL must have the same EntityType and the EntityID must be null.");
            }
            _permissionRepository.SetAccessControlList(entityType, null, acl, RecursionMethod.ItemOnly);
            // Only the type-wide cache entry is dropped; per-entity lists are left as they are.
            _cacheService.OnAccessControlListUpdated(entityType, null);
        }

		#endregion

		#region Helper methods

		private Security.Entity Get(EntityType entityType, int id) {
			Security.Entity entity = null;
			switch (entityType) {
				case EntityType.Content:
                    // The content is loaded in the current site's language.
                    Content content = ServiceLocator.Get<ContentService>().GetInternal(id, 
                        SysazoContext.Current.Site.LanguageID, null);
					entity = new Security.Entity(entityType, content.ID, content.CreatedByID);
					break;
				case EntityType.Site:
                    Site site = ServiceLocator.Get<SiteService>().GetInternal(id);
                    entity = new Security.Entity(entityType, site.LanguageID);
                    break;
			}
			return entity;
		}

        private List<Security.Entity> GetDescendants(EntityType entityType, int id) {
            List<Security.Entity> descendants = new List<Security.Entity>();
            switch (entityType) {
                case EntityType.Content:
                    // Descendants are looked up in the current site's language.
                    List<Content> contents= ServiceLocator.Get<ContentService>().GetDescendantsInternal(id, SysazoContext.Current.Site.LanguageID, null, null);
                    descendants = contents.ConvertAll(delegate(Content c) {
                        return (new Security.Entity(entityType, c.ID, c.CreatedByID));
                    });
                    break;
            }
            return descendants;
        }

		#endregion
	}
}
