/*
 * Declares user storage: get by ID, insert, update, paged search, and lookups scoped by provider
 * and application name. A username yields at most one nullable ID, while an email may yield
 * several IDs.
 */
using System.Collections.Generic;
using Sysazo.Core.Collections;
using Sysazo.Core.Model;
using Sysazo.Core.Search;

namespace Sysazo.Core.Repositories
{
    public interface IUserRepository
    {
        User Get(int id);

        int? GetByUsername(string username, string providerName, string applicationName);

        IList<int> GetByEmail(string email, string providerName, string applicationName);

        void Insert(User user);

        PagedList<User> Search(UserQuery query);

        void Update(User user);
    }
}
