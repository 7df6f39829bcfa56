/*
 * Declares role storage: roles are looked up by integer ID, Guid or name, searched in pages by
 * RoleQuery, and linked to users through user and role ID pairs.
 */
using System;
using Sysazo.Core.Collections;
using Sysazo.Core.Model;
using Sysazo.Core.Search;

namespace Sysazo.Core.Repositories
{
    public interface IRoleRepository
    {
        void AddUserToRole(int userID, int roleID);

        Role Get(int id);

        Role Get(Guid guid);

        Role Get(string name);

        void Insert(Role role);

        void Remove(int id);

        void RemoveUserFromRole(int userID, int roleID);

        PagedList<Role> Search(RoleQuery query);

        void Update(Role role);
    }
}
