/*
 * Manages users and roles across three stores: the local repository, ASP.NET membership providers,
 * and Active Directory reached through the daemon service. Reads go through CacheService first and
 * fall back to the repositories. Writes notify the cache and usually run plugin hooks before and
 * after. A null provider name means an Active Directory user throughout. Authentication and the
 * synchronize methods pull data from the external store into the local record and then bring role
 * memberships into line with it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Web.Security;
using log4net;
using Sysazo.Core.Collections;
using Sysazo.Core.Configuration;
using Sysazo.Core.Daemons;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Plugins;
using Sysazo.Core.Repositories;
using Sysazo.Core.Security;
using Sysazo.Core.Search;
using Sysazo.Core.Validation;

namespace Sysazo.Core.Services
{
	public class UserService
	{
		#region Injected Services

		private readonly CacheService _cacheService;
		private readonly PluginService _pluginService;

		private readonly IUserRepository _userRepository;
		private readonly IRoleRepository _roleRepository;

		#endregion

		#region Constructors

		public UserService( CacheService cacheService, PluginService pluginService, IUserRepository userRepository, IRoleRepository roleRepository )
		{
			_cacheService = cacheService;
			_pluginService = pluginService;

			_userRepository = userRepository;
			_roleRepository = roleRepository;
		}

		#endregion

		#region Built-In

		/// <summary>
		/// Built-in users and roles use negative IDs. Delete, RemoveRole, AddUserToRole and
		/// RemoveUserFromRole reject negative IDs for this reason.
		/// </summary>
		public static readonly int AnonymousID = -1;
		public static readonly int AuthenticatedID = -2;
		public static readonly int EveryoneID = -3;
		public static readonly int CreatorsID = -4;

		/// <summary>
		/// Builds a new instance on every call. The user belongs to the Anonymous role and the
		/// Everyone role and is never stored.
		/// </summary>
		public static User GetAnonymous()
		{
			return new User {
				ID = AnonymousID,
				Name = "Anonymous",
				Username = "anonymous",
				Identity = new AnonymousIdentity(),
				Roles = new List<Role> {
					new Role {
						ID = AnonymousID,
						Name = "BUILT-IN\\Anonymous"
					},
					new Role {
						ID = EveryoneID,
						Name = "BUILT-IN\\Everyone"
					}
				}
			};
		}

		#endregion

		#region Synchronization

		private static readonly ILog _log = LogManager.GetLogger( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );

		/// <summary>
		/// The repository lookup needs the provider's application name; for a null or unknown
		/// provider it passes null. The result is handed to the cache even when it is null.
		/// </summary>
		internal int? GetID( string username, string providerName )
		{
			int? id = _cacheService.OnUserIDLoad( username, providerName );
			if ( !id.HasValue ) {
				string applicationName = ( providerName != null && Membership.Providers[providerName] != null ) ? Membership.Providers[providerName].ApplicationName : null;
				id = _userRepository.GetByUsername( username, providerName, applicationName );
				_cacheService.OnUserIDLoaded( username, providerName, id );
			}

			return id;
		}

		public User Authenticate( string username, string password )
		{
			// Uses the default membership provider's name.
			return Authenticate( username, password, Membership.Provider.Name );
		}

		public User Authenticate( string username, string password, string providerName )
		{
			User user = null;

			if ( String.IsNullOrEmpty( username ) ) {
				throw new ArgumentNullException( "username", "Username must be specified." );
			}

			if ( String.IsNullOrEmpty( password ) ) {
				throw new ArgumentNullException( "password", "Password must be specified." );
			}

			if ( String.IsNullOrEmpty( providerName ) ) {
				throw new ArgumentNullException( "providerName", "Provider name must be specified." );
			}

			// The pre-hook runs before any validation. The post-hook always runs, and receives
			// null when the provider is unknown, the credentials fail, or synchronization returns
			// no user.
			_pluginService.Execute( Hook.OnUserAuthenticate, username, providerName );

			MembershipProvider provider = Membership.Providers[providerName];
			if ( provider != null && provider.ValidateUser( username, password ) ) {
				// A successful login also refreshes the local record from the provider, so local
				// data follows the provider's current state.
				user = SynchronizeUser( username, providerName );
				if ( user != null ) {
					user.Identity = new GenericIdentity( user.Username, user.ProviderName );
				}
			}

			_pluginService.Execute( Hook.OnUserAuthenticated, user );

			return user;
		}

		/// <summary>
		/// Reconciles one Active Directory role with its local copy. Missing locally means the role
		/// is inserted; missing remotely means it is removed; present in both means the local copy
		/// is updated. If both are absent, nothing changes and null is returned. Members are then
		/// synchronized through the Active Directory path, and the role is read again so the caller
		/// gets the stored state.
		/// </summary>
		public Role SynchronizeRole( Guid guid )
		{
			DaemonService daemonService = ServiceLocator.Get<DaemonService>();
			ActiveDirectoryDaemon activeDirectoryDaemon = daemonService.Get<ActiveDirectoryDaemon>();
			Role remoteRole = activeDirectoryDaemon.GetRole( IdentityType.Guid, guid.ToString() );

			Role localRole = GetRole( guid );
			if ( localRole == null && remoteRole != null ) {
				//Insert new role
				InsertRole( remoteRole );
			} else if ( localRole != null && remoteRole == null ) {
				//Remove role
				RemoveRole( localRole.ID );
			} else if ( localRole != null && remoteRole != null ) {
				//Update role
				localRole.Name = remoteRole.Name;
				localRole.Description = remoteRole.Description;
				localRole.Modified = remoteRole.Modified;
				UpdateRole( localRole );
			}

			//Synchronize members
			if ( remoteRole != null ) {
				List<User> members = activeDirectoryDaemon.GetMembers( guid, true );

				foreach ( User member in members ) {
					SynchronizeUser( member.Username, null );
				}
			}

			return GetRole( guid );
		}

		/// <summary>
		/// A null providerName syncs from Active Directory; any other value syncs from that
		/// membership provider. A user with no local row is first built in memory. A user missing
		/// from the source is marked deleted; if it was never stored, null is returned and nothing
		/// is written. Any failure is rethrown wrapped, with the username and the source in the
		/// message.
		/// </summary>
		public User SynchronizeUser( string username, string providerName )
		{
			User user = GetByUsername( username, providerName );

			DaemonService daemonService = null;
			ActiveDirectoryDaemon activeDirectoryDaemon = null;

			try {
				//Create if not found locally
				if ( user == null ) {
					string applicationName = ( providerName != null && Membership.Providers[providerName] != null ) ? Membership.Providers[providerName].ApplicationName : null;
					user = new User {
						Name = username,
						Username = username,
						ProviderName = providerName,
						ApplicationName = applicationName
					};
				}

				//Update local from remote
				if ( providerName == null ) {
					daemonService = ServiceLocator.Get<DaemonService>();
					activeDirectoryDaemon = daemonService.Get<ActiveDirectoryDaemon>();

					User remoteUser = activeDirectoryDaemon.Get( IdentityType.SamAccountName, username );

					if ( remoteUser == null ) { //Marked for delete
						user.IsDeleted = true;
					} else { //Update local from remote
						user.Username = remoteUser.Username;
						user.Email = remoteUser.Email;
						user.Name = remoteUser.Name;
						user.Comment = remoteUser.Comment;

						user.IsDeleted = false;
						user.ApplicationName = null;
						user.ProviderName = null;
						user.ProviderUserKey = null;
						user.Created = remoteUser.Created;
						user.IsApproved = remoteUser.IsApproved;
						user.IsLockedOut = remoteUser.IsLockedOut;
						user.LastSync = DateTime.UtcNow;

						user.Guid = remoteUser.Guid;
					}
				}
				//Update local from membership provider
				else {
					// Reads the provider name from the user object. For a new user that is
					// providerName; for an existing user it is the stored value.
					MembershipProvider membershipProvider = Membership.Providers[user.ProviderName];

					MembershipUser membershipUser = membershipProvider.GetUser( user.Username, false );

					if ( membershipUser == null ) { //Mark for deletion
						user.IsDeleted = true;
					} else { //Update local from membership user
						user.Username = membershipUser.UserName;
						user.Email = membershipUser.Email;
						user.Comment = membershipUser.Comment;

						user.IsDeleted = false;
						user.ProviderName = membershipUser.ProviderName;
						// The provider's key is stored as text, whatever type the provider
						// returns.
						user.ProviderUserKey = membershipUser.ProviderUserKey.ToString();
						user.Created = membershipUser.CreationDate;
						user.IsApproved = membershipUser.IsApproved;
						user.IsLockedOut = membershipUser.IsLockedOut;
						user.LastSync = DateTime.UtcNow;

						user.Guid = null;
					}
				}

				//Save Changes
				if ( user.ID == 0 ) {
					if ( user.IsDeleted ) {
						user = null; //Was marked for deletion, but never added
					} else {
						_userRepository.Insert( user );
					}
				} else {
					_userRepository.Update( user );
					// The same object is passed as both the old and the new user, because the
					// pre-sync state is not kept.
					_cacheService.OnUserUpdated( user, user );
				}

				//Synchronize roles for windows users
				if ( user != null && user.IsWindowsUser && !user.IsDeleted ) {
					//Add new roles
					List<Role> remoteRoles = activeDirectoryDaemon.GetRoles( user.Guid.Value );

					// A remote role that already exists locally gets the local ID copied onto it,
					// so the add pass below links the user using the local ID.
					foreach ( Role remoteRole in remoteRoles ) {
						Role localRole = GetRole( remoteRole.Guid.Value );

						if ( localRole == null ) {
							InsertRole( remoteRole );
						} else {
							remoteRole.ID = localRole.ID;
						}
					}

					//Remove old roles
					List<Role> localRoles = GetRolesByUser( user.ID ).Where( x => !x.IsSystemRole ).ToList();

					foreach ( Role role in localRoles )
						if ( !remoteRoles.Exists( x => x.Guid == role.Guid ) )
							RemoveUserFromRole( user.ID, role.ID );

					//Add user to new roles
					localRoles = GetRolesByUser( user.ID ).Where( x => !x.IsSystemRole ).ToList();

					foreach ( Role role in remoteRoles )
						if ( !localRoles.Exists( x => x.Guid == role.Guid ) )
							AddUserToRole( user.ID, role.ID );
				}
			} catch ( Exception ex ) {
				throw new Exception( String.Format( "Failed to sync '{0}' with {1}", username, ( providerName ?? "Active Directory" ) ), ex );
			}

			return user;
		}

		#endregion

		#region Get

		public User Get( int id )
		{
			// Cache-aside read; the repository result is passed to the cache even when it is null.
			User user = _cacheService.OnUserLoad( id );
			if ( user == null ) {
				user = _userRepository.Get( id );
				_cacheService.OnUserLoaded( user );
			}

			return user;
		}

		/// <summary>
		/// Returns false when the user or the provider cannot be found. Windows users throw,
		/// because their passwords are not held by a membership provider.
		/// </summary>
		public bool ChangePassword( int id, string oldPassword, string newPassword )
		{
			User user = Get( id );
			if ( user != null ) {
				if ( user.IsWindowsUser ) {
					throw new InvalidOperationException( "Cannot change password for windows users" );
				}

				MembershipProvider provider = Membership.Providers[user.ProviderName];
				if ( provider != null ) {
					return provider.ChangePassword( user.Username, oldPassword, newPassword );
				}
			}

			return false;
		}

		public string ResetPassword( int id )
		{
			User user = Get( id );
			if ( user != null ) {
				if ( user.IsWindowsUser ) {
					throw new InvalidOperationException( "Cannot reset password for windows users" );
				}

				MembershipProvider provider = Membership.Providers[user.ProviderName];
				if ( provider != null ) {
					// Passes no password answer and returns the provider's new password. Returns
					// null if the user or provider is missing.
					return provider.ResetPassword( user.Username, null );
				}
			}

			return null;
		}

		/// <summary>
		/// Soft delete. The membership account is deleted together with its related data, but the
		/// local row is only flagged and updated. Hooks run before and after.
		/// </summary>
		public void Delete( int id )
		{
			if ( id < 0 ) {
				throw new InvalidOperationException( "System users can not be deleted." );
			}

			User user = Get( id );
			if ( user != null ) {
				_pluginService.Execute( Hook.OnUserDelete, user );

				if ( !user.IsWindowsUser ) {
					MembershipProvider provider = Membership.Providers[user.ProviderName];
					if ( provider != null ) {
						provider.DeleteUser( user.Username, true );
					}
				}

				user.IsDeleted = true;
				_userRepository.Update( user );
				_cacheService.OnUserDeleted( user );

				_pluginService.Execute( Hook.OnUserDeleted, user );
			}
		}

		/// <summary>
		/// Only clears the flag on the local row. A membership account removed by Delete is not
		/// recreated.
		/// </summary>
		public void Restore( int id )
		{
			User user = Get( id );
			if ( user != null && user.IsDeleted ) {
				user.IsDeleted = false;
				_userRepository.Update( user );
				_cacheService.OnUserRestored( user );
			}
		}

		/// <summary>
		/// The first nonAlphanumericCharacters slots come from the special set and the rest from
		/// the alphanumeric set, each chosen by a random byte modulo the set size. Example: byte
		/// 205 in a special slot gives index 205 % 10 = 5, which is '&amp;'. Because the count must
		/// be below the length, a length of 0 always throws.
		/// </summary>
		public string GeneratePassword( int length, int nonAlphanumericCharacters )
		{
			if ( nonAlphanumericCharacters >= length ) {
				throw new ArgumentOutOfRangeException( "nonAlphanumericCharacters", "The number of special characters must be less than the total length of the password." );
			}

			string alphanumericCharacters = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789"; //Does not include l, 0, O, I, 1
			string specialCharacters = "!@#$%&=?+*";

			byte[] keyBuffer = new byte[length];
			new RNGCryptoServiceProvider().GetBytes( keyBuffer );

			char[] pwdBuffer = new char[length];

			int alphanumericCount = alphanumericCharacters.Length;
			int specialCount = specialCharacters.Length;

			for ( int i = 0; i < length; i++ ) {
				if ( i < nonAlphanumericCharacters ) {
					pwdBuffer[i] = specialCharacters[keyBuffer[i] % specialCount];
				} else {
					pwdBuffer[i] = alphanumericCharacters[keyBuffer[i] % alphanumericCount];
				}
			}

			//Shuffle characters so that the special characters are not always at the start
			return new string( pwdBuffer.OrderBy( x => Guid.NewGuid() ).ToArray() );
		}

		#endregion

		#region Find

		internal PagedList<User> GetAdministrators( int pageIndex, int pageSize, int? totalItemCount )
		{
			UserQuery query = new UserQuery();
			query.SearchAdministrators = true;
			query.PageIndex = pageIndex;
			query.PageSize = pageSize;
			query.Count = totalItemCount;

			return Search( query );
		}

		public PagedList<User> GetByRole( int id, int pageIndex, int pageSize, int? totalItemCount )
		{
			UserQuery query = new UserQuery();
			query.Roles.Add( id );
			query.PageIndex = pageIndex;
			query.PageSize = pageSize;
			query.Count = totalItemCount;

			return Search( query );
		}

		public User GetByUsername( string username )
		{
			// With Windows authentication the lookup uses a null provider, which means Active
			// Directory; otherwise it uses the default membership provider.
			return GetByUsername( username, SysazoConfiguration.Current.WindowsAuthentication ? null : Membership.Provider.Name );
		}

		public User GetByUsername( string username, string providerName )
		{
			int? id = GetID( username, providerName );
			return ( id.HasValue ) ? Get( id.Value ) : null;
		}

		public User GetByEmail( string email )
		{
			return GetByEmail( email, SysazoConfiguration.Current.WindowsAuthentication ? null : Membership.Provider.Name );
		}

		public User GetByEmail( string email, string providerName )
		{
			string applicationName = ( providerName != null && Membership.Providers[providerName] != null ) ? Membership.Providers[providerName].ApplicationName : null;

			IList<int> ids = _userRepository.GetByEmail( email, providerName, applicationName );

			// If several users share the email, the first ID returned wins.
			return !CollectionHelper.IsNullOrEmpty( ids ) ? Get( ids[0] ) : null;
		}

		#endregion

		#region Save

		public void Insert( User user, string password )
		{
			// The pre-insert hook runs before validation, so a plugin can change the user before
			// it is checked. The password is used only on the membership path.
			_pluginService.Execute( Hook.OnUserInsert, user );

			ValidationRunner.Validate( user );

			//Non-Membership user
			if ( user.IsWindowsUser ) {
				_userRepository.Insert( user );
			}
			//Create membership User
			else {
				// Falls back to the default provider when the user names none.
				MembershipProvider provider = Membership.Providers[user.ProviderName ?? Membership.Provider.Name];

				MembershipCreateStatus status;
				MembershipUser membershipUser = provider.CreateUser( user.Username, password, user.Email, null, null, user.IsApproved, null, out status );
				if ( status == MembershipCreateStatus.Success ) {
					//NOTE: Save non-persistent properties on membership user (only provider user actually support Comment, not Name or Description)
					membershipUser.Comment = user.Comment;
					provider.UpdateUser( membershipUser );

					//Update user object from membership user
					user.IsDeleted = false;
					user.Username = membershipUser.UserName;
					user.Email = membershipUser.Email;
					user.Created = membershipUser.CreationDate;
					user.IsApproved = membershipUser.IsApproved;
					user.IsLockedOut = membershipUser.IsLockedOut;
					user.ApplicationName = provider.ApplicationName;
					user.ProviderName = membershipUser.ProviderName;
					user.ProviderUserKey = membershipUser.ProviderUserKey.ToString();
					user.LastSync = DateTime.UtcNow;
					user.Comment = membershipUser.Comment;
					// A local row may already exist for this username, for example from an earlier
					// synchronization, so it is looked up to decide between update and insert.
					user.ID = _userRepository.GetByUsername( user.Username, user.ProviderName, user.ApplicationName ) ?? 0;

					//NOTE: Save user to Sysazo database
					if ( user.ID == 0 ) {
						_userRepository.Insert( user );
					} else {
						_userRepository.Update( user );
						_cacheService.OnUserUpdated( user, user );
					}
				} else {
					// The exception message includes the provider's create status, such as a
					// duplicate username.
					throw new Exception( String.Format( "Failed to insert user '{0}' via membership provider {1}, {2}", user.Username, user.ProviderName, status ) );
				}
			}

			_pluginService.Execute( Hook.OnUserInserted, user );
		}

		public void Update( User user )
		{
			// Usernames cannot change because local rows are matched to provider and Active
			// Directory accounts by username.
			if ( user.IsSystemUser ) {
				throw new InvalidOperationException( "System users can not be updated." );
			}

			User oldUser = Get( user.ID );
			if ( oldUser == null ) {
				throw new ArgumentException( "Could not find user to update.", "user" );
			}

			if ( oldUser.Username != user.Username ) {
				throw new InvalidOperationException( "Cannot change username." );
			}

			// The hook receives both the stored user and the incoming user before validation.
			_pluginService.Execute( Hook.OnUserUpdate, oldUser, user );

			ValidationRunner.Validate( user );

			//Non-Membership user
			if ( user.IsWindowsUser ) {
				_userRepository.Update( user );
			}
			//Update membership User
			else {
				try {
					MembershipProvider provider = Membership.Providers[user.ProviderName];
					// The provider account is found by the stored username. Only Comment, Email
					// and IsApproved are pushed to it.
					MembershipUser membershipUser = provider.GetUser( oldUser.Username, false );
					membershipUser.Comment = user.Comment;
					membershipUser.Email = user.Email;
					membershipUser.IsApproved = user.IsApproved;
					provider.UpdateUser( membershipUser );
				} catch {
				}

				_userRepository.Update( user );
			}

			// The cache receives both the old and the new user, which lets it handle entries keyed
			// on either one.
			_cacheService.OnUserUpdated( oldUser, user );

			_pluginService.Execute( Hook.OnUserUpdated, oldUser, user );
		}

		#endregion

		#region Search

		public PagedList<User> Search( UserQuery query )
		{
			// Sort items are filtered against the known user columns before the query runs. The
			// measured repository time is written back onto the query.
			query.CleanupSortItems( UserColumn.Columns );

			Stopwatch stopwatch = new Stopwatch();

			stopwatch.Start();
			PagedList<User> items = _userRepository.Search( query );
			stopwatch.Stop();

			query.ExecutionTime = stopwatch.Elapsed;

			return items;
		}

		#endregion

		#region Role

		public Role GetRole( int id )
		{
			Role role = _cacheService.OnRoleLoad( id );
			if ( role == null ) {
				role = _roleRepository.Get( id );
				_cacheService.OnRoleLoaded( role );
			}

			return role;
		}

		public Role GetRole( Guid guid )
		{
			// Looks up the role by Guid and by name without going through the cache.
			return _roleRepository.Get( guid );
		}

		public Role GetRole( string name )
		{
			Role role = _roleRepository.Get( name );

			return role;
		}

		/// <summary>
		/// Cached per user. On a miss, the query includes system roles, and it searches Windows
		/// roles only when the user is a Windows user.
		/// </summary>
		public List<Role> GetRolesByUser( int id )
		{
			List<Role> roles = _cacheService.OnRolesLoad( id );

			if ( roles == null ) {
				User user = Get( id );

				RoleQuery query = new RoleQuery();
				query.IncludeSystemRoles = true;
				query.SearchWindowsRoles = user.IsWindowsUser;
				query.Users.Add( id );
				roles = Search( query );

				_cacheService.OnRolesLoaded( id, roles );
			}

			return roles;
		}

		public void InsertRole( Role role )
		{
			ValidationRunner.Validate( role );

			_roleRepository.Insert( role );
		}

		public void RemoveRole( int id )
		{
			if ( id < 0 ) {
				throw new Exception( "System roles can not be removed." );
			}

			_roleRepository.Remove( id );
			_cacheService.OnRoleRemoved( id );
		}

		public PagedList<Role> Search( RoleQuery query )
		{
			query.CleanupSortItems( RoleColumn.Columns );

			Stopwatch stopwatch = new Stopwatch();

			stopwatch.Start();
			PagedList<Role> items = _roleRepository.Search( query );
			stopwatch.Stop();

			query.ExecutionTime = stopwatch.Elapsed;

			return items;
		}

		public void UpdateRole( Role role )
		{
			if ( role.IsSystemRole ) {
				throw new Exception( "System roles can not be updated." );
			}

			// The Modified stamp is set to the current UTC time before validation, replacing any
			// value the caller set.
			role.Modified = DateTime.UtcNow;

			ValidationRunner.Validate( role );

			_roleRepository.Update( role );
			_cacheService.OnRoleUpdated( role.ID );
		}

		#endregion

		#region RoleUser

		public void AddUserToRole( int userID, int roleID )
		{
			if ( userID < 0 ) {
				throw new InvalidOperationException( "System users can not be added to roles." );
			}

			if ( roleID < 0 ) {
				throw new InvalidOperationException( "Can not add user to system role." );
			}

			// The cache is told about the user, not the role, because role lists are cached per
			// user.
			_roleRepository.AddUserToRole( userID, roleID );
			_cacheService.OnUserAddedToRole( userID );
		}

		public void RemoveUserFromRole( int userID, int roleID )
		{
			if ( userID < 0 ) {
				throw new InvalidOperationException( "System users can not be removed from roles." );
			}

			if ( roleID < 0 ) {
				throw new InvalidOperationException( "Can not remove user from system roles." );
			}

			_roleRepository.RemoveUserFromRole( userID, roleID );
			_cacheService.OnUserRemovedFromRole( userID );
		}

		#endregion
	}
}
