/*
 * Maps Policy values onto Execute permissions on service entities. Each policy is an access
 * control list on EntityType.Service whose entity ID comes from the policy value. All checks and
 * grants go through the shared PermissionService.
 */
using System.Collections.Generic;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Security;
using Sysazo.Core.Services;
using log4net;
using Sysazo.Lemoon.Model;

namespace Sysazo.Lemoon.Services
{
    public class PolicyService
    {
        private readonly PermissionService _permissionService;

        public PolicyService(PermissionService permissionService)
        {
            _permissionService = permissionService;
        }

        public bool HasPolicy(Policy policy)
        {
            return _permissionService.HasPermission(EntityType.Service, (int)policy, AccessMask.Execute);
        }        
        
        public bool HasPolicy(User user, Policy policy)
        {
            return _permissionService.HasPermission(user, EntityType.Service, (int)policy, AccessMask.Execute);
        }

        /// <summary>
        /// Reads the raw list instead of resolving effective permissions. When roleID is set,
        /// userID is ignored. The first entry for that principal whose allow or deny mask equals
        /// exactly Execute decides the answer, and an empty list or no match gives None.
        /// </summary>
        public AllowDenyMask HasPolicy(int? roleID, int? userID, Policy policy)
        {
            List<AccessControlEntry> acls = _permissionService.GetAccessControlList(EntityType.Service, (int)policy);

            if (acls.Count > 0)
            {
                foreach (AccessControlEntry acl in acls)
                {
                    if (roleID != null)
                    {
                        if (acl.RoleID == roleID && acl.AllowMask == AccessMask.Execute)
                            return AllowDenyMask.Allow;
                        else if (acl.RoleID == roleID && acl.DenyMask == AccessMask.Execute)
                            return AllowDenyMask.Deny;
                    }
                    else if (userID != null)
                    {
                        if (acl.UserID == userID && acl.AllowMask == AccessMask.Execute)
                            return AllowDenyMask.Allow;
                        else if (acl.UserID == userID && acl.DenyMask == AccessMask.Execute)
                            return AllowDenyMask.Deny;
                    }
                }
            }

            return AllowDenyMask.None;
        }

        public void SetDefaultPolicies(User user)
        {
        }

        /// <summary>
        /// Grants the role four policies, each through its own list rewrite; SetupService calls
        /// this for the Editors role it creates.
        /// </summary>
        public void SetDefaultPolicies(Role role)
        {
            AddPolicy(role.ID, Policy.Content);
            AddPolicy(role.ID, Policy.Dashboard);
            AddPolicy(role.ID, Policy.EditorialLogin);
            AddPolicy(role.ID, Policy.Files);
        }
        
        /// <summary>
        /// Replaces rather than appends: entries for the role are removed first, so calling twice
        /// still leaves one allow-Execute entry. The list is then written back for the policy item
        /// only, without recursion.
        /// </summary>
        public void AddPolicy(int roleID, Policy policy)
        {
            List<AccessControlEntry> acls = _permissionService.GetAccessControlList(EntityType.Service, policy.GetHashCode());
            acls.RemoveAll(a => a.RoleID == roleID);
            acls.Add(new AccessControlEntry() { AllowMask = AccessMask.Execute, DenyMask = AccessMask.None, RoleID = roleID, EntityType = EntityType.Service, EntityID = policy.GetHashCode() });

            _permissionService.SetAccessControlList(EntityType.Service, policy.GetHashCode(), acls, RecursionMethod.ItemOnly);
        }
    }
}
