/*
 * Reads and replaces access control lists in dbo.AccessControlEntry. Each entry holds a role or
 * user ID with an allow mask and a deny mask, stored against an entity type and an entity ID; a
 * NULL entity ID holds the global list for that entity type. Reads and writes go through
 * EntityFilter and AddEntityParameters so that both of these cases use the same SQL.
 * SetAccessControlList replaces lists by deleting and re-inserting rows inside one
 * TransactionScope, and it can also copy a content item's list onto every item below it through
 * the recursive Descendants query.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Transactions;

using Microsoft.Practices.EnterpriseLibrary.Data;

using Sysazo.Core.Model;
using Sysazo.Core.Security;

namespace Sysazo.Core.Repositories.SqlServer
{
    /// <summary>
    /// Stores access control lists (dbo.AccessControlEntry). An entity ID of null holds the
    /// global list of an entity type.
    /// </summary>
    public class SqlPermissionRepository : IPermissionRepository
    {
        /// <summary>
        /// These are the column positions in the GetAccessControlList SELECT, and Fill reads by
        /// them.
        /// </summary>
        private enum AccessControlEntryColumn
        {
            EntityType = 0,
            EntityID,
            RoleID,
            UserID,
            AllowMask,
            DenyMask
        }

        /// <summary>
        /// The content below an item, for lists set recursively.
        /// </summary>
        private const string Descendants =
@"WITH Descendants AS (
  SELECT Content.ID
  FROM dbo.Content
  WHERE Content.ParentID = @EntityID
  UNION ALL
  SELECT Content.ID
  FROM dbo.Content
  JOIN Descendants ON Content.ParentID = Descendants.ID
)
";

        /// <summary>
        /// The SELECT column order must match AccessControlEntryColumn.
        /// </summary>
        public List<AccessControlEntry> GetAccessControlList(EntityType entityType, int? entityID)
        {
            var acl = new List<AccessControlEntry>();

            var db = DatabaseFactory.CreateDatabase();
            var cmd = db.GetSqlStringCommand(@"
SELECT AccessControlEntry.EntityType, AccessControlEntry.EntityID, AccessControlEntry.RoleID, AccessControlEntry.UserID, AccessControlEntry.AllowMask, AccessControlEntry.DenyMask
FROM dbo.AccessControlEntry
WHERE AccessControlEntry.EntityType = @EntityType
AND " + EntityFilter(entityID));
            AddEntityParameters(db, cmd, entityType, entityID);

            using (var dr = db.ExecuteReader(cmd))
            {
                this.Fill(dr, acl);
            }

            return acl;
        }

        public void SetAccessControlList(EntityType entityType, int? entityID, List<AccessControlEntry> acl, RecursionMethod method)
        {
            // Only content has descendants; ItemOnly leaves them alone.
            bool item = method != RecursionMethod.DescendantsOnly;
            // For example, ItemOnly gives item true and descendants false. DescendantsOnly on a
            // content item gives item false and descendants true. Any other method on a content
            // item gives both. For a non-content type or a null ID, descendants is always false,
            // so DescendantsOnly then changes nothing.
            bool descendants = entityType == EntityType.Content && entityID != null
                && method != RecursionMethod.ItemOnly;

            var db = DatabaseFactory.CreateDatabase();

            // All the deletes and inserts commit together when Complete runs. An exception before
            // that point disposes the scope uncompleted, and the earlier statements roll back.
            using (var scope = new TransactionScope())
            {
                // The list is replaced by deleting and then re-inserting. An empty acl therefore
                // clears the item's list.
                if (item)
                {
                    var cmd = db.GetSqlStringCommand(@"
DELETE FROM dbo.AccessControlEntry
WHERE EntityType = @EntityType
AND " + EntityFilter(entityID));
                    AddEntityParameters(db, cmd, entityType, entityID);
                    db.ExecuteNonQuery(cmd);

                    foreach (var ace in acl)
                    {
                        cmd = db.GetSqlStringCommand(@"
INSERT INTO dbo.AccessControlEntry (EntityType, EntityID, RoleID, UserID, AllowMask, DenyMask)
VALUES (@EntityType, @EntityID, @RoleID, @UserID, @AllowMask, @DenyMask)");
                        // The item's own EntityID is reused, so for a global list the inserted
                        // rows get a NULL entity ID.
                        AddEntityParameters(db, cmd, entityType, entityID);
                        AddEntryParameters(db, cmd, ace);
                        db.ExecuteNonQuery(cmd);
                    }
                }

                if (descendants)
                {
                    // Only Content rows of the descendants are cleared, because the delete matches
                    // on @EntityType as well as on ID.
                    var cmd = db.GetSqlStringCommand(Descendants + @"DELETE FROM dbo.AccessControlEntry
WHERE EntityType = @EntityType
AND EntityID IN (SELECT ID FROM Descendants)");
                    AddEntityParameters(db, cmd, entityType, entityID);
                    db.ExecuteNonQuery(cmd);

                    foreach (var ace in acl)
                    {
                        // Each entry is copied once to every descendant. For example, item 5 with
                        // children 6 and 7 and grandchild 8, given two entries, inserts six rows,
                        // each taking Descendants.ID in place of @EntityID.
                        cmd = db.GetSqlStringCommand(Descendants + @"INSERT INTO dbo.AccessControlEntry (EntityType, EntityID, RoleID, UserID, AllowMask, DenyMask)
SELECT @EntityType, Descendants.ID, @RoleID, @UserID, @AllowMask, @DenyMask
FROM Descendants");
                        AddEntityParameters(db, cmd, entityType, entityID);
                        AddEntryParameters(db, cmd, ace);
                        db.ExecuteNonQuery(cmd);
                    }
                }

                scope.Complete();
            }
        }

        private static string EntityFilter(int? entityID)
        {
            return entityID == null ? "EntityID IS NULL" : "EntityID = @EntityID";
        }

        /// <summary>
        /// The entity type is stored as a byte, and Fill casts it back with GetByte.
        /// </summary>
        private static void AddEntityParameters(Database db, DbCommand cmd, EntityType entityType, int? entityID)
        {
            db.AddInParameter(cmd, "EntityType", DbType.Byte, (byte) entityType);
            db.AddInParameter(cmd, "EntityID", DbType.Int32, entityID);
        }

        private static void AddEntryParameters(Database db, DbCommand cmd, AccessControlEntry ace)
        {
            // RoleID and UserID are nullable, so an entry may carry either a role or a user.
            db.AddInParameter(cmd, "RoleID", DbType.Int32, ace.RoleID);
            db.AddInParameter(cmd, "UserID", DbType.Int32, ace.UserID);
            // The masks are stored as single bytes, so only AccessMask flags that fit in eight
            // bits survive the round trip.
            db.AddInParameter(cmd, "AllowMask", DbType.Byte, (byte) ace.AllowMask);
            db.AddInParameter(cmd, "DenyMask", DbType.Byte, (byte) ace.DenyMask);
        }

        protected void Fill(IDataReader dr, List<AccessControlEntry> list)
        {
            while (dr.Read())
            {
                // The entity, role and user IDs map a NULL column to null. The masks and the
                // entity type are read as bytes and cast back to their enums.
                list.Add(new AccessControlEntry {
                    EntityType = (EntityType) dr.GetByte((int) AccessControlEntryColumn.EntityType),
                    EntityID = dr.IsDBNull((int) AccessControlEntryColumn.EntityID)
                                   ? null
                                   : (int?) dr.GetInt32((int) AccessControlEntryColumn.EntityID),
                    RoleID = dr.IsDBNull((int) AccessControlEntryColumn.RoleID)
                                 ? null
                                 : (int?) dr.GetInt32((int) AccessControlEntryColumn.RoleID),
                    UserID = dr.IsDBNull((int) AccessControlEntryColumn.UserID)
                                 ? null
                                 : (int?) dr.GetInt32((int) AccessControlEntryColumn.UserID),
                    AllowMask = (AccessMask) dr.GetByte((int) AccessControlEntryColumn.AllowMask),
                    DenyMask = (AccessMask) dr.GetByte((int) AccessControlEntryColumn.DenyMask)
                });
            }
        }
    }
}
