// Stand-in for the principals and searcher of System.DirectoryServices.AccountManagement (Active Directory):
// users and groups of the directory file that the PrincipalContext reads.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public enum IdentityType
    {
        SamAccountName = 0,
        Guid = 5
    }

    public abstract class Principal
    {
        protected Principal(PrincipalContext context)
        {
            Context = context;
        }

        internal PrincipalContext Context { get; private set; }

        public string Name { get; set; }
        public string Description { get; set; }
        public string SamAccountName { get; set; }
        public string DistinguishedName { get; set; }
        public Guid? Guid { get; set; }

        // Takes the values of a user or group element of the directory.
        internal Principal Load(XElement element)
        {
            Name = (string)element.Attribute("name");
            SamAccountName = (string)element.Attribute("sam") ?? Name;
            Description = (string)element.Attribute("description");
            Guid = (Guid?)element.Attribute("guid");
            DistinguishedName = string.Format("CN={0},DC={1}", Name, (string)element.Parent.Attribute("domain"));
            return this;
        }

        // The element of the given kind (user, group) whose account name or guid is value.
        internal static XElement Find(PrincipalContext context, string kind, IdentityType identityType, string value)
        {
            // The first matching element wins, whereas the real FindByIdentity throws
            // MultipleMatchesException when several principals match.
            return context.Directory.Elements(kind).FirstOrDefault(x => identityType == IdentityType.Guid
                ? string.Equals((string)x.Attribute("guid"), value, StringComparison.OrdinalIgnoreCase)
                : string.Equals((string)x.Attribute("sam") ?? (string)x.Attribute("name"), value, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class UserPrincipal : Principal
    {
        public UserPrincipal(PrincipalContext context)
            : base(context)
        {
        }

        public string EmailAddress { get; set; }
        public bool? Enabled { get; set; }

        internal static UserPrincipal Create(PrincipalContext context, XElement element)
        {
            var user = (UserPrincipal)new UserPrincipal(context).Load(element);
            user.EmailAddress = (string)element.Attribute("email");
            user.Enabled = (bool?)element.Attribute("enabled") ?? true;
            return user;
        }

        public static UserPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            var element = Find(context, "user", identityType, identityValue);
            return element == null ? null : Create(context, element);
        }

        public bool IsAccountLockedOut()
        {
            // Always false here, whereas the real class reports the account's lockout state from
            // the directory.
            return false;
        }

        // The groups that list the user as a member.
        public IEnumerable<Principal> GetAuthorizationGroups()
        {
            return Context.Directory.Elements("group")
                .Where(x => x.Elements("member").Any(m => string.Equals((string)m.Attribute("sam"), SamAccountName, StringComparison.OrdinalIgnoreCase)))
                .Select(x => GroupPrincipal.Create(Context, x)).ToList();
        }
    }

    public class GroupPrincipal : Principal
    {
        public GroupPrincipal(PrincipalContext context)
            : base(context)
        {
        }

        public bool? IsSecurityGroup { get; set; }

        internal static GroupPrincipal Create(PrincipalContext context, XElement element)
        {
            var group = (GroupPrincipal)new GroupPrincipal(context).Load(element);
            // Every group comes out as a security group; the real class derives this from the
            // group's type in the directory.
            group.IsSecurityGroup = true;
            return group;
        }

        public static GroupPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            var element = Find(context, "group", identityType, identityValue);
            return element == null ? null : Create(context, element);
        }

        // The users listed as members (the directory nests no groups, so recursive finds the same).
        public IEnumerable<Principal> GetMembers(bool recursive)
        {
            var directory = Context.Directory;
            return Find(Context, "group", IdentityType.SamAccountName, SamAccountName).Elements("member")
                .Select(m => directory.Elements("user").FirstOrDefault(u => string.Equals((string)u.Attribute("sam"), (string)m.Attribute("sam"), StringComparison.OrdinalIgnoreCase)))
                .Where(x => x != null).Select(x => UserPrincipal.Create(Context, x)).ToList();
        }
    }

    public class PrincipalSearcher
    {
        public Principal QueryFilter { get; set; }

        // The users or groups (as the filter is) whose name matches the filter's name, * matching any characters.
        public IEnumerable<Principal> FindAll()
        {
            // Only the filter's Name is matched, and a null Name matches every entry; the real
            // searcher also filters on the other properties set on the query filter.
            var pattern = new Regex("^" + Regex.Escape(QueryFilter.Name ?? "*").Replace(@"\*", ".*") + "$", RegexOptions.IgnoreCase);
            var context = QueryFilter.Context;
            var kind = QueryFilter is GroupPrincipal ? "group" : "user";
            return context.Directory.Elements(kind).Where(x => pattern.IsMatch((string)x.Attribute("name") ?? string.Empty))
                .Select(x => kind == "group" ? (Principal)GroupPrincipal.Create(context, x) : UserPrincipal.Create(context, x)).ToList();
        }
    }
}
