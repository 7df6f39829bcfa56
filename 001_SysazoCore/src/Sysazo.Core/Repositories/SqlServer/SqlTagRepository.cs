/*
 * Reads and changes tags in SQL Server through Enterprise Library, and each method gets a fresh
 * Database from DatabaseFactory. Tags are rows in dbo.Tag, one per language and name. Their links
 * to content versions are rows in dbo.TranslationTag keyed by ContentID, LanguageID and DraftBy,
 * where DraftBy is the modifying user's ID for a draft and 0 otherwise. Get lists the tag names of
 * one version, and GetTopTags counts tag use over published translations the current user may
 * read. Remove and Rename edit dbo.Tag, while Set replaces a version's tags and drops tags left
 * unlinked, with multi-statement writes run inside a TransactionScope.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Transactions;
using Sysazo.Core.Helpers;
using Sysazo.Core.Services;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Unity;
using Sysazo.Core.Model;
using Sysazo.Core.Security;

namespace Sysazo.Core.Repositories.SqlServer
{
    /// <summary>
    /// Holds no fields, so calls share nothing but the database.
    /// </summary>
    public class SqlTagRepository : ITagRepository
    {

        #region ITagRepository Members

        /// <summary>
        /// Returns the sorted tag names of one content version, or an empty list when it has none.
        /// Like Set, it picks the version from content.IsDraft, so both methods read and write the
        /// same rows.
        /// </summary>
        public List<string> Get(Model.Content content)
        {

            var result = new List<string>();

            Database database = DatabaseFactory.CreateDatabase();
            DbCommand command = database.GetSqlStringCommand(@"
SELECT Tag.Name
FROM dbo.Tag JOIN dbo.TranslationTag ON Tag.ID = TranslationTag.TagID
WHERE TranslationTag.ContentID = @ContentID
AND TranslationTag.LanguageID = @LanguageID
AND TranslationTag.DraftBy = @DraftBy
ORDER BY Tag.Name");

            database.AddInParameter(command, "ContentID", DbType.Int32, content.ID);
            database.AddInParameter(command, "LanguageID", DbType.Int32, content.LanguageID);
            // A draft edited by user 12 is stored and read with DraftBy 12, and a non-draft with
            // DraftBy 0.
            database.AddInParameter(command, "DraftBy", DbType.Int32, content.IsDraft ? content.ModifiedByID : 0);

            using (var reader = database.ExecuteReader(command))
            {
                while (reader.Read())
                {
                    result.Add(reader.GetString(0));
                }
            }

            return result;

        }

        /// <summary>
        /// Counts tag uses and returns tags by descending count, optionally narrowed to a content
        /// subtree, a language, some content types and a top count. The SQL text holds {subtree},
        /// {top}, {join} and {where} placeholders. These are filled only after every fragment and
        /// parameter is collected, so parameters can be added before the text is final.
        /// </summary>
        public IList<Tag> GetTopTags(int? contentID, int? languageID, IList<ContentType> contentTypes, int? count)
        {

            IList<Tag> result = new List<Tag>();
            Database database = DatabaseFactory.CreateDatabase();

            var command = database.GetSqlStringCommand(@"{subtree}
SELECT{top} Tag.Name, COUNT(*) AS Count
FROM dbo.Tag 
JOIN dbo.TranslationTag ON TranslationTag.TagID = Tag.ID
JOIN dbo.Translation ON Translation.ContentID = TranslationTag.ContentID AND Translation.LanguageID = TranslationTag.LanguageID AND Translation.DraftBy = TranslationTag.DraftBy{join}{where}
GROUP BY Tag.Name
ORDER BY Count(*) DESC");

            var joins = new List<string>();
            var wheres = new List<string>();

            var subtree = string.Empty;

            // With a content ID, a recursive CTE collects that item and all its descendants
            // through ParentID, and the join keeps only translations of those items.
            if (contentID.HasValue)
            {
                subtree = @"WITH Hierarchy AS (
  SELECT Content.ID
  FROM dbo.Content
  WHERE ID = @ContentID
  UNION ALL
  SELECT Content.ID
  FROM dbo.Content 
  JOIN Hierarchy ON Content.ParentID = Hierarchy.ID
)";
                joins.Add("JOIN Hierarchy ON Hierarchy.ID = Translation.ContentID");
                database.AddInParameter(command, "ContentID", DbType.Int32, contentID);
            }

            if (languageID.HasValue)
            {
                wheres.Add("Translation.LanguageID = @LanguageId");
                database.AddInParameter(command, "LanguageID", DbType.Int32, languageID);
            }

            // Null or empty contentTypes adds neither the dbo.Content join nor a type filter.
            if (!CollectionHelper.IsNullOrEmpty(contentTypes))
            {
                joins.Add("JOIN dbo.Content ON Content.ID = Translation.ContentID");
                if (contentTypes.Count == 1)
                {
                    wheres.Add("Content.ContentTypeID = @ContentTypeID");
                    database.AddInParameter(command, "ContentTypeID", DbType.String, contentTypes[0].ID);
                }
                else
                {
                    // Several types get numbered parameters, so three types yield
                    // "Content.ContentTypeID IN (@ContentTypeID_0, @ContentTypeID_1,
                    // @ContentTypeID_2)".
                    var contenttypeParameters = new List<string>();
                    for (var i = 0; i < contentTypes.Count; i++)
                    {
                        contenttypeParameters.Add("@ContentTypeID_" + i);
                        database.AddInParameter(command, "ContentTypeID_" + i, DbType.String, contentTypes[i].ID);
                    }
                    wheres.Add("Content.ContentTypeID IN (" + CollectionHelper.Join(contenttypeParameters, ", ", x => x) + ")");
                }
            }

            // These filters are added on every call: the translation must be not deleted, not a
            // draft (DraftBy 0), published, and inside its PublishedFrom/PublishedTo window at the
            // current UTC time.
            wheres.Add("Translation.Deleted IS NULL");
            wheres.Add("Translation.DraftBy = 0");
            wheres.Add("Translation.IsPublished = 1");
            wheres.Add("(Translation.PublishedFrom IS NULL OR Translation.PublishedFrom <= @Now)");
            wheres.Add("(Translation.PublishedTo IS NULL OR Translation.PublishedTo >= @Now)");
            database.AddInParameter(command, "Now", DbType.DateTime, DateTime.UtcNow);

            // Anonymous or unauthenticated users are matched against entries for the anonymous and
            // everyone roles or the anonymous user. Other non-admins are matched against their own
            // roles, the authenticated and everyone roles, and their own user ID. Admins get no
            // permission join or filter at all.
            if (SysazoContext.Current.User.ID == UserService.AnonymousID || !SysazoContext.Current.User.Identity.IsAuthenticated)
            {
                var permissionService = ServiceLocator.Get<PermissionService>();
                var globalMask = permissionService.GetPermission(SysazoContext.Current.User.ID, EntityType.Content, null).AccessMask;
                // The derived table folds all matching access entries of a content item into one
                // mask, one bit at a time for eight bits. A bit is 0 if any entry denies it,
                // otherwise 1 if any entry allows it. For example, entries allowing 3 and denying
                // 2 give AccessMask 1.
                joins.Add(@"LEFT JOIN (
  SELECT EntityID, CAST(CASE WHEN MAX(DenyMask & 1) = 1 THEN 0 ELSE Max(AllowMask & 1) END + CASE WHEN MAX(DenyMask & 2) = 2 THEN 0 ELSE Max(AllowMask & 2) END + CASE WHEN MAX(DenyMask & 4) = 4 THEN 0 ELSE Max(AllowMask & 4) END + CASE WHEN MAX(DenyMask & 8) = 8 THEN 0 ELSE Max(AllowMask & 8) END + CASE WHEN MAX(DenyMask & 16) = 16 THEN 0 ELSE Max(AllowMask & 16) END + CASE WHEN MAX(DenyMask & 32) = 32 THEN 0 ELSE Max(AllowMask & 32) END + CASE WHEN MAX(DenyMask & 64) = 64 THEN 0 ELSE Max(AllowMask & 64) END + CASE WHEN MAX(DenyMask & 128) = 128 THEN 0 ELSE Max(AllowMask & 128) END AS tinyint) AS AccessMask
  FROM dbo.AccessControlEntry 
  WHERE EntityType = @EntityType
  AND (RoleID IN (" + UserService.AnonymousID + ", " + UserService.EveryoneID + ") OR UserID = " + UserService.AnonymousID + @")
  GROUP BY EntityID
) AS Permission ON Permission.EntityID = Translation.ContentID");
                // Content with no matching entries yields 0 through ISNULL, so whether it shows
                // then rests on @GlobalMask, the user's global content permission, combined with
                // the required AccessMask.Read bits.
                wheres.Add("ISNULL(Permission.AccessMask, 0) | ISNULL(@GlobalMask, 0) & @AccessMask = @AccessMask");
                database.AddInParameter(command, "EntityType", DbType.Byte, EntityType.Content);
                database.AddInParameter(command, "GlobalMask", DbType.Byte, globalMask);
                database.AddInParameter(command, "AccessMask", DbType.Byte, AccessMask.Read);
            }
            else
            if (!SysazoContext.Current.User.IsAdmin)
            {
                var permissionService = ServiceLocator.Get<PermissionService>();
                var globalMask = permissionService.GetPermission(SysazoContext.Current.User.ID, EntityType.Content, null).AccessMask;
                joins.Add(@"LEFT JOIN (
  SELECT EntityID, CAST(CASE WHEN MAX(DenyMask & 1) = 1 THEN 0 ELSE Max(AllowMask & 1) END + CASE WHEN MAX(DenyMask & 2) = 2 THEN 0 ELSE Max(AllowMask & 2) END + CASE WHEN MAX(DenyMask & 4) = 4 THEN 0 ELSE Max(AllowMask & 4) END + CASE WHEN MAX(DenyMask & 8) = 8 THEN 0 ELSE Max(AllowMask & 8) END + CASE WHEN MAX(DenyMask & 16) = 16 THEN 0 ELSE Max(AllowMask & 16) END + CASE WHEN MAX(DenyMask & 32) = 32 THEN 0 ELSE Max(AllowMask & 32) END + CASE WHEN MAX(DenyMask & 64) = 64 THEN 0 ELSE Max(AllowMask & 64) END + CASE WHEN MAX(DenyMask & 128) = 128 THEN 0 ELSE Max(AllowMask & 128) END AS tinyint) AS AccessMask
  FROM dbo.AccessControlEntry 
  WHERE EntityType = @EntityType
  AND (RoleID IN (SELECT RoleID FROM UserRole WHERE UserID = @UserID UNION SELECT " + UserService.AuthenticatedID + " UNION SELECT " + UserService.EveryoneID + @") OR UserID = @UserID)
  GROUP BY EntityID
) AS Permission ON Permission.EntityID = Translation.ContentID");

                wheres.Add("ISNULL(Permission.AccessMask, 0) | ISNULL(@GlobalMask, 0) & @AccessMask = @AccessMask");
                database.AddInParameter(command, "UserID", DbType.Int32, SysazoContext.Current.User.ID);
                database.AddInParameter(command, "EntityType", DbType.Byte, EntityType.Content);
                database.AddInParameter(command, "GlobalMask", DbType.Byte, globalMask);
                database.AddInParameter(command, "AccessMask", DbType.Byte, AccessMask.Read);
            }

            // A null count leaves out TOP, while count 10 gives "SELECT TOP 10".
            var topString = count != null ? " TOP " + count : string.Empty;
            var joinString = string.Empty;
            if (!CollectionHelper.IsNullOrEmpty(joins))
            {
                joinString = Environment.NewLine + CollectionHelper.Join(joins, Environment.NewLine, x => x);
            }
            var whereString = string.Empty;
            // The where list is never empty here, since the publication filters above are always
            // added.
            if (!CollectionHelper.IsNullOrEmpty(wheres))
            {
                whereString = Environment.NewLine + "WHERE " + CollectionHelper.Join(wheres, Environment.NewLine + "AND ", x => x);
            }

            // NamedFormat fills each placeholder from the anonymous object's property of the same
            // name.
            command.CommandText = command.CommandText.NamedFormat(new { subtree, top = topString, join = joinString, where = whereString });

            using (var reader = database.ExecuteReader(command))
            {
                while (reader.Read())
                {
                    // Column 1 is COUNT(*) over all matching translation links for that tag name.
                    result.Add(new Tag(reader.GetString(0), reader.GetInt32(1)));
                }
            }
            return result;

        }

        /// <summary>
        /// Deletes the tag with this name in this language, and does nothing if there is none.
        /// </summary>
        public void Remove(int languageID, string name)
        {

            var database = DatabaseFactory.CreateDatabase();
            var command = database.GetSqlStringCommand(@"
DELETE FROM dbo.Tag
WHERE LanguageID = @LanguageID
AND Name = @Name");

            database.AddInParameter(command, "LanguageID", DbType.Int32, languageID);
            database.AddInParameter(command, "Name", DbType.String, name);

            database.ExecuteNonQuery(command);

        }

        /// <summary>
        /// Renames a tag within one language. One lookup command is run twice, changing only its
        /// Name parameter, to find the IDs of the new name and then of the old name. If the new
        /// name is unused, or already belongs to the same tag, the row is renamed in place;
        /// otherwise the old tag is merged into the existing one.
        /// </summary>
        public void Rename(int languageID, string oldName, string newName)
        {

            var database = DatabaseFactory.CreateDatabase();

            var command = database.GetSqlStringCommand(@"
SELECT ID
FROM dbo.Tag
WHERE Tag.LanguageID = @LanguageID
AND Tag.Name = @Name");

            database.AddInParameter(command, "LanguageID", DbType.Int32, languageID);
            database.AddInParameter(command, "Name", DbType.String, newName);

            // ExecuteScalar returns null when no row matches, and the cast to int? keeps that
            // null.
            var newID = (int?)database.ExecuteScalar(command);

            database.SetParameterValue(command, "Name", oldName);
            var oldID = (int?)database.ExecuteScalar(command);

            if (newID == null || newID == oldID)
            {

                command = database.GetSqlStringCommand(@"
UPDATE dbo.Tag
SET Name = @NewName
WHERE LanguageID = @LanguageID
AND Name = @OldName");

                database.AddInParameter(command, "NewName", DbType.String, newName);
                database.AddInParameter(command, "LanguageID", DbType.Int32, languageID);
                database.AddInParameter(command, "OldName", DbType.String, oldName);

                database.ExecuteNonQuery(command);

            }
            else
            {

                using (var scope = new TransactionScope())
                {

                    // delete double tagged
                    command = database.GetSqlStringCommand(@"
WITH DoubleTagged AS (
  SELECT ContentID, LanguageID, DraftBy
  FROM TranslationTag
  WHERE TagID IN (@OldID,@NewID)
  GROUP BY ContentID, LanguageID, DraftBy
  HAVING COUNT(*) = 2
)
DELETE FROM dbo.TranslationTag
FROM dbo.TranslationTag
JOIN DoubleTagged ON DoubleTagged.ContentID = TranslationTag.ContentID AND DoubleTagged.LanguageID = TranslationTag.LanguageID  AND DoubleTagged.DraftBy = TranslationTag.DraftBy 
WHERE TagID = @OldID;

UPDATE dbo.TranslationTag
SET TagID = @NewID
WHERE TagID = @OldID;

DELETE FROM dbo.Tag
WHERE ID = @OldID");

                    database.AddInParameter(command, "NewID", DbType.Int32, newID);
                    database.AddInParameter(command, "OldID", DbType.Int32, oldID);

                    // The first statement removes links to the old tag from versions that already
                    // carry the new tag, so the following UPDATE makes no duplicate links. The
                    // remaining links are then moved to the new tag, and the old tag row is
                    // deleted.
                    database.ExecuteNonQuery(command);

                    // Without Complete, disposing the scope rolls back all three statements.
                    scope.Complete();

                }

            }

        }

        /// <summary>
        /// Replaces the tag set of one content version inside a transaction. A null or empty list
        /// only deletes the version's links. A non-empty list is applied as one batch of
        /// statements: new names are created, missing links added, links dropped for names no
        /// longer listed, and tags that no version uses are deleted.
        /// </summary>
        public void Set(Model.Content content, IList<string> tags)
        {

            // note that translation tags are content version specific (i.e. LanguageID, DraftBy)
            // and are not affected in any way by the content being deleted etc.

            var database = DatabaseFactory.CreateDatabase();
            DbCommand command = null;

            using (var scope = new TransactionScope())
            {

                if (tags == null || tags.Count == 0)
                {

                    command = database.GetSqlStringCommand(@"
DELETE FROM dbo.TranslationTag 
WHERE ContentID = @ContentID
AND LanguageID = @LanguageID
AND DraftBy = @DraftBy");
                    database.AddInParameter(command, "ContentID", DbType.Int32, content.ID);
                    database.AddInParameter(command, "LanguageID", DbType.Int32, content.LanguageID);
                    database.AddInParameter(command, "DraftBy", DbType.Int32, content.IsDraft ? content.ModifiedByID : 0);
                    database.ExecuteNonQuery(command);

                }
                else
                {

                    // The names are loaded into a temp table, one parameter per name. COLLATE
                    // database_default lets the table's Name column be compared with dbo.Tag.Name,
                    // since a temp table would otherwise take its default collation from tempdb.
                    command = database.GetSqlStringCommand(@"
CREATE TABLE #Taglist (Name nvarchar(64) COLLATE database_default);");

                    for (int i = 0; i < tags.Count; i++)
                    {
                        command.CommandText += @"
INSERT INTO #Taglist VALUES (@Tag_" + i + ");";
                        database.AddInParameter(command, "Tag_" + i, DbType.String, tags[i]);
                    }

                    // #Tags pairs each listed name with its existing tag ID, or NULL when no tag
                    // of that name exists in this language.
                    command.CommandText += @"

SELECT Tag.Id, #Taglist.Name
INTO #Tags
FROM #Taglist
LEFT OUTER JOIN dbo.Tag ON Tag.LanguageId = @LanguageId AND Tag.Name = #Taglist.Name;";

                    // Names not yet in dbo.Tag for this language are inserted, and the UPDATE
                    // after this step fills in their new IDs, leaving no NULL ID in #Tags.
                    command.CommandText += @"

INSERT INTO dbo.Tag (LanguageID, Name)
SELECT @LanguageId, Name FROM #Tags
WHERE Name NOT IN (SELECT Name FROM Tag WHERE LanguageId = @LanguageID);";

                    command.CommandText += @"

UPDATE #Tags SET ID = Tag.Id 
FROM #Tags, dbo.Tag 
WHERE Tag.LanguageId = @LanguageId 
AND Tag.Name = #Tags.Name 
AND #Tags.ID IS NULL;";

                    // With current tags {a, b} and new list {b, c}, the link to a is deleted, c is
                    // created and linked, and b is left as it is.
                    command.CommandText += @"

DELETE FROM dbo.TranslationTag 
WHERE ContentId = @ContentId 
AND LanguageId = @LanguageId 
AND DraftBy = @DraftBy
AND TagId NOT IN (SELECT ID FROM #Tags);";

                    command.CommandText += @"

INSERT INTO TranslationTag (ContentId, LanguageID, DraftBy, TagId)
SELECT @ContentId, @LanguageID, @DraftBy, ID 
FROM #Tags
WHERE ID NOT IN (
    SELECT TagID
    FROM dbo.TranslationTag
    WHERE ContentId = @ContentId 
    AND LanguageID = @LanguageId 
    AND DraftBy = @DraftBy
);";

                    // This last step deletes any tag in any language that no TranslationTag row
                    // references, including a tag unlinked just above.
                    command.CommandText += @"

DELETE FROM dbo.Tag
WHERE NOT EXISTS (
  SELECT TagID
  FROM TranslationTag
  WHERE Tag.ID = TranslationTag.TagID
);";

                    // These parameters are added after the text is built and serve every statement
                    // in the batch.
                    database.AddInParameter(command, "ContentID", DbType.Int32, content.ID);
                    database.AddInParameter(command, "LanguageID", DbType.Int32, content.LanguageID);
                    database.AddInParameter(command, "DraftBy", DbType.Int32, content.IsDraft ? content.ModifiedByID : 0);

                    database.ExecuteNonQuery(command);

                }

                // Both branches commit here. An exception before this point disposes the scope
                // without Complete, which rolls the changes back.
                scope.Complete();

            }

        }


        #endregion

    }
}
