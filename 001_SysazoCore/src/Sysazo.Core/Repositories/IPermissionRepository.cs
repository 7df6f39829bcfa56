using System.Collections.Generic;
using Sysazo.Core.Model;
using Sysazo.Core.Security;

namespace Sysazo.Core.Repositories
{
    /// <summary>
    /// Stores access control lists: per entity, or per entity type when the entity ID is null.
    /// </summary>
    public interface IPermissionRepository
    {
        List<AccessControlEntry> GetAccessControlList(EntityType entityType, int? entityID);

        void SetAccessControlList(EntityType entityType, int? entityID, List<AccessControlEntry> acl, RecursionMethod method);
    }
}
