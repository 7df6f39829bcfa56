/*
 * Holds a role's stored fields and loads its members lazily through UserService. The member list
 * is cached in a non-serialized field, so each instance fetches it once and does not carry it
 * through serialization or cloning.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Script.Serialization;
using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Core.Services;

namespace Sysazo.Core.Model
{
    /// <summary>
    /// A role users belong to. Roles with a negative ID are the built-in system roles;
    /// roles with a Guid are synchronized from Active Directory.
    /// </summary>
    [Serializable]
    public class Role : IDeepCloneable
    {
        [NonSerialized]
        private IList<User> _users;

        public Role()
        {
            Created = Modified = DateTime.UtcNow;
            MetaData = new PersistableDictionary();
        }

        public int ID { get; set; }

        [Required]
        public string Name { get; set; }

        public string Description { get; set; }

        public DateTime Created { get; set; }

        public DateTime Modified { get; set; }

        public Guid? Guid { get; set; }

        public PersistableDictionary MetaData { get; set; }

        public bool IsSystemRole
        {
            get { return ID < 0; }
        }

        [ScriptIgnore]
        public IList<User> Users
        {
            // Passes 0 and int.MaxValue to GetByRole and caches the result; changing ID afterwards
            // does not clear the cached list.
            get { return _users ?? (_users = ServiceLocator.Get<UserService>().GetByRole(ID, 0, int.MaxValue, null)); }
        }

        public object DeepClone()
        {
            var clone = (Role)MemberwiseClone();
            // Copies MetaData by writing it to XML and reading it back, so the clone does not
            // share the dictionary with the original.
            clone.MetaData = MetaData == null ? null : PersistanceHelper.ToPersistableDictionary(MetaData.ToXml());
            clone._users = null;
            return clone;
        }
    }
}
