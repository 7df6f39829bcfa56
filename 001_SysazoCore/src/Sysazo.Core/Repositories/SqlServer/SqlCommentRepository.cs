/*
 * Reads and writes comment rows in the SQL Server table dbo.Comment through the Enterprise Library
 * Data block. Each method creates a database from the default configuration and runs one
 * parameterized command. Every read maps rows through Fill, which reads columns by position using
 * the CommentColumn ordinals, so each SELECT list keeps that order. Search builds its SQL from a
 * template with {top}, {orderby}, {join} and {where} placeholders, collecting joins and filters
 * from the query object and substituting them at the end. It may also prepend a recursive content
 * subtree statement and append a total count statement. Remove deletes a comment together with all
 * replies beneath it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;

using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Search;
using Sysazo.Core.Security;
using Sysazo.Core.Services;

namespace Sysazo.Core.Repositories.SqlServer
{
  public class SqlCommentRepository : ICommentRepository
  {
    /// <summary>
    /// The ordinals match the column order of CommentColumns and of every SELECT list here. Fill
    /// casts these members to column indexes, and GetOrderByTerm accepts only these names for
    /// sorting, so adding or moving a member must be mirrored in the SQL.
    /// </summary>
    private enum CommentColumn
    {
      ID,
      ParentID,
      ContentID,
      LanguageID,
      Title,
      Body,
      Created,
      CreatedBy,
      Modified,
      ModifiedBy,
      Name,
      Email,
      Url,
      Status
    }

    private const string CommentColumns = @"Comment.ID, Comment.ParentID, Comment.ContentID, Comment.LanguageID, Comment.Title, Comment.Body, Comment.Created, Comment.CreatedBy, Comment.Modified, Comment.ModifiedBy, Comment.Name, Comment.Email, Comment.Url, Comment.Status";

    #region ICommentRepository Members

    /// <summary>
    /// Returns the comment with the given ID, or null when no row matches. It reuses Fill by
    /// reading into a temporary list and taking its first element.
    /// </summary>
    public Comment Get(int id)
    {
      var list = new List<Comment>();

      var database = DatabaseFactory.CreateDatabase();
      var command = database.GetSqlStringCommand(
@"
SELECT Comment.ID, Comment.ParentID, Comment.ContentID, Comment.LanguageID, Comment.Title, Comment.Body, Comment.Created, Comment.CreatedBy, Comment.Modified, Comment.ModifiedBy, Comment.Name, Comment.Email, Comment.Url, Comment.Status
FROM dbo.Comment
WHERE Comment.ID = @ID");

      database.AddInParameter(command, "ID", DbType.Int32, id);

      using (var dataReader = database.ExecuteReader(command))
        Fill(dataReader, list);

      if (list.Count == 0)
        return null;

      return list[0];
    }

    /// <summary>
    /// Returns only the direct replies whose ParentID equals the argument, in no set order; deeper
    /// replies need repeated calls.
    /// </summary>
    public List<Comment> GetChildren(int parentID)
    {
      var list = new List<Comment>();

      var database = DatabaseFactory.CreateDatabase();
      var command = database.GetSqlStringCommand(
@"
SELECT Comment.ID, Comment.ParentID, Comment.ContentID, Comment.LanguageID, Comment.Title, Comment.Body, Comment.Created, Comment.CreatedBy, Comment.Modified, Comment.ModifiedBy, Comment.Name, Comment.Email, Comment.Url, Comment.Status
FROM dbo.Comment
WHERE ParentID = @ParentID");

      database.AddInParameter(command, "ParentID", DbType.Int32, parentID);

      using (var dataReader = database.ExecuteReader(command))
        Fill(dataReader, list);

      return list;
    }

    /// <summary>
    /// Counts every comment row, with no filter on content, language or status.
    /// </summary>
    public int GetCount()
    {
      var database = DatabaseFactory.CreateDatabase();
      var command = database.GetSqlStringCommand(
@"
SELECT COUNT(ID)
FROM Comment");

      return Convert.ToInt32(database.ExecuteScalar(command));
    }

    /// <summary>
    /// Returns the comments for one content item in one language, oldest first by Created.
    /// </summary>
    public List<Comment> GetByContent(int contentID, int languageID)
    {
      var list = new List<Comment>();

      var database = DatabaseFactory.CreateDatabase();
      var command = database.GetSqlStringCommand(
@"
SELECT Comment.ID, Comment.ParentID, Comment.ContentID, Comment.LanguageID, Comment.Title, Comment.Body, Comment.Created, Comment.CreatedBy, Comment.Modified, Comment.ModifiedBy, Comment.Name, Comment.Email, Comment.Url, Comment.Status
FROM dbo.Comment
WHERE ContentID = @ContentID
AND LanguageID = @LanguageID
ORDER BY Created");

      database.AddInParameter(command, "ContentID", DbType.Int32, contentID);
      database.AddInParameter(command, "LanguageID", DbType.Int32, languageID);

      using (var dataReader = database.ExecuteReader(command))
        Fill(dataReader, list);

      return list;
    }
    
    /// <summary>
    /// After the insert, the same batch selects SCOPE_IDENTITY converted to int, so the scalar
    /// comes back as Int32 and the cast below unboxes it. The new key is written back into
    /// comment.ID, and any ID already on the object is not sent.
    /// </summary>
    public void Insert(Comment comment)
    {
      var database = DatabaseFactory.CreateDatabase();
      var command = database.GetSqlStringCommand(
@"
INSERT INTO dbo.Comment (
  ParentID, ContentID, LanguageID, Title, Body, Created, CreatedBy, Modified, ModifiedBy, Name, Email, Url, Status
)
VALUES (
  @ParentID, @ContentID, @LanguageID, @Title, @Body, @Created, @CreatedBy, @Modified, @ModifiedBy, @Name, @Email, @Url, @Status
);

SELECT CONVERT(int, SCOPE_IDENTITY())");

      database.AddInParameter(command, "ParentID", DbType.Int32, comment.ParentID);
      database.AddInParameter(command, "ContentID", DbType.Int32, comment.ContentID);
      database.AddInParameter(command, "LanguageID", DbType.Int32, comment.LanguageID);
      database.AddInParameter(command, "Title", DbType.String, comment.Title);
      database.AddInParameter(command, "Body", DbType.String, comment.Body);
      database.AddInParameter(command, "Created", DbType.DateTime, comment.Created);
      database.AddInParameter(command, "CreatedBy", DbType.Int32, comment.CreatedByID);
      database.AddInParameter(command, "Modified", DbType.DateTime, comment.Modified);
      database.AddInParameter(command, "ModifiedBy", DbType.Int32, comment.ModifiedByID);
      database.AddInParameter(command, "Name", DbType.String, comment.Name);
      database.AddInParameter(command, "Email", DbType.String, comment.Email);
      database.AddInParameter(command, "Url", DbType.String, comment.Url);
      database.AddInParameter(command, "Status", DbType.Byte, comment.Status);

      comment.ID = (Int32)database.ExecuteScalar(command);
    }

    /// <summary>
    /// The recursive CTE starts at the given ID and follows ParentID links downward, so the delete
    /// removes the comment and every reply beneath it at any depth. An ID with no row deletes
    /// nothing.
    /// </summary>
    public void Remove(int id)
    {
      var database = DatabaseFactory.CreateDatabase();
      var command = database.GetSqlStringCommand(
@"
WITH Hierarchy AS (
  SELECT Comment.ID
  FROM dbo.Comment
  WHERE ID = @ID
  UNION ALL
  SELECT Comment.ID
  FROM dbo.Comment 
  JOIN Hierarchy ON Comment.ParentID = Hierarchy.ID
)
DELETE FROM dbo.Comment
WHERE EXISTS (
    SELECT ID
    FROM Hierarchy
    WHERE ID = Comment.ID
)");

      database.AddInParameter(command, "ID", DbType.Int32, id);

      database.ExecuteNonQuery(command);
    }

    /// <summary>
    /// The main select numbers rows with ROW_NUMBER over the chosen order, caps them with TOP
    /// endRow and returns those past StartRow. A second statement counts all matching rows when a
    /// count is wanted and not yet known. query.Count is updated as a side effect, and the result
    /// is a PagedList carrying the page position and total.
    /// </summary>
    public PagedList<Comment> Search(CommentQuery query)
    {
      var list = new List<Comment>();

      // Example: PageIndex 2 and PageSize 10 give startRow 20 and endRow 30, so TOP 30 feeds the
      // CTE and RowNumber > 20 keeps rows 21 to 30. PageSize 0 gives endRow 0, which drops TOP and
      // returns every row.
      var startRow = query.PageIndex * query.PageSize;
      var endRow = startRow + query.PageSize;

      var database = DatabaseFactory.CreateDatabase();
      // The text is a placeholder; the statements are assigned or appended below, depending on
      // CountOnly and query.Count.
      var command = database.GetSqlStringCommand(@" ");

      if (!query.CountOnly)
      {
        command.CommandText = @"WITH Result AS (
SELECT{top} Comment.ID, Comment.ParentID, Comment.ContentID, Comment.LanguageID, Comment.Title, Comment.Body, Comment.Created, Comment.CreatedBy, Comment.Modified, Comment.ModifiedBy, Comment.Name, Comment.Email, Comment.Url, Comment.Status, ROW_NUMBER() OVER (ORDER BY {orderby}) RowNumber
FROM dbo.Comment{join}{where}
)
SELECT Comment.ID, Comment.ParentID, Comment.ContentID, Comment.LanguageID, Comment.Title, Comment.Body, Comment.Created, Comment.CreatedBy, Comment.Modified, Comment.ModifiedBy, Comment.Name, Comment.Email, Comment.Url, Comment.Status
FROM Result AS Comment
WHERE RowNumber > @StartRow;

";
        database.AddInParameter(command, "StartRow", DbType.Int32, startRow);
      }

      // The count statement reuses the same {join} and {where} placeholders, so its total matches
      // the filtered rows of the page query. When CountOnly is set, it is the only statement.
      if (query.CountOnly || !query.Count.HasValue)
        command.CommandText += @"SELECT COUNT(*) TotalRowCount
FROM dbo.Comment{join}{where}";

      // This is a set, so the same Content join, added by the depth, root and content type
      // branches, appears only once in the SQL.
      var joins = new HashSet<string>();
      var filters = new List<string>();

      // Content scoping: the root is the given ContentID, or every top-level content item
      // (ParentID null) when none is given. MinDepth and MaxDepth then pick levels below it, with
      // depth 0 being the root itself.
      if (query.ContentID.HasValue || query.MinDepth != null || query.MaxDepth != null)
      {
        string withCommand = @"WITH SubTree AS (
SELECT Content.ID, 0 as Depth FROM Content WHERE {0}
UNION ALL
SELECT Content.ID, SubTree.Depth + 1 as Depth FROM Content JOIN SubTree ON Content.ParentId = SubTree.Id
)
SELECT ID INTO #SubTree FROM SubTree";

        if (query.ContentID.HasValue)
        {
          // MaxDepth 0 with MinDepth null or 0 means comments on the root content only, which a
          // plain column filter answers without recursion.
          if (query.MaxDepth == 0 && (query.MinDepth ?? 0) == 0)
          {
            filters.Add("Comment.ContentID = @ContentID");
            withCommand = string.Empty;
          }
          else if (query.MaxDepth == 1 && query.MinDepth == 1)
          {
            // Depth exactly 1 means the root's direct children, found with one join on
            // Content.ParentID.
            joins.Add("JOIN dbo.Content ON Content.ID = Comment.ContentID");
            filters.Add("Content.ParentID = @ContentID");
            withCommand = string.Empty;
          }
          else
            withCommand = String.Format(withCommand, "Content.ID = @ContentID");

          // The parameter is added for all three shapes above, since each of them references
          // @ContentID.
          database.AddInParameter(command, "ContentID", DbType.Int32, query.ContentID);
        }
        else
        {
          // Without a ContentID, depth 0 means comments on top-level content items, found through
          // the Content join.
          if (query.MaxDepth == 0 && (query.MinDepth ?? 0) == 0)
          {
            joins.Add("JOIN dbo.Content ON Content.ID = Comment.ContentID");
            filters.Add("Content.ParentID IS NULL");
            withCommand = string.Empty;
          }
          else
            withCommand = String.Format(withCommand, "Content.ParentID IS NULL");
        }

        // Only the general case reaches here. The subtree CTE is materialized into the temp table
        // #SubTree, optionally filtered by depth, and then joined on Comment.ContentID.
        if (!String.IsNullOrEmpty(withCommand))
        {
          // With both bounds null no depth filter is added, so the root and its whole subtree are
          // included.
          if (query.MaxDepth != null || query.MinDepth != null)
          {
            // Example: MinDepth 2 and MaxDepth 2 select Depth = 2, the grandchildren. MinDepth 1
            // with MaxDepth null takes the next branch and selects every descendant except the
            // root.
            if (query.MaxDepth == query.MinDepth)
            {
              withCommand += " WHERE Depth = @Depth";
              database.AddInParameter(command, "Depth", DbType.Int32, query.MaxDepth);
            }
            else if (query.MaxDepth == null && query.MinDepth >= 0)
            {
              withCommand += " WHERE Depth >= @MinDepth";
              database.AddInParameter(command, "MinDepth", DbType.Int32, query.MinDepth);
            }
            else if (query.MinDepth == null && query.MaxDepth > 0)
            {
              withCommand += " WHERE Depth <= @MaxDepth";
              database.AddInParameter(command, "MaxDepth", DbType.Int32, query.MaxDepth);
            }
            else
            {
              // The remaining combinations, such as MinDepth 1 with MaxDepth 3, use an inclusive
              // range.
              withCommand += " WHERE Depth BETWEEN @MinDepth AND @MaxDepth";
              database.AddInParameter(command, "MinDepth", DbType.Int32, query.MinDepth);
              database.AddInParameter(command, "MaxDepth", DbType.Int32, query.MaxDepth);
            }
          }

          // The subtree statement must run before the main and count statements so that #SubTree
          // exists when they join it. It ends in a semicolon so the following WITH begins a new
          // statement.
          command.CommandText = command.CommandText.Insert(0, withCommand + ";\r\n\r\n");
          joins.Add("JOIN dbo.#SubTree ON #SubTree.ID = Comment.ContentID");
        }
      }

      if (query.CreatedByID != null)
      {
        filters.Add("Comment.CreatedBy = @CreatedBy");
        database.AddInParameter(command, "CreatedBy", DbType.Int32, query.CreatedByID.Value);
      }

      if (!CollectionHelper.IsNullOrEmpty(query.ContentTypes))
      {
        joins.Add("JOIN dbo.Content ON Content.ID = Comment.ContentID");
        // One type uses a single parameter. Several types get numbered parameters ContentTypeID_0,
        // ContentTypeID_1 and so on in an IN list, keeping the IDs out of the SQL text.
        if (query.ContentTypes.Count == 1)
        {
          filters.Add("Content.ContentTypeID = @ContentTypeID");
          database.AddInParameter(command, "ContentTypeID", DbType.String, query.ContentTypes[0].ID);
        }
        else
        {
          var contentTypes = new List<string>();
          for (var n = 0; n < query.ContentTypes.Count; n++)
          {
            contentTypes.Add("@ContentTypeID_" + n);
            database.AddInParameter(command, "ContentTypeID_" + n, DbType.String, query.ContentTypes[n].ID);
          }
          filters.Add("Content.ContentTypeID IN (" + CollectionHelper.Join(contentTypes, ", ", x => x) + ")");
        }
      }

      if (query.LanguageID.HasValue)
      {
        // With SearchAllTranslations, the LanguageID value only switches the filter on; comments
        // in any language belonging to query.Site match instead.
        if (query.SearchAllTranslations)
        {
          joins.Add("JOIN dbo.Language ON Language.ID = Comment.LanguageID");
          filters.Add("Language.SiteID = @SiteID");
          database.AddInParameter(command, "SiteID", DbType.Int32, query.Site.ID);
        }
        else
        {
          filters.Add("Comment.LanguageID = @LanguageID");
          database.AddInParameter(command, "LanguageID", DbType.Int32, query.LanguageID);
        }
      }

      if (query.CommentStatus != null)
      {
        filters.Add("Comment.Status = @CommentStatus");
        database.AddInParameter(command, "CommentStatus", DbType.Byte, query.CommentStatus);
      }

      // A null SearchDeleted skips the Translation join entirely. True keeps comments whose
      // translation has a Deleted value, and false keeps those without one.
      if (query.SearchDeleted != null)
      {
        joins.Add("JOIN dbo.Translation ON Translation.ContentID = Comment.ContentID AND Translation.LanguageID = Comment.LanguageID AND Translation.DraftBy = Comment.DraftBy");
        if (query.SearchDeleted.Value)
          filters.Add("Translation.Deleted IS NOT NULL");
        else
          filters.Add("Translation.Deleted IS NULL");
      }

      // The leading space is needed because the template reads SELECT{top}.
      var top = endRow > 0 ? " TOP " + endRow : String.Empty;
      var orderBy = "Comment.ID";
      // The default order is by ID. A text search without an explicit order ranks by relevance,
      // which relies on the FT alias joined below. Explicit OrderBy entries each go through
      // GetOrderByTerm, which rejects anything other than a Comment column name with an optional
      // ASC or DESC.
      if (CollectionHelper.IsNullOrEmpty(query.OrderBy))
      {
        if (!string.IsNullOrEmpty(query.Text))
          orderBy = "FT.Rank DESC";
      }
      else
        orderBy = CollectionHelper.Join(query.OrderBy, ", ", x => GetOrderByTerm(Convert.ToString(x)));

      if (!String.IsNullOrEmpty(query.Text))
      {
        // CONTAINSTABLE searches Body with the normalized query text, and its Key is matched to
        // Comment.ID. The language is the LCID of the site's language code, or 0 when there is no
        // site.
        var fullText = new FullTextSearch(query.Text, FullTextSearchOptions.TrimPrefixAll);
        joins.Add("JOIN CONTAINSTABLE(dbo.Comment, Body, @Query, LANGUAGE @Language) FT ON FT.[Key] = Comment.ID");
        database.AddInParameter(command, "Language", DbType.Int32, query.Site != null ? fullText.GetLCID(query.Site.LanguageCode) : 0);
        database.AddInParameter(command, "Query", DbType.String, fullText.NormalForm);
      }

      if (query.AccessMask != null)
      {
        var permissionService = ServiceLocator.Get<PermissionService>();
        // The global mask is the user's permission on content with no specific entity, and it is
        // added to every row's own mask in the filter.
        var globalMask = permissionService.GetPermission(query.UserID, EntityType.Content, null).AccessMask;
        // Anonymous users match access control entries of the anonymous and everyone roles, or of
        // the anonymous user. Signed-in users match their own roles plus the authenticated and
        // everyone roles, or entries naming them directly.
        if (query.UserID == UserService.AnonymousID)
        {
          // For each bit from 1 to 128, the subquery gives 0 if any matching entry denies it,
          // otherwise the largest allowed value of that bit, and then sums the bits. Example: one
          // entry allows 3 and another denies 2, giving 1.
          joins.Add(@"LEFT JOIN (
  SELECT EntityID, CAST(CASE WHEN MAX(DenyMask & 1) = 1 THEN 0 ELSE Max(AllowMask & 1) END + CASE WHEN MAX(DenyMask & 2) = 2 THEN 0 ELSE Max(AllowMask & 2) END + CASE WHEN MAX(DenyMask & 4) = 4 THEN 0 ELSE Max(AllowMask & 4) END + CASE WHEN MAX(DenyMask & 8) = 8 THEN 0 ELSE Max(AllowMask & 8) END + CASE WHEN MAX(DenyMask & 16) = 16 THEN 0 ELSE Max(AllowMask & 16) END + CASE WHEN MAX(DenyMask & 32) = 32 THEN 0 ELSE Max(AllowMask & 32) END + CASE WHEN MAX(DenyMask & 64) = 64 THEN 0 ELSE Max(AllowMask & 64) END + CASE WHEN MAX(DenyMask & 128) = 128 THEN 0 ELSE Max(AllowMask & 128) END AS tinyint) AS AccessMask
  FROM dbo.AccessControlEntry 
  WHERE EntityType = @EntityType
  AND (RoleID IN (" + UserService.AnonymousID + ", " + UserService.EveryoneID + @") OR UserID = " + UserService.AnonymousID + @")
  GROUP BY EntityID
) AS Permission ON Permission.EntityID = Comment.ContentID");
          // T-SQL evaluates these bitwise operators left to right, so the content mask is OR-ed
          // with the global mask, and the row passes only if the result holds every requested bit.
          // Content with no entries gets 0 through the LEFT JOIN and ISNULL, so it depends on the
          // global mask alone.
          filters.Add("ISNULL(Permission.AccessMask, 0) | ISNULL(@GlobalMask, 0) & @AccessMask = @AccessMask");
          database.AddInParameter(command, "EntityType", DbType.Byte, EntityType.Content);
          database.AddInParameter(command, "GlobalMask", DbType.Byte, globalMask);
          database.AddInParameter(command, "AccessMask", DbType.Byte, query.AccessMask);
        }
        else
        {
          joins.Add(@"LEFT JOIN (
  SELECT EntityID, CAST(CASE WHEN MAX(DenyMask & 1) = 1 THEN 0 ELSE Max(AllowMask & 1) END + CASE WHEN MAX(DenyMask & 2) = 2 THEN 0 ELSE Max(AllowMask & 2) END + CASE WHEN MAX(DenyMask & 4) = 4 THEN 0 ELSE Max(AllowMask & 4) END + CASE WHEN MAX(DenyMask & 8) = 8 THEN 0 ELSE Max(AllowMask & 8) END + CASE WHEN MAX(DenyMask & 16) = 16 THEN 0 ELSE Max(AllowMask & 16) END + CASE WHEN MAX(DenyMask & 32) = 32 THEN 0 ELSE Max(AllowMask & 32) END + CASE WHEN MAX(DenyMask & 64) = 64 THEN 0 ELSE Max(AllowMask & 64) END + CASE WHEN MAX(DenyMask & 128) = 128 THEN 0 ELSE Max(AllowMask & 128) END AS tinyint) AS AccessMask
  FROM dbo.AccessControlEntry 
  WHERE EntityType = @EntityType
  AND (RoleID IN (SELECT RoleID FROM UserRole WHERE UserID = @UserID UNION SELECT " + UserService.AuthenticatedID + @" UNION SELECT " + UserService.EveryoneID + @") OR UserID = @UserID)
  GROUP BY EntityID
) AS Permission ON Permission.EntityID = Comment.ContentID");
          filters.Add("ISNULL(Permission.AccessMask, 0) | ISNULL(@GlobalMask, 0) & @AccessMask = @AccessMask");
          database.AddInParameter(command, "UserID", DbType.Int32, query.UserID);
          database.AddInParameter(command, "EntityType", DbType.Byte, EntityType.Content);
          database.AddInParameter(command, "GlobalMask", DbType.Byte, globalMask);
          database.AddInParameter(command, "AccessMask", DbType.Byte, query.AccessMask);
        }
      }

      // Each join and filter starts on its own line. With none, the placeholders become empty
      // strings so the template stays valid.
      var joinString = string.Empty;
      if (!CollectionHelper.IsNullOrEmpty(joins))
        joinString = Environment.NewLine + CollectionHelper.Join(joins, Environment.NewLine, x => x);
      var whereString = string.Empty;
      if (!CollectionHelper.IsNullOrEmpty(filters))
        whereString = Environment.NewLine + "WHERE " + CollectionHelper.Join(filters, Environment.NewLine + "AND ", x => x);
      // NamedFormat substitutes the four placeholders in every statement of the text, including
      // the appended count statement.
      command.CommandText = StringHelper.NamedFormat(command.CommandText, new
      {
        top,
        orderby = orderBy,
        join = joinString,
        where = whereString
      });

      // When CountOnly is set, the only result is the count. Otherwise the page rows come first,
      // followed by the total if the count statement was appended.
      using (var dataReader = database.ExecuteReader(command))
      {
        if (query.CountOnly)
        {
          dataReader.Read();
          query.Count = dataReader.GetInt32(0);
        }
        else
        {
          Fill(dataReader, list);
          // When no count statement ran, query.Count keeps its earlier value. The exception is an
          // unpaged query (PageSize 0), which takes the row count, since every row was returned.
          if (dataReader.NextResult() && dataReader.Read())
            query.Count = dataReader.GetInt32(0);
          else if (query.PageSize == 0)
            query.Count = list.Count;
        }
      }

      // A Count that is still null yields a total of 0.
      return new PagedList<Comment>(list, query.PageIndex, query.PageSize, query.Count ?? 0);
    }
    
    /// <summary>
    /// Overwrites every column of the row with a matching ID, including Created and CreatedBy, so
    /// fields left at their defaults on the object replace the stored values. No row changes when
    /// the ID is absent.
    /// </summary>
    public void Update(Comment comment)
    {
      var database = DatabaseFactory.CreateDatabase();
      var command = database.GetSqlStringCommand(
@"
UPDATE dbo.Comment SET
  ParentID = @ParentID, 
  ContentID = @ContentID, 
  LanguageID = @LanguageID, 
  Title = @Title, 
  Body = @Body, 
  Created = @Created, 
  CreatedBy = @CreatedBy, 
  Modified = @Modified, 
  ModifiedBy = @ModifiedBy, 
  Name = @Name, 
  Email = @Email, 
  Url = @Url, 
  Status = @Status
WHERE ID = @ID
");

      database.AddInParameter(command, "ID", DbType.Int32, comment.ID);
      database.AddInParameter(command, "ParentID", DbType.Int32, comment.ParentID);
      database.AddInParameter(command, "ContentID", DbType.Int32, comment.ContentID);
      database.AddInParameter(command, "LanguageID", DbType.Int32, comment.LanguageID);
      database.AddInParameter(command, "Title", DbType.String, comment.Title);
      database.AddInParameter(command, "Body", DbType.String, comment.Body);
      database.AddInParameter(command, "Created", DbType.DateTime, comment.Created);
      database.AddInParameter(command, "CreatedBy", DbType.Int32, comment.CreatedByID);
      database.AddInParameter(command, "Modified", DbType.DateTime, comment.Modified);
      database.AddInParameter(command, "ModifiedBy", DbType.Int32, comment.ModifiedByID);
      database.AddInParameter(command, "Name", DbType.String, comment.Name);
      database.AddInParameter(command, "Email", DbType.String, comment.Email);
      database.AddInParameter(command, "Url", DbType.String, comment.Url);
      database.AddInParameter(command, "Status", DbType.Byte, comment.Status);

      database.ExecuteNonQuery(command);
    }

    #endregion

    /// <summary>
    /// Turns one sort term such as "created desc" into "Comment.Created DESC". It splits on
    /// whitespace and matches the first word, ignoring case, against the CommentColumn names. Any
    /// other shape throws ArgumentException: null or blank input, more than two words, an unknown
    /// column, or a direction other than ASC or DESC, where the break falls through to the throw.
    /// Only enum names reach the SQL text.
    /// </summary>
    private static string GetOrderByTerm(string term)
    {
      var parts = (term ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
      if (parts.Length == 1 || parts.Length == 2)
      {
        foreach (var name in Enum.GetNames(typeof(CommentColumn)))
        {
          if (!string.Equals(name, parts[0], StringComparison.OrdinalIgnoreCase))
            continue;
          if (parts.Length == 1)
            return "Comment." + name;
          if (string.Equals(parts[1], "ASC", StringComparison.OrdinalIgnoreCase))
            return "Comment." + name + " ASC";
          if (string.Equals(parts[1], "DESC", StringComparison.OrdinalIgnoreCase))
            return "Comment." + name + " DESC";
          break;
        }
      }
      throw new ArgumentException("Invalid sort order: " + term);
    }

    /// <summary>
    /// Appends one Comment per remaining row, reading columns by the CommentColumn ordinals, so the
    /// reader's columns must come in that order. The first result set of Search qualifies because
    /// its outer select lists them first. ParentID, Title, Name, Email and Url may be NULL and map
    /// to null; any other column that is NULL makes its Get call throw.
    /// </summary>
    protected void Fill(IDataReader dr, List<Comment> list)
    {
      Comment item = null;
      while (dr.Read())
      {
        item = new Comment();
        item.ID = dr.GetInt32((int)CommentColumn.ID);
        item.ParentID = dr.IsDBNull((int)CommentColumn.ParentID) ? null : (int?)dr.GetInt32((int)CommentColumn.ParentID);
        item.ContentID = dr.GetInt32((int)CommentColumn.ContentID);
        item.LanguageID = dr.GetInt32((int)CommentColumn.LanguageID);
        item.Title = dr.IsDBNull((int)CommentColumn.Title) ? null : dr.GetString((int)CommentColumn.Title);
        item.Body = dr.GetString((int)CommentColumn.Body);
        item.Created = dr.GetDateTime((int)CommentColumn.Created);
        item.CreatedByID = dr.GetInt32((int)CommentColumn.CreatedBy);
        item.Modified = dr.GetDateTime((int)CommentColumn.Modified);
        item.ModifiedByID = dr.GetInt32((int)CommentColumn.ModifiedBy);
        item.Name = dr.IsDBNull((int)CommentColumn.Name) ? null : dr.GetString((int)CommentColumn.Name);
        item.Email = dr.IsDBNull((int)CommentColumn.Email) ? null : dr.GetString((int)CommentColumn.Email);
        item.Url = dr.IsDBNull((int)CommentColumn.Url) ? null : dr.GetString((int)CommentColumn.Url);
        // Status is stored as a byte and cast to CommentStatus, matching the DbType.Byte used in
        // Insert and Update.
        item.Status = (CommentStatus)dr.GetByte((int)CommentColumn.Status);
        list.Add(item);
      }
    }
  }
}
