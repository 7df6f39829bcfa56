/*
 * Connects to an Active Directory domain and maps its user and group principals into the
 * application's User and Role models. Domain, credentials and the auto-import flag are persisted
 * settings. The PrincipalContext is built lazily from those settings on first use and shared by
 * every lookup and search. Run searches users with Windows users included and synchronizes each
 * result by username through UserService. Search and SearchRoles fetch every match from the
 * directory and page the results in memory, and DeepClone drops the cached context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using log4net;
using Sysazo.Core.Collections;
using Sysazo.Core.Model;
using Sysazo.Core.Properties;
using Sysazo.Core.Search;
using Sysazo.Core.Services;

namespace Sysazo.Core.Daemons
{
    [Serializable]
    [Author("Sysazo Software")]
    [DefaultValues(new object[] { "IsEnabled", false })]
	[Render(Description = "ActiveDirectoryDaemon_Description", ResourceType = typeof(Resources))]
    public class ActiveDirectoryDaemon : Daemon
    {
        // Marked NonSerialized so the live directory context is never persisted; after
        // deserialization it is null and the PrincipalContext property rebuilds it.
        [NonSerialized]
        private PrincipalContext _principalContext;

        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

		[Persisted, Render(Name = "ActiveDirectoryDaemon_Domain_Name", Description = "ActiveDirectoryDaemon_Domain_Description", ResourceType = typeof(Resources))]
        public string Domain { get; set; }

		[Render(Name = "ActiveDirectoryDaemon_Username_Name", Description = "ActiveDirectoryDaemon_Username_Description", ResourceType = typeof(Resources)), Persisted]
        public string Username { get; set; }

		[Persisted, DataType(DataType.Password), Render(Name = "ActiveDirectoryDaemon_Password_Name", Description = "ActiveDirectoryDaemon_Password_Description", ResourceType = typeof(Resources))]
        public string Password { get; set; }

        [DefaultValue(true), Render(Name = "ActiveDirectoryDaemon_AutoImport_Name", Description = "ActiveDirectoryDaemon_AutoImport_Description", ResourceType = typeof(Resources)), Persisted]
        public bool AutoImport { get; set; }

        internal PrincipalContext PrincipalContext
        {
            // Built once from Domain, Username and Password; changing those properties after the
            // first access has no effect on the cached context.
            get { return _principalContext ?? (_principalContext = new PrincipalContext(ContextType.Domain, Domain, Username, Password)); }
        }

        public override void Run()
        {
            var query = new UserQuery { SearchWindowsUsers = true };
            PagedList<User> users = UserService.Search(query);
            foreach (var user in users)
            {
                // Each user is synchronized by username, with null passed as the second argument.
                UserService.SynchronizeUser(user.Username, null);
            }
        }
        
		public User Get(IdentityType identityType, string identityValue)
		{
            var user = UserPrincipal.FindByIdentity(PrincipalContext, identityType, identityValue);
            // Returns null when no principal matches identityValue for the given identity type.
            return user == null ? null : Convert(user);
		}

        public Role GetRole(IdentityType identityType, string identityValue)
        {
            var group = GroupPrincipal.FindByIdentity(PrincipalContext, identityType, identityValue);
            return group == null ? null : Convert(group);
        }
		
        public List<Role> GetRoles(Guid guid)
        {
            UserPrincipal up = UserPrincipal.FindByIdentity(PrincipalContext, IdentityType.Guid, guid.ToString());
            // An unknown user yields an empty list rather than null.
            if (up == null) return new List<Role>();
            var groups = up.GetAuthorizationGroups().Cast<GroupPrincipal>();
            // GetAuthorizationGroups also returns nested security groups; groups without a
            // distinguished name are dropped before conversion.
            return groups.Where(x => x.DistinguishedName != null).ToList().ConvertAll(x => { return Convert(x); });
        }

        public List<User> GetMembers(Guid guid, bool recursive)
        {
            var group = GroupPrincipal.FindByIdentity(PrincipalContext, IdentityType.Guid, guid.ToString());
            if (group == null) return new List<User>();
            // Only user principals are kept, so nested groups and other member types are skipped;
            // with recursive true, members of nested groups are included.
            var principals = group.GetMembers(recursive).Where(x => x is UserPrincipal).Cast<UserPrincipal>();
            return principals.ToList().ConvertAll(x => Convert(x));
        }

        public PagedList<User> Search(string name, int pageIndex, int pageSize)
        {
            // The principal works as a query-by-example filter, and only Name is set, so
            // PrincipalSearcher matches users on that name (wildcards such as "*" are accepted).
            var searchPrinciple = new UserPrincipal(PrincipalContext);
            searchPrinciple.Name = name;

            var searcher = new PrincipalSearcher();
            searcher.QueryFilter = searchPrinciple;

            var searchResult = searcher.FindAll();
            var users = searchResult.Cast<UserPrincipal>().ToList().ConvertAll(x => Convert(x));

            // Paging is zero-based and applied after loading every match, for example pageIndex 2
            // and pageSize 10 skip 20 users and take up to 10, while users.Count supplies the
            // total.
            return new PagedList<User>(users.Skip((pageIndex) * (pageSize)).Take(pageSize).ToList(), pageIndex, pageSize, users.Count);
        }

        public PagedList<Role> SearchRoles(string name, int pageIndex, int pageSize)
        {
            // IsSecurityGroup = true restricts matches to security groups, so distribution groups
            // with the same name are not returned.
            var searchPrinciple = new GroupPrincipal(PrincipalContext) { Name = name, IsSecurityGroup = true };

            var searcher = new PrincipalSearcher { QueryFilter = searchPrinciple };

            var searchResult = searcher.FindAll();
            var roles = searchResult.Cast<GroupPrincipal>().ToList().ConvertAll(x => Convert(x));

            return new PagedList<Role>(roles.Skip((pageIndex) * (pageSize)).Take(pageSize).ToList(), pageIndex, pageSize, roles.Count);
        }

        internal User Convert(UserPrincipal userPrincipal)
        {
            var user = new User();
            user.Username = userPrincipal.SamAccountName;
            user.Email = userPrincipal.EmailAddress;
            user.Name = userPrincipal.Name;
            user.Comment = userPrincipal.Description;
			user.Guid = userPrincipal.Guid;
            // A null Enabled value counts as not approved.
            user.IsApproved = userPrincipal.Enabled ?? false;
			user.IsLockedOut = userPrincipal.IsAccountLockedOut();
            return user;
        }

        internal Role Convert(GroupPrincipal groupPrincipal)
        {
            var g = new Role();
            g.Name = groupPrincipal.Name;
            g.Description = groupPrincipal.Description;
            g.Guid = groupPrincipal.Guid;
            return g;
        }

        public override object DeepClone()
        {
            // Clearing the cached context makes the clone build its own context on first access
            // instead of reusing this instance's.
            var clone = (ActiveDirectoryDaemon)base.DeepClone();
            clone._principalContext = null;
            return clone;
        }
    }
}
