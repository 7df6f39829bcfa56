// Stand-in for the principals and searcher of System.DirectoryServices.AccountManagement (Active Directory).
// No PrincipalContext can be made here (no domain controller answers), so these hold values and find nothing.
using System.Collections.Generic;
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public enum IdentityType
    {
        SamAccountName = 0,
        Guid = 5
    }

    public abstract class Principal
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string SamAccountName { get; set; }
        public string DistinguishedName { get; set; }
        public Guid? Guid { get; set; }
    }

    public class UserPrincipal : Principal
    {
        public UserPrincipal(PrincipalContext context)
        {
        }

        public string EmailAddress { get; set; }
        public bool? Enabled { get; set; }

        public static UserPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            return null;
        }

        public bool IsAccountLockedOut()
        {
            return false;
        }

        public IEnumerable<Principal> GetAuthorizationGroups()
        {
            return Enumerable.Empty<Principal>();
        }
    }

    public class GroupPrincipal : Principal
    {
        public GroupPrincipal(PrincipalContext context)
        {
        }

        public bool? IsSecurityGroup { get; set; }

        public static GroupPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            return null;
        }

        public IEnumerable<Principal> GetMembers(bool recursive)
        {
            return Enumerable.Empty<Principal>();
        }
    }

    public class PrincipalSearcher
    {
        public Principal QueryFilter { get; set; }

        public IEnumerable<Principal> FindAll()
        {
            return Enumerable.Empty<Principal>();
        }
    }
}
