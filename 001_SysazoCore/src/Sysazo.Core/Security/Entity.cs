namespace Sysazo.Core.Security
{
    /// <summary>
    /// An entity that permissions are set on.
    /// </summary>
    public class Entity
    {
        public Entity(EntityType entityType, int id)
            : this(entityType, id, null)
        {
        }

        public Entity(EntityType entityType, int id, int? createdByID)
        {
            EntityType = entityType;
            ID = id;
            CreatedByID = createdByID;
        }

        public EntityType EntityType { get; private set; }

        public int ID { get; private set; }

        /// <summary>
        /// The user that created the entity, or null if the entity has no creator.
        /// </summary>
        public int? CreatedByID { get; private set; }
    }
}
