using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Security.Principal;
using System.Web.Script.Serialization;
using Sysazo.Core.Collections;
using Sysazo.Core.Services;

namespace Sysazo.Core.Model
{
    /// <summary>
    /// A user. Users with a negative ID are system users (anonymous); users with a Guid come from Active Directory,
    /// the others from a membership provider.
    /// </summary>
    [Serializable]
    public class User : IPrincipal
    {
        private IList<Role> _roles;

        public User()
        {
            Created = DateTime.UtcNow;
            MetaData = new PersistableDictionary();
        }

        public int ID { get; set; }

        [Required]
        public string Username { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public string Comment { get; set; }

        public bool IsAdmin { get; set; }

        public bool IsApproved { get; set; }

        public bool IsDeleted { get; set; }

        public bool IsLockedOut { get; set; }

        public DateTime Created { get; set; }

        public DateTime? LastLogin { get; set; }

        public DateTime? LastSync { get; set; }

        /// <summary>
        /// The Active Directory object id of a Windows user.
        /// </summary>
        public Guid? Guid { get; set; }

        public string ApplicationName { get; set; }

        public string ProviderName { get; set; }

        public string ProviderUserKey { get; set; }

        public PersistableDictionary MetaData { get; set; }

        /// <summary>
        /// The identity of the user in the current request.
        /// </summary>
        [ScriptIgnore]
        public IIdentity Identity { get; set; }

        [ScriptIgnore]
        public IList<Role> Roles
        {
            get { return _roles ?? (_roles = ServiceLocator.Get<UserService>().GetRolesByUser(ID)); }
            set { _roles = value; }
        }

        public bool IsInRole(string role)
        {
            return Roles.Any(x => x.Name == role);
        }

        public string DisplayName
        {
            get { return String.IsNullOrEmpty(Name) ? Username : Name; }
        }

        public bool IsSystemUser
        {
            get { return ID < 0; }
        }

        public bool IsWindowsUser
        {
            get { return Guid != null; }
        }
    }
}
