/*
 * Holds the rights granted on an entity type, or on one entity of it by ID; the constructor sets
 * all three values, and nothing can change them afterwards.
 */
using System;

namespace Sysazo.Core.Security
{
    /// <summary>
    /// The rights a user has on an entity.
    /// </summary>
    [Serializable]
    public class Permission
    {
        public Permission(EntityType entityType, int? entityID, AccessMask accessMask)
        {
            EntityType = entityType;
            EntityID = entityID;
            AccessMask = accessMask;
        }

        public EntityType EntityType { get; private set; }

        public int? EntityID { get; private set; }

        public AccessMask AccessMask { get; private set; }
    }
}
