/*
 * Reads and writes content items in SQL Server through Enterprise Library Database commands. Each
 * item is a Content row plus Translation rows per language, where DraftBy 0 marks the published
 * row and a user ID marks that user's draft, and it may also have Version rows. Most reads run a
 * query whose column order matches the ordinal enums and pass the reader to Fill or FillVersion,
 * which create the right Content subclass through CreateInstance. Multi-language reads return one
 * row per translation sorted by language weight; SelectTranslation or SelectTranslations then
 * keeps one row per item, preferring the requested language. Search(ContentQuery) and GetArchive
 * delegate their joins and filters to BuildJoinAndWhere, and writes that span several statements
 * run inside a TransactionScope.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Search;
using Sysazo.Core.Security;
using Sysazo.Core.Services;

namespace Sysazo.Core.Repositories.SqlServer
{
  /// <summary>
  /// Keeps no state apart from the static logger: every public method creates its own Database from
  /// DatabaseFactory and its own command, so calls share nothing but the database itself.
  /// </summary>
  public class SqlContentRepository : IContentRepository
  {
    /// <summary>
    /// Logger named after the declaring type; CreateInstance is its only user, for fallback
    /// warnings and load errors.
    /// </summary>
    private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    #region LoadColumn enums
    /// <summary>
    /// Ordinals of the first three columns of every SELECT read by Fill and FillVersion; reordering
    /// a select list without updating these shifts every field read after it.
    /// </summary>
    private enum ContentColumn { ID, ParentID, ContentTypeID }
    /// <summary>
    /// Starts at 3 so the translation columns follow the three content columns; its 29 members end
    /// at BlobID = 31, which is why Fill reads Blob.Name and Blob.Size at ordinals 32 and 33.
    /// </summary>
    private enum TranslationColumn { LanguageID = 3, DraftBy, IsTransient, Slug, OrderBy, Weight, Created, CreatedBy, Deleted, DeletedBy, Commenting, DisplayInMenu, IsSearchable, AllowedChildren, Locked, LockedBy, IsPublished, PublishedFrom, PublishedTo, Template, ShortTitle, Title, Teaser, ContentData, MetaData, Modified, ModifiedBy, ChangeDescription, BlobID }
    /// <summary>
    /// Version columns start at 32 because version queries place them right after the 32 content
    /// and translation columns; the last one, BlobID, lands at 41, so FillVersion reads the blob
    /// name and size at 42 and 43.
    /// </summary>
    private enum VersionColumn { Version = 32, ShortTitle, Title, Teaser, ContentData, MetaData, Modified, ModifiedBy, ChangeDescription, BlobID }
    #endregion

    #region Construct SQL column strings
    /// <summary>
    /// Column lists reused to name CTE columns: Replace turns Content.ID into C_ID,
    /// Translation.Slug into T_Slug and Blob.Name into B_Name, so CTE results can be selected
    /// without clashing with joined tables. The order here must match the enums above.
    /// </summary>
    private const string ContentColumns = "Content.ID, Content.ParentID, Content.ContentTypeID";
    private const string TranslationColumns = "Translation.LanguageID, Translation.DraftBy, Translation.IsTransient, Translation.Slug, Translation.OrderBy, Translation.Weight, Translation.Created, Translation.CreatedBy, Translation.Deleted, Translation.DeletedBy, Translation.Commenting, Translation.DisplayInMenu, Translation.IsSearchable, Translation.AllowedChildren, Translation.Locked, Translation.LockedBy, Translation.IsPublished, Translation.PublishedFrom, Translation.PublishedTo, Translation.Template, Translation.ShortTitle, Translation.Title, Translation.Teaser, Translation.ContentData, Translation.MetaData, Translation.Modified, Translation.ModifiedBy, Translation.ChangeDescription, Translation.BlobID";
    private const string VersionColumns = "Version.Version, Version.ShortTitle, Version.Title, Version.Teaser, Version.ContentData, Version.MetaData, Version.Modified, Version.ModifiedBy, Version.ChangeDescription, Version.BlobID";
    private const string BlobColumns = "Blob.Name, Blob.Size";
    #endregion

    /// <summary>
    /// Soft-deletes an item and its whole subtree. The recursive Hierarchy CTE collects the ID and
    /// every descendant reached through ParentID, and each Translation row of those items, drafts
    /// included, is stamped with the current UTC time and the current user's ID. Content rows stay;
    /// Restore clears the two columns again and Remove deletes for real.
    /// </summary>
    public void Delete(int id)
    {
      var db = DatabaseFactory.CreateDatabase();

      var cmd = db.GetSqlStringCommand(@"
WITH Hierarchy AS (
SELECT Content.ID FROM dbo.Content WHERE ID = @ID
UNION ALL
SELECT Content.ID FROM dbo.Content JOIN Hierarchy ON Content.ParentID = Hierarchy.ID
)
UPDATE dbo.Translation SET Deleted = @Deleted, DeletedBy = @DeletedBy
WHERE EXISTS (SELECT ID FROM Hierarchy WHERE ID = Translation.ContentID)");

      db.AddInParameter(cmd, "ID", DbType.Int32, id);
      db.AddInParameter(cmd, "Deleted", DbType.DateTime, DateTime.UtcNow);
      db.AddInParameter(cmd, "DeletedBy", DbType.Int32, SysazoContext.Current.User.ID);

      db.ExecuteNonQuery(cmd);
    }

    /// <summary>
    /// Loads every item, optionally restricted to a set of content type IDs, as one Content per
    /// item in the preferred language. Returns null rather than an empty list when nothing matches.
    /// </summary>
    public List<Content> GetAll(List<string> contentTypes, int languageID)
    {
      var items = new List<Content>();
      var db = DatabaseFactory.CreateDatabase();

      // Rows come out grouped by Content.ID and, within an item, ordered by language weight, with
      // unweighted languages (COALESCE to 32767) last and Language.ID breaking ties;
      // SelectTranslations depends on that grouping. The join keeps published rows and transient
      // drafts, and {0} is where the optional WHERE clause is spliced in.
      var cmd = db.GetSqlStringCommand(@"
SELECT Content.ID, Content.ParentID, Content.ContentTypeID, 
       Translation.LanguageID, Translation.DraftBy, Translation.IsTransient, Translation.Slug, Translation.OrderBy, Translation.Weight, Translation.Created, Translation.CreatedBy, Translation.Deleted, Translation.DeletedBy, Translation.Commenting, Translation.DisplayInMenu, Translation.IsSearchable, Translation.AllowedChildren, Translation.Locked, Translation.LockedBy, Translation.IsPublished, Translation.PublishedFrom, Translation.PublishedTo, Translation.Template, Translation.ShortTitle, Translation.Title, Translation.Teaser, Translation.ContentData, Translation.MetaData, Translation.Modified, Translation.ModifiedBy, Translation.ChangeDescription, Translation.BlobID,
       Blob.Name, Blob.Size
FROM dbo.Content
JOIN dbo.Translation ON Translation.ContentID = Content.ID AND (Translation.DraftBy = 0 OR Translation.IsTransient = 1)
LEFT JOIN dbo.Blob on Blob.ID = Translation.BlobID
JOIN dbo.Language ON Language.ID = Translation.LanguageID{0}
ORDER BY Content.ID, COALESCE(Language.Weight, 32767), Language.ID");
      var joinAndWhere = string.Empty;

      // A null or empty list leaves {0} empty, so no type filter applies.
      if (!contentTypes.IsNullOrEmpty())
      {
        // One type uses a plain equality test; several get numbered parameters inside an IN list,
        // e.g. two types give IN (@ContentTypeID_0, @ContentTypeID_1).
        if (contentTypes.Count == 1)
        {
          joinAndWhere = @"
WHERE Content.ContentTypeID = @ContentTypeID";
          db.AddInParameter(cmd, "ContentTypeID", DbType.String, contentTypes[0]);
        }
        else
        {
          var parameters = new List<string>();
          for (var i = 0; i < contentTypes.Count; i++)
          {
            parameters.Add("@ContentTypeID_" + i);
            db.AddInParameter(cmd, "ContentTypeID_" + i, DbType.String, contentTypes[i]);
          }
          joinAndWhere = @"
WHERE Content.ContentTypeID IN (" + parameters.Join(", ", x => x) + ")";
        }
      }

      // The placeholder is filled after the parameters are added; only the text changes, so the
      // parameter collection is unaffected.
      cmd.CommandText = string.Format(cmd.CommandText, joinAndWhere);

      using (var dr = db.ExecuteReader(cmd))
      {
        Fill(dr, items);
      }

      // Collapses the per-language rows to one Content per item.
      return items.Count > 0 ? SelectTranslations(items, languageID) : null;
    }

    /// <summary>
    /// Loads one item by ID. All its published or transient translations are read in
    /// language-weight order, and SelectTranslation picks the requested language, else the first
    /// (highest-priority) one. Returns null when the item has no such row.
    /// </summary>
    public Content Get(int id, int languageID)
    {
      var items = new List<Content>();
      var db = DatabaseFactory.CreateDatabase();

      var cmd = db.GetSqlStringCommand(@"
SELECT Content.ID, Content.ParentID, Content.ContentTypeID, 
       Translation.LanguageID, Translation.DraftBy, Translation.IsTransient, Translation.Slug, Translation.OrderBy, Translation.Weight, Translation.Created, Translation.CreatedBy, Translation.Deleted, Translation.DeletedBy, Translation.Commenting, Translation.DisplayInMenu, Translation.IsSearchable, Translation.AllowedChildren, Translation.Locked, Translation.LockedBy, Translation.IsPublished, Translation.PublishedFrom, Translation.PublishedTo, Translation.Template, Translation.ShortTitle, Translation.Title, Translation.Teaser, Translation.ContentData, Translation.MetaData, Translation.Modified, Translation.ModifiedBy, Translation.ChangeDescription, Translation.BlobID,
       Blob.Name, Blob.Size
FROM dbo.Content
JOIN dbo.Translation ON Translation.ContentID = Content.ID AND (Translation.DraftBy = 0 OR Translation.IsTransient = 1)
LEFT JOIN dbo.Blob on Blob.ID = Translation.BlobID
JOIN dbo.Language ON Language.ID = Translation.LanguageID
WHERE Content.ID = @ID
ORDER BY COALESCE(Language.Weight, 32767), Language.ID");

      db.AddInParameter(cmd, "ID", DbType.Int32, id);

      using (var dr = db.ExecuteReader(cmd))
      {
        Fill(dr, items);
      }

      return items.Count > 0 ? SelectTranslation(items, languageID) : null;
    }

    public Content Get(string slug, int languageID)
    {
      var items = new List<Content>();
      var db = DatabaseFactory.CreateDatabase();

      var cmd = db.GetSqlStringCommand(@"
SELECT Content.ID, Content.ParentID, Content.ContentTypeID, 
       Translation.LanguageID, Translation.DraftBy, Translation.IsTransient, Translation.Slug, Translation.OrderBy, Translation.Weight, Translation.Created, Translation.CreatedBy, Translation.Deleted, Translation.DeletedBy, Translation.Commenting, Translation.DisplayInMenu, Translation.IsSearchable, Translation.AllowedChildren, Translation.Locked, Translation.LockedBy, Translation.IsPublished, Translation.PublishedFrom, Translation.PublishedTo, Translation.Template, Translation.ShortTitle, Translation.Title, Translation.Teaser, Translation.ContentData, Translation.MetaData, Translation.Modified, Translation.ModifiedBy, Translation.ChangeDescription, Translation.BlobID,
       Blob.Name, Blob.Size
FROM dbo.Content
JOIN dbo.Translation ON Translation.ContentID = Content.ID AND (Translation.DraftBy = 0 OR Translation.IsTransient = 1)
LEFT JOIN dbo.Blob on Blob.ID = Translation.BlobID
JOIN dbo.Language ON Language.ID = Translation.LanguageID
JOIN (SELECT ContentID, LanguageID
      FROM dbo.Slug
      JOIN dbo.Language ON Language.ID = Slug.LanguageID AND Language.SiteID IN (SELECT SiteID FROM Language WHERE ID = @LanguageID)
      WHERE Slug = @Slug) Slug ON Slug.ContentID = Content.ID AND Slug.LanguageID = Translation.LanguageID
ORDER BY COALESCE(Language.Weight, 32767), Language.ID");

      db.AddInParameter(cmd, "Slug", DbType.String, slug);
      db.AddInParameter(cmd, "LanguageID", DbType.Int32, languageID);

      using (var dr = db.ExecuteReader(cmd))
      {
        Fill(dr, items);
      }

      return items.Count > 0 ? SelectTranslation(items, languageID) : null;
    }

    /// <summary>
    /// Loads one stored version of a language's published translation. The settings columns come
    /// from the DraftBy = 0 Translation row; title, data, metadata, modification fields and blob
    /// come from the Version row. Returns null if the version or the published translation is
    /// absent.
    /// </summary>
    public Content GetVersion(int id, int languageID, int version)
    {
      var items = new List<Content>();
      var db = DatabaseFactory.CreateDatabase();

      // The Blob join follows Version.BlobID, not the translation's, so a document version reports
      // the file it had at that version. Column order is 32 content and translation columns, 10
      // version columns, then Blob.Name and Blob.Size, as FillVersion expects.
      var cmd = db.GetSqlStringCommand(@"
SELECT Content.ID, Content.ParentID, Content.ContentTypeID, 
       Translation.LanguageID, Translation.DraftBy, Translation.IsTransient, Translation.Slug, Translation.OrderBy, Translation.Weight, Translation.Created, Translation.CreatedBy, Translation.Deleted, Translation.DeletedBy, Translation.Commenting, Translation.DisplayInMenu, Translation.IsSearchable, Translation.AllowedChildren, Translation.Locked, Translation.LockedBy, Translation.IsPublished, Translation.PublishedFrom, Translation.PublishedTo, Translation.Template, Translation.ShortTitle, Translation.Title, Translation.Teaser, Translation.ContentData, Translation.MetaData, Translation.Modified, Translation.ModifiedBy, Translation.ChangeDescription, Translation.BlobID,
       Version.Version, Version.ShortTitle, Version.Title, Version.Teaser, Version.ContentData, Version.MetaData, Version.Modified, Version.ModifiedBy, Version.ChangeDescription, Version.BlobID,
       Blob.Name, Blob.Size
FROM dbo.Content
JOIN dbo.Translation ON Translation.ContentID = Content.ID AND Translation.LanguageID = @LanguageID AND Translation.DraftBy = 0
JOIN dbo.Version ON Version.ContentID = Translation.ContentID AND Version.LanguageID = Translation.LanguageID 
LEFT JOIN dbo.Blob on Blob.ID = Version.BlobID
WHERE Content.ID = @ID
AND Version.Version = @Version ");

      db.AddInParameter(cmd, "ID", DbType.Int32, id);
      db.AddInParameter(cmd, "LanguageID", DbType.Int32, languageID);
      db.AddInParameter(cmd, "Version", DbType.Int32, version);

      using (var dr = db.ExecuteReader(cmd))
      {
        FillVersion(dr, items);
      }

      return items.Count > 0 ? items[0] : null;
    }

    /// <summary>
    /// Lists every version of one language of an item in ascending version number, each built like
    /// GetVersion's result. Returns an empty list, not null, when there are none.
    /// </summary>
    public List<Content> GetVersions(int id, int languageID)
    {
      var items = new List<Content>();
      var db = DatabaseFactory.CreateDatabase();

      var cmd = db.GetSqlStringCommand(@"
SELECT Content.ID, Content.ParentID, Content.ContentTypeID,
       Translation.LanguageID, Translation.DraftBy, Translation.IsTransient, Translation.Slug, Translation.OrderBy, Translation.Weight, Translation.Created, Translation.CreatedBy, Translation.Deleted, Translation.DeletedBy, Translation.Commenting, Translation.DisplayInMenu, Translation.IsSearchable, Translation.AllowedChildren, Translation.Locked, Translation.LockedBy, Translation.IsPublished, Translation.PublishedFrom, Translation.PublishedTo, Translation.Template, Translation.ShortTitle, Translation.Title, Translation.Teaser, Translation.ContentData, Translation.MetaData, Translation.Modified, Translation.ModifiedBy, Translation.ChangeDescription, Translation.BlobID,
       Version.Version, Version.ShortTitle, Version.Title, Version.Teaser, Version.ContentData, Version.MetaData, Version.Modified, Version.ModifiedBy, Version.ChangeDescription, Version.BlobID,
       Blob.Name, Blob.Size
FROM dbo.Content
JOIN dbo.Translation ON Translation.ContentID = Content.ID AND Translation.LanguageID = @LanguageID AND Translation.DraftBy = 0
JOIN dbo.Version ON Version.ContentID = Translation.ContentID AND Version.LanguageID = Translation.LanguageID
LEFT JOIN dbo.Blob on Blob.ID = Version.BlobID
WHERE Content.ID = @ID
ORDER BY Version.Version");

      db.AddInParameter(cmd, "ID", DbType.Int32, id);
      db.AddInParameter(cmd, "LanguageID", DbType.Int32, languageID);

      using (var dr = db.ExecuteReader(cmd))
      {
        FillVersion(dr, items);
      }

      return items;
    }

    /// <summary>
    /// Fetches the draft a given user holds for one language of an item, the Translation row whose
    /// DraftBy equals userID, and returns the first match or null. Passing 0 would match the
    /// published row instead, since 0 marks published rows throughout this class.
    /// </summary>
    public Content GetDraft(int id, int languageID, int userID)
    {
      var items = new List<Content>();
      var db = DatabaseFactory.CreateDatabase();

      var cmd = db.GetSqlStringCommand(@"
SELECT Content.ID, Content.ParentID, Content.ContentTypeID, 
       Translation.LanguageID, Translation.DraftBy, Translation.IsTransient, Translation.Slug, Translation.OrderBy, Translation.Weight, Translation.Created, Translation.CreatedBy, Translation.Deleted, Translation.DeletedBy, Translation.Commenting, Translation.DisplayInMenu, Translation.IsSearchable, Translation.AllowedChildren, Translation.Locked, Translation.LockedBy, Translation.IsPublished, Translation.PublishedFrom, Translation.PublishedTo, Translation.Template, Translation.ShortTitle, Translation.Title, Translation.Teaser, Translation.ContentData, Translation.MetaData, Translation.Modified, Translation.ModifiedBy, Translation.ChangeDescription, Translation.BlobID,
       Blob.Name, Blob.Size
FROM dbo.Content
JOIN dbo.Translation ON Translation.ContentID = Content.ID AND Translation.LanguageID = @LanguageID AND Translation.DraftBy = @DraftBy
LEFT JOIN dbo.Blob on Blob.ID = Translation.BlobID
WHERE Content.ID = @ContentID");

      db.AddInParameter(cmd, "ContentID", DbType.Int32, id);
      db.AddInParameter(cmd, "LanguageID", DbType.Int32, languageID);
      db.AddInParameter(cmd, "DraftBy", DbType.Int32, userID);

      using (var dr = db.ExecuteReader(cmd))
      {
        Fill(dr, items);
      }

      return items.Count > 0 ? items[0] : null;
    }

    /// <summary>
    /// Returns the alias slugs stored for one language of an item, in whatever order the database
    /// yields them because the query has no ORDER BY; empty when none exist.
    /// </summary>
    public List<string> GetAliases(int contentID, int languageID)
    {
      var aliases = new List<string>();
      var db = DatabaseFactory.CreateDatabase();

      var cmd = db.GetSqlStringCommand(@"
SELECT Alias.Slug
FROM dbo.Alias
WHERE ContentID = @ContentID
AND LanguageID = @LanguageID");

      db.AddInParameter(cmd, "ContentID", DbType.Int32, contentID);
      db.AddInParameter(cmd, "LanguageID", DbType.Int32, languageID);

      using (var dr = db.ExecuteReader(cmd))
      {
        while (dr.Read())
        {
          aliases.Add(dr.GetString(0));
        }
      }

      return aliases;
    }

    /// <summary>
    /// Replaces the whole alias set for one language of an item: existing rows are deleted, then
    /// each entry of aliases is inserted. An empty list simply clears them, and duplicates in the
    /// list are not filtered out here.
    /// </summary>
    public void SetAliases(int contentID, int languageID, IList<string> aliases)
    {
      // The delete and the inserts share one TransactionScope, so a failing insert leaves the old
      // aliases in place: Complete is skipped and disposing the scope rolls back.
      using (var scope = new System.Transactions.TransactionScope())
      {
        var db = DatabaseFactory.CreateDatabase();

        var cmd = db.GetSqlStringCommand(@"
DELETE FROM dbo.Alias
WHERE Alias.ContentID = @ContentID
AND Alias.LanguageID = @LanguageID");

        db.AddInParameter(cmd, "ContentID", DbType.Int32, contentID);
        db.AddInParameter(cmd, "LanguageID", DbType.Int32, languageID);

        db.ExecuteNonQuery(cmd);

        // One insert command is prepared once and reused: ContentID and LanguageID stay fixed and
        // only the Slug parameter is reset before each execution.
        cmd = db.GetSqlStringCommand(@"
INSERT INTO dbo.Alias (ContentID, LanguageID, Slug)
VALUES (@ContentID, @LanguageID, @Slug)");

        db.AddInParameter(cmd, "ContentID", DbType.Int32, contentID);
        db.AddInParameter(cmd, "LanguageID", DbType.Int32, languageID);
        db.AddInParameter(cmd, "Slug", DbType.String);

        foreach (var alias in aliases)
        {
          db.SetParameterValue(cmd, "Slug", alias);
          db.ExecuteNonQuery(cmd);
        }

        scope.Complete();
      }
    }

    /// <summary>
    /// Builds a site's navigation tree from its root items (ParentID null) down to depth levels in
    /// depth-first order, with the roots at level 0 and one Content per item in the preferred
    /// language. A null depth means unlimited; displayInMenu, if given, keeps only items whose
    /// effective menu flags contain all of its bits.
    /// </summary>
    public List<Content> GetSitemap(int siteID, int languageID, int? depth, DisplayInMenu? displayInMenu)
    {
      List<Content> items = new List<Content>();
      var db = DatabaseFactory.CreateDatabase();

      DbCommand cmd = null;

      // Depth 0 needs no recursion: a flat query over root items whose translation language
      // belongs to the site.
      if (depth == 0 && depth != null)
      {
        cmd = db.GetSqlStringCommand(@"
SELECT Content.ID, Content.ParentID, Content.ContentTypeID,
       Translation.LanguageID, Translation.DraftBy, Translation.IsTransient, Translation.Slug, Translation.OrderBy, Translation.Weight, Translation.Created, Translation.CreatedBy, Translation.Deleted, Translation.DeletedBy, Translation.Commenting, Translation.DisplayInMenu, Translation.IsSearchable, Translation.AllowedChildren, Translation.Locked, Translation.LockedBy, Translation.IsPublished, Translation.PublishedFrom, Translation.PublishedTo, Translation.Template, Translation.ShortTitle, Translation.Title, Translation.Teaser, Translation.ContentData, Translation.MetaData, Translation.Modified, Translation.ModifiedBy, Translation.ChangeDescription, Translation.BlobID,
       Blob.Name, Blob.Size
FROM dbo.Content
JOIN dbo.Translation ON Translation.ContentID = Content.ID AND (Translation.DraftBy = 0 OR Translation.IsTransient = 1){0}
LEFT JOIN dbo.Blob ON Blob.ID = Translation.BlobID
JOIN dbo.Language ON Language.ID = Translation.LanguageID AND Language.SiteID = @SiteID
WHERE Content.ParentID IS NULL
ORDER BY Content.ID, COALESCE(Language.Weight, 32767), Language.ID");
      }
      else
      {
        // Recursive CTE: the anchor selects root items with translations in the site's languages
        // at Depth 0, and each step adds children of rows already found with Depth + 1. Lineage
        // appends each ID as 4 bytes, e.g. root 1 gives 0x00000001 and its child 5 gives
        // 0x0000000100000005, so sorting by it puts every parent directly before its subtree;
        // varbinary(400) holds 100 such IDs. Only the anchor checks the site; descendants are
        // followed through ParentID without a language join.
        cmd = db.GetSqlStringCommand(@"
WITH Sitemap (" + ContentColumns.Replace("Content.", "C_") + ", " + TranslationColumns.Replace("Translation.", "T_") + @", Depth, Lineage) AS (
  SELECT Content.ID, Content.ParentID, Content.ContentTypeID,
         Translation.LanguageID, Translation.DraftBy, Translation.IsTransient, Translation.Slug, Translation.OrderBy, Translation.Weight, Translation.Created, Translation.CreatedBy, Translation.Deleted, Translation.DeletedBy, Translation.Commenting, Translation.DisplayInMenu, Translation.IsSearchable, Translation.AllowedChildren, Translation.Locked, Translation.LockedBy, Translation.IsPublished, Translation.PublishedFrom, Translation.PublishedTo, Translation.Template, Translation.ShortTitle, Translation.Title, Translation.Teaser, Translation.ContentData, Translation.MetaData, Translation.Modified, Translation.ModifiedBy, Translation.ChangeDescription, Translation.BlobID, 
         0 as Depth, CAST(Content.ID AS varbinary(400)) AS Lineage
  FROM dbo.Content
  JOIN dbo.Translation ON Translation.ContentID = Content.ID AND (Translation.DraftBy = 0 OR Translation.IsTransient = 1){0}
  JOIN dbo.Language ON Language.ID = Translation.LanguageID AND Language.SiteID = @SiteID
  WHERE Content.ParentID IS NULL
  UNION ALL
  SELECT Content.ID, Content.ParentID, Content.ContentTypeID,
         Translation.LanguageID, Translation.DraftBy, Translation.IsTransient, Translation.Slug, Translation.OrderBy, Translation.Weight, Translation.Created, Translation.CreatedBy, Translation.Deleted, Translation.DeletedBy, Translation.Commenting, Translation.DisplayInMenu, Translation.IsSearchable, Translation.AllowedChildren, Translation.Locked, Translation.LockedBy, Translation.IsPublished, Translation.PublishedFrom, Translation.PublishedTo, Translation.Template, Translation.ShortTitle, Translation.Title, Translation.Teaser, Translation.ContentData, Translation.MetaData, Translation.Modified, Translation.ModifiedBy, Translation.ChangeDescription, Translation.BlobID, 
         Sitemap.Depth + 1 as Depth, CAST(Sitemap.Lineage + CAST(Content.ID AS binary(4)) AS varbinary(400)) AS Lineage
  FROM dbo.Content 
  JOIN dbo.Translation ON Translation.ContentID = Content.ID AND (Translation.DraftBy = 0 OR Translation.IsTransient = 1){0}
  JOIN Sitemap ON Content.ParentId = Sitemap.C_ID");

        // The depth test is appended to the recursive step's JOIN ON clause, so rows at Depth d
        // are expanded only while d < @Depth. With depth 2, roots (0) yield children (1), children
        // yield grandchildren (2), and grandchildren are not expanded, giving levels 0 to 2.
        if (depth != null)
        {
          cmd.CommandText += " AND Sitemap.Depth < @Depth";
          db.AddInParameter(cmd, "Depth", DbType.Int32, depth);
        }

        // Closes the CTE and reads it back with the C_/T_ column names in enum order, then blob
        // name and size. Language weight orders the translations inside each item so
        // SelectTranslations can pick one.
        cmd.CommandText += @"
)
SELECT " + ContentColumns.Replace("Content.", "C_") + ", " + TranslationColumns.Replace("Translation.", "T_") + @", Blob.Name, Blob.Size
FROM Sitemap
JOIN dbo.Language ON Language.ID = Sitemap.T_LanguageID
LEFT JOIN dbo.Blob ON Blob.ID = Sitemap.T_BlobID
ORDER BY Sitemap.Lineage, COALESCE(Language.Weight, 32767), Language.ID";
      }

      // Fills every {0}, one in the flat query and two in the recursive one, with either nothing
      // or a join to Extension. That join tests the translation's DisplayInMenu, or the type's
      // default when it is NULL, against the flag byte written into the text as a decimal number;
      // with flag 2 the condition reads ... & 2 = 2, requiring that bit.
      cmd.CommandText = string.Format(cmd.CommandText, displayInMenu == null ? string.Empty : @"
JOIN dbo.Extension ON Extension.ID = Content.ContentTypeID AND COALESCE(Translation.DisplayInMenu, Extension.DisplayInMenu) & " + ((byte)displayInMenu.Value).ToString("d") + " = " + ((byte)displayInMenu.Value).ToString("d"));
      db.AddInParameter(cmd, "SiteID", DbType.Int32, siteID);

      using (IDataReader dr = db.ExecuteReader(cmd))
      {
        Fill(dr, items);
      }

      // Unlike GetAll, an empty result comes back as an empty list.
      return SelectTranslations(items, languageID);
    }

    /// <summary>
    /// Same shape as GetSitemap but rooted below parentID, where level 1 is the direct children.
    /// Depth d returns levels 1 through d, and a null depth returns the whole subtree; the parent
    /// itself is never in the result.
    /// </summary>
    public List<Content> GetDescendants(int parentID, int languageID, int? depth, DisplayInMenu? displayInMenu)
    {
      List<Content> items = new List<Content>();
      var db = DatabaseFactory.CreateDatabase();

      DbCommand cmd = null;

      // Depth 1 means just the direct children, served by a flat query without recursion.
      if (depth == 1 && depth != null)
      {
        cmd = db.GetSqlStringCommand(@"
SELECT Content.ID, Content.ParentID, Content.ContentTypeID, 
       Translation.LanguageID, Translation.DraftBy, Translation.IsTransient, Translation.Slug, Translation.OrderBy, Translation.Weight, Translation.Created, Translation.CreatedBy, Translation.Deleted, Translation.DeletedBy, Translation.Commenting, Translation.DisplayInMenu, Translation.IsSearchable, Translation.AllowedChildren, Translation.Locked, Translation.LockedBy, Translation.IsPublished, Translation.PublishedFrom, Translation.PublishedTo, Translation.Template, Translation.ShortTitle, Translation.Title, Translation.Teaser, Translation.ContentData, Translation.MetaData, Translation.Modified, Translation.ModifiedBy, Translation.ChangeDescription, Translation.BlobID,
       Blob.Name, Blob.Size
FROM dbo.Content
JOIN dbo.Translation ON Translation.ContentID = Content.ID AND (Translation.DraftBy = 0 OR Translation.IsTransient = 1){0}
LEFT JOIN dbo.Blob ON Blob.ID = Translation.BlobID
JOIN dbo.Language ON Language.ID = Translation.LanguageID
WHERE Content.ParentID = @ParentID
ORDER BY Content.ID, COALESCE(Language.Weight, 32767), Language.ID");
      }
      else
      {
        // The anchor starts at Depth 1 with the children of @ParentID; Lineage works as in
        // GetSitemap and orders the result depth-first.
        cmd = db.GetSqlStringCommand(@"
WITH Descendants (" + ContentColumns.Replace("Content.", "C_") + ", " + TranslationColumns.Replace("Translation.", "T_") + @", Depth, Lineage) AS (
  SELECT Content.ID, Content.ParentID, Content.ContentTypeID,
         Translation.LanguageID, Translation.DraftBy, Translation.IsTransient, Translation.Slug, Translation.OrderBy, Translation.Weight, Translation.Created, Translation.CreatedBy, Translation.Deleted, Translation.DeletedBy, Translation.Commenting, Translation.DisplayInMenu, Translation.IsSearchable, Translation.AllowedChildren, Translation.Locked, Translation.LockedBy, Translation.IsPublished, Translation.PublishedFrom, Translation.PublishedTo, Translation.Template, Translation.ShortTitle, Translation.Title, Translation.Teaser, Translation.ContentData, Translation.MetaData, Translation.Modified, Translation.ModifiedBy, Translation.ChangeDescription, Translation.BlobID, 
         1 as Depth, CAST(Content.ID AS varbinary(400)) AS Lineage
  FROM dbo.Content
  JOIN dbo.Translation ON Translation.ContentID = Content.ID AND (Translation.DraftBy = 0 OR Translation.IsTransient = 1){0}
  WHERE Content.ParentID = @ParentID
  UNION ALL
  SELECT Content.ID, Content.ParentID, Content.ContentTypeID,
         Translation.LanguageID, Translation.DraftBy, Translation.IsTransient, Translation.Slug, Translation.OrderBy, Translation.Weight, Translation.Created, Translation.CreatedBy, Translation.Deleted, Translation.DeletedBy, Translation.Commenting, Translation.DisplayInMenu, Translation.IsSearchable, Translation.AllowedChildren, Translation.Locked, Translation.LockedBy, Translation.IsPublished, Translation.PublishedFrom, Translation.PublishedTo, Translation.Template, Translation.ShortTitle, Translation.Title, Translation.Teaser, Translation.ContentData, Translation.MetaData, Translation.Modified, Translation.ModifiedBy, Translation.ChangeDescription, Translation.BlobID, 
         Descendants.Depth + 1 as Depth, CAST(Descendants.Lineage + CAST(Content.ID AS binary(4)) AS varbinary(400)) AS Lineage
  FROM dbo.Content 
  JOIN dbo.Translation ON Translation.ContentID = Content.ID AND (Translation.DraftBy = 0 OR Translation.IsTransient = 1){0}
  JOIN Descendants ON Content.ParentId = Descendants.C_ID");

        // As in GetSitemap, the condition lands on the recursive JOIN, so depth 3 expands levels 1
        // and 2 and stops after level 3.
        if (depth != null)
        {
          cmd.CommandText += " AND Descendants.Depth < @Depth";
          db.AddInParameter(cmd, "Depth", DbType.Int32, depth);
        }

        cmd.CommandText += @"
)
SELECT " + ContentColumns.Replace("Content.", "C_") + ", " + TranslationColumns.Replace("Translation.", "T_") + @", Blob.Name, Blob.Size
FROM Descendants
LEFT JOIN dbo.Blob ON Blob.ID = Descendants.T_BlobID
JOIN dbo.Language ON Language.ID = Descendants.T_LanguageID
ORDER BY Descendants.Lineage, COALESCE(Language.Weight, 32767), Language.ID";
      }

      cmd.CommandText = string.Format(cmd.CommandText, displayInMenu == null ? string.Empty : @"
JOIN dbo.Extension ON Extension.ID = Content.ContentTypeID AND COALESCE(Translation.DisplayInMenu, Extension.DisplayInMenu) & " + ((byte)displayInMenu.Value).ToString("d") + " = " + ((byte)displayInMenu.Value).ToString("d"));
      db.AddInParameter(cmd, "ParentID", DbType.Int32, parentID);

      using (IDataReader dr = db.ExecuteReader(cmd))
      {
        Fill(dr, items);
      }

      return SelectTranslations(items, languageID);
    }

    /// <summary>
    /// Returns the chain of ancestors of an item, root first and excluding the item itself, each in
    /// the preferred language.
    /// </summary>
    public List<Content> GetAncestors(int id, int languageID)
    {
      List<Content> items = new List<Content>();
      var db = DatabaseFactory.CreateDatabase();

      // The anchor is the item at Depth 1, and each step climbs to the row whose ID is the
      // previous row's parent, with Depth + 1; recursion ends at a row without a parent. For item
      // 9 under 4 under root 1, the depths are 9:1, 4:2 and 1:3. WHERE Depth > 1 drops item 9, and
      // ORDER BY Depth DESC returns 1 then 4.
      var cmd = db.GetSqlStringCommand("\r\nWITH Ancestors (" + ContentColumns.Replace("Content.", "C_") + ", " + TranslationColumns.Replace("Translation.", "T_") + @", Depth) AS (
  SELECT Content.ID, Content.ParentID, Content.ContentTypeID,
         Translation.LanguageID, Translation.DraftBy, Translation.IsTransient, Translation.Slug, Translation.OrderBy, Translation.Weight, Translation.Created, Translation.CreatedBy, Translation.Deleted, Translation.DeletedBy, Translation.Commenting, Translation.DisplayInMenu, Translation.IsSearchable, Translation.AllowedChildren, Translation.Locked, Translation.LockedBy, Translation.IsPublished, Translation.PublishedFrom, Translation.PublishedTo, Translation.Template, Translation.ShortTitle, Translation.Title, Translation.Teaser, Translation.ContentData, Translation.MetaData, Translation.Modified, Translation.ModifiedBy, Translation.ChangeDescription, Translation.BlobID, 
         1 as Depth
  FROM dbo.Content
  JOIN dbo.Translation ON Translation.ContentID = Content.ID AND (Translation.DraftBy = 0 OR Translation.IsTransient = 1)
  WHERE Content.ID = @ID
  UNION ALL
  SELECT Content.ID, Content.ParentID, Content.ContentTypeID,
         Translation.LanguageID, Translation.DraftBy, Translation.IsTransient, Translation.Slug, Translation.OrderBy, Translation.Weight, Translation.Created, Translation.CreatedBy, Translation.Deleted, Translation.DeletedBy, Translation.Commenting, Translation.DisplayInMenu, Translation.IsSearchable, Translation.AllowedChildren, Translation.Locked, Translation.LockedBy, Translation.IsPublished, Translation.PublishedFrom, Translation.PublishedTo, Translation.Template, Translation.ShortTitle, Translation.Title, Translation.Teaser, Translation.ContentData, Translation.MetaData, Translation.Modified, Translation.ModifiedBy, Translation.ChangeDescription, Translation.BlobID, 
         Ancestors.Depth + 1 as Depth
  FROM dbo.Content 
  JOIN dbo.Translation ON Translation.ContentID = Content.ID AND (Translation.DraftBy = 0 OR Translation.IsTransient = 1)
  JOIN Ancestors ON Content.Id = Ancestors.C_ParentId
)
SELECT " + ContentColumns.Replace("Content.", "C_") + ", " + TranslationColumns.Replace("Translation.", "T_") + @", Blob.Name, Blob.Size
FROM Ancestors
LEFT JOIN dbo.Blob ON Blob.ID = Ancestors.T_BlobID
JOIN dbo.Language ON Language.ID = Ancestors.T_LanguageID
WHERE Ancestors.Depth > 1
ORDER BY Ancestors.Depth DESC, COALESCE(Language.Weight, 32767), Language.ID");

      db.AddInParameter(cmd, "ID", DbType.Int32, id);

      using (IDataReader dr = db.ExecuteReader(cmd))
      {
        Fill(dr, items);
      }

      return SelectTranslations(items, languageID);
    }

    /// <summary>
    /// Returns every published or transient translation of an item as separate Content objects in
    /// language-weight order, without choosing one; the list is empty when there are none.
    /// </summary>
    public List<Content> GetTranslations(int id)
    {
      var items = new List<Content>();
      var db = DatabaseFactory.CreateDatabase();

      var cmd = db.GetSqlStringCommand(@"
SELECT Content.ID, Content.ParentID, Content.ContentTypeID,
       Translation.LanguageID, Translation.DraftBy, Translation.IsTransient, Translation.Slug, Translation.OrderBy, Translation.Weight, Translation.Created, Translation.CreatedBy, Translation.Deleted, Translation.DeletedBy, Translation.Commenting, Translation.DisplayInMenu, Translation.IsSearchable, Translation.AllowedChildren, Translation.Locked, Translation.LockedBy, Translation.IsPublished, Translation.PublishedFrom, Translation.PublishedTo, Translation.Template, Translation.ShortTitle, Translation.Title, Translation.Teaser, Translation.ContentData, Translation.MetaData, Translation.Modified, Translation.ModifiedBy, Translation.ChangeDescription, Translation.BlobID,
       Blob.Name, Blob.Size
FROM dbo.Content
JOIN dbo.Translation ON Translation.ContentID = Content.ID AND (Translation.DraftBy = 0 OR Translation.IsTransient = 1)
LEFT JOIN dbo.Blob ON Blob.ID = Translation.BlobID
JOIN dbo.Language ON Language.ID = Translation.LanguageID
WHERE Content.ID = @ID
ORDER BY COALESCE(Language.Weight, 32767), Language.ID");

      db.AddInParameter(cmd, "ID", DbType.Int32, id);

      using (var dr = db.ExecuteReader(cmd))
      {
        Fill(dr, items);
      }

      return items;
    }

    /// <summary>
    /// Saves a content item. It creates the Content row first when ID is 0, then inserts a
    /// Translation row when Version is null or a Version row when Version is set. Both statements
    /// share one TransactionScope, so a failed second insert also rolls back a newly created
    /// Content row.
    /// </summary>
    public void Insert(Content content)
    {
      var db = DatabaseFactory.CreateDatabase();
      DbCommand cmd = null;

      using (var scope = new System.Transactions.TransactionScope())
      {
        // ID 0 marks an unsaved item. SCOPE_IDENTITY returns the new identity converted to int,
        // and it is written back to content.ID so the row inserted below and the caller both use
        // it.
        if (content.ID == 0)
        {
          cmd = db.GetSqlStringCommand(@"
INSERT INTO dbo.Content (ParentID, ContentTypeID)
VALUES (@ParentID, @ContentTypeID);

SELECT CONVERT(int, SCOPE_IDENTITY())");

          db.AddInParameter(cmd, "ParentID", DbType.Int32, content.ParentID);
          db.AddInParameter(cmd, "ContentTypeID", DbType.String, content.ContentTypeID);

          content.ID = (int)db.ExecuteScalar(cmd);
        }

        // Translation rows carry all the per-language settings, whereas Version rows hold only the
        // versioned text, data, metadata, modification fields and blob. The settings parameters
        // are therefore added only in this branch.
        if (!content.Version.HasValue)
        {
          cmd = db.GetSqlStringCommand(@"
INSERT INTO dbo.Translation (ContentID, LanguageID, DraftBy, IsTransient, Slug, OrderBy, Weight, Created, CreatedBy, Deleted, DeletedBy, Commenting, DisplayInMenu, IsSearchable, AllowedChildren, Locked, LockedBy, IsPublished, PublishedFrom, PublishedTo, Template, ShortTitle, Title, Teaser, ContentData, MetaData, Modified, ModifiedBy, ChangeDescription, SearchText, BlobID)
VALUES (@ContentID, @LanguageID, @DraftBy, @IsTransient, @Slug, @OrderBy, @Weight, @Created, @CreatedBy, @Deleted, @DeletedBy, @Commenting, @DisplayInMenu, @IsSearchable, @AllowedChildren, @Locked, @LockedBy, @IsPublished, @PublishedFrom, @PublishedTo, @Template, @ShortTitle, @Title, @Teaser, @ContentData, @MetaData, @Modified, @ModifiedBy, @ChangeDescription, @SearchText, @BlobID)");

          // DraftBy encodes ownership: 0 is the published row; otherwise it holds the ID of the
          // user whose draft this is, taken from ModifiedByID.
          db.AddInParameter(cmd, "DraftBy", DbType.Int32, content.IsDraft ? content.ModifiedByID : 0);
          db.AddInParameter(cmd, "IsTransient", DbType.Boolean, content.IsTransient);
          db.AddInParameter(cmd, "Slug", DbType.AnsiString, content.Slug);
          // OrderBy and AllowedChildren are stored as text: the sort item via ToString and the
          // child types joined with commas. Fill rebuilds them with new SortItem(string) and
          // Split(','), and an empty child list saved as NULL reads back as an empty list.
          db.AddInParameter(cmd, "OrderBy", DbType.AnsiString, content.OrderByInternal == null ? null : content.OrderByInternal.ToString());
          db.AddInParameter(cmd, "Weight", DbType.Int16, content.Weight);
          db.AddInParameter(cmd, "Created", DbType.DateTime, content.Created);
          db.AddInParameter(cmd, "CreatedBy", DbType.Int32, content.CreatedByID);
          db.AddInParameter(cmd, "Deleted", DbType.DateTime, content.Deleted);
          db.AddInParameter(cmd, "DeletedBy", DbType.Int32, content.DeletedByID);
          db.AddInParameter(cmd, "Commenting", DbType.Byte, content.CommentingInternal);
          db.AddInParameter(cmd, "DisplayInMenu", DbType.Byte, content.DisplayInMenuInternal);
          db.AddInParameter(cmd, "IsSearchable", DbType.Boolean, content.IsSearchableInternal);
          db.AddInParameter(cmd, "AllowedChildren", DbType.String, content.AllowedChildrenInternal.IsNullOrEmpty() ? (string)null : content.AllowedChildrenInternal.Join(",", x => x));
          db.AddInParameter(cmd, "Locked", DbType.DateTime, content.Locked);
          db.AddInParameter(cmd, "LockedBy", DbType.Int32, content.LockedByID);
          db.AddInParameter(cmd, "IsPublished", DbType.Boolean, content.IsPublished);
          db.AddInParameter(cmd, "PublishedFrom", DbType.DateTime, content.PublishedFrom);
          db.AddInParameter(cmd, "PublishedTo", DbType.DateTime, content.PublishedTo);
          db.AddInParameter(cmd, "Template", DbType.String, content.Template);
        }
        else
        {
          cmd = db.GetSqlStringCommand(@"
INSERT INTO dbo.Version (ContentID, LanguageID, Version, ShortTitle, Title, Teaser, ContentData, MetaData, Modified, ModifiedBy, ChangeDescription, SearchText, BlobID)
VALUES (@ContentID, @LanguageID, @Version, @ShortTitle, @Title, @Teaser, @ContentData, @MetaData, @Modified, @ModifiedBy, @ChangeDescription, @SearchText, @BlobID)");
        }

        // Parameters shared by both inserts are added after the branch, so the same names serve
        // either statement.
        db.AddInParameter(cmd, "ContentID", DbType.Int32, content.ID);
        db.AddInParameter(cmd, "LanguageID", DbType.Int32, content.LanguageID);
        db.AddInParameter(cmd, "Version", DbType.Int32, content.Version);
        db.AddInParameter(cmd, "ShortTitle", DbType.String, content.ShortTitle);
        db.AddInParameter(cmd, "Title", DbType.String, content.Title);
        db.AddInParameter(cmd, "Teaser", DbType.String, content.TeaserInternal);
        // ToXml serialises the item's own properties into ContentData, and metadata is serialised
        // separately. AutoSearchText fills SearchText, the column that the full-text joins in
        // BuildJoinAndWhere query.
        db.AddInParameter(cmd, "ContentData", DbType.Xml, content.ToXml());
        db.AddInParameter(cmd, "MetaData", DbType.Xml, content.MetaData.ToXml());
        db.AddInParameter(cmd, "Modified", DbType.DateTime, content.Modified);
        db.AddInParameter(cmd, "ModifiedBy", DbType.Int32, content.ModifiedByID);
        db.AddInParameter(cmd, "ChangeDescription", DbType.String, content.ChangeDescription);
        db.AddInParameter(cmd, "SearchText", DbType.String, content.AutoSearchText());
        // Only Document instances carry a blob; every other type stores NULL.
        db.AddInParameter(cmd, "BlobID", DbType.Guid, content is Document ? ((Document)content).BlobID : (Guid?)null);

        db.ExecuteNonQuery(cmd);

        scope.Complete();
      }
    }

    /// <summary>
    /// Tells whether the given row is the only one pointing at a blob: returns true when no
    /// Translation or Version row outside it references blobID. With version set, the one Version
    /// row is excluded and every Translation row still counts. Without it, all Translation rows of
    /// that item and language are excluded, drafts included, and every Version row counts.
    /// </summary>
    public bool IsOnlyReference(Guid blobID, int id, int languageID, int? version)
    {
      var db = DatabaseFactory.CreateDatabase();

      var cmd = db.GetSqlStringCommand(@"
SELECT CONVERT(bit, CASE WHEN 
   EXISTS(
    SELECT 1
    FROM dbo.Translation 
    WHERE BlobID = @BlobID{0}
  ) OR EXISTS (
    SELECT 1
    FROM dbo.Version
    WHERE BlobID = @BlobID{1}
  )
  THEN 0 ELSE 1 END)
");

      // {0} refines the Translation check and {1} the Version check; one of them receives the
      // exclusion and the other is left empty.
      if (version != null)
      {
        cmd.CommandText = string.Format(cmd.CommandText, string.Empty, @"
    AND (ContentID <> @ContentID OR LanguageID <> @LanguageID OR Version <> @Version)");

        db.AddInParameter(cmd, "Version", DbType.Int32, version);
      }
      else
      {
        cmd.CommandText = string.Format(cmd.CommandText, @"
    AND (ContentID <> @ContentID OR LanguageID <> @LanguageID)", string.Empty);
      }

      db.AddInParameter(cmd, "BlobID", DbType.Guid, blobID);
      db.AddInParameter(cmd, "ContentID", DbType.Int32, id);
      db.AddInParameter(cmd, "LanguageID", DbType.Int32, languageID);

      // CONVERT(bit, ...) is read as a bool, true when neither EXISTS found a row.
      return (bool)db.ExecuteScalar(cmd);
    }

    /// <summary>
    /// Re-parents one item, and a null parentID makes it a root. Descendants move along with it
    /// because they point at it through ParentID.
    /// </summary>
    public void Move(int id, int? parentID)
    {
      var db = DatabaseFactory.CreateDatabase();

      var cmd = db.GetSqlStringCommand(@"
UPDATE dbo.Content
SET ParentID = @ParentID
WHERE Content.ID = @ID
");

      db.AddInParameter(cmd, "ID", DbType.Int32, id);
      db.AddInParameter(cmd, "ParentID", DbType.Int32, parentID);

      db.ExecuteNonQuery(cmd);
    }

    /// <summary>
    /// Reassigns a translation to another language by rewriting LanguageID on each Translation row
    /// of the item in the source language, drafts included.
    /// </summary>
    public void Move(int sourceID, int sourceLanguageID, int destinationLanguageID)
    {
      var db = DatabaseFactory.CreateDatabase();

      DbCommand cmd = db.GetSqlStringCommand(@"
UPDATE dbo.Translation SET
LanguageID = @DestinationLanguageID
WHERE ContentID = @SourceID
AND LanguageID = @SourceLanguageID");

      db.AddInParameter(cmd, "DestinationLanguageID", DbType.Int32, destinationLanguageID);
      db.AddInParameter(cmd, "SourceID", DbType.Int32, sourceID);
      db.AddInParameter(cmd, "SourceLanguageID", DbType.Int32, sourceLanguageID);

      db.ExecuteNonQuery(cmd);
    }

    /// <summary>
    /// Hard-deletes an item and its subtree: the Hierarchy CTE gathers the ID and all descendants,
    /// and their Content rows are deleted in one statement.
    /// </summary>
    public void Remove(int id)
    {
      var db = DatabaseFactory.CreateDatabase();

      var cmd = db.GetSqlStringCommand(@"
WITH Hierarchy AS (
  SELECT Content.ID
  FROM dbo.Content
  WHERE ID = @ID
  UNION ALL
  SELECT Content.ID
  FROM dbo.Content 
  JOIN Hierarchy ON Content.ParentID = Hierarchy.ID
)
DELETE FROM dbo.Content
WHERE EXISTS (
    SELECT ID
    FROM Hierarchy
    WHERE ID = Content.ID
)");

      db.AddInParameter(cmd, "ID", DbType.Int32, id);

      db.ExecuteNonQuery(cmd);
    }

    /// <summary>
    /// Deletes one user's draft of one language; the published row (DraftBy 0) is untouched unless
    /// userID is 0.
    /// </summary>
    public void RemoveDraft(int id, int languageID, int userID)
    {
      var db = DatabaseFactory.CreateDatabase();

      var cmd = db.GetSqlStringCommand(@"
DELETE FROM dbo.Translation
WHERE Translation.ContentID = @ContentID
AND Translation.LanguageID = @LanguageID
AND Translation.DraftBy = @DraftBy");

      db.AddInParameter(cmd, "ContentID", DbType.Int32, id);
      db.AddInParameter(cmd, "LanguageID", DbType.Int32, languageID);
      db.AddInParameter(cmd, "DraftBy", DbType.Int32, userID);

      db.ExecuteNonQuery(cmd);
    }

    /// <summary>
    /// Deletes every Translation row of that language for the item, published rows and drafts
    /// alike.
    /// </summary>
    public void RemoveTranslation(int id, int languageID)
    {
      var db = DatabaseFactory.CreateDatabase();

      var cmd = db.GetSqlStringCommand(@"
DELETE FROM dbo.Translation
WHERE Translation.ContentID = @ID
AND Translation.LanguageID = @LanguageID");

      db.AddInParameter(cmd, "ID", DbType.Int32, id);
      db.AddInParameter(cmd, "LanguageID", DbType.Int32, languageID);

      db.ExecuteNonQuery(cmd);
    }

    public void RemoveVersion(int id, int languageID, int version)
    {
      var db = DatabaseFactory.CreateDatabase();

      // The join on Translation limits the delete to versions of that item and language, and a
      // Version row is deleted only when a Translation row for the pair exists.
      var cmd = db.GetSqlStringCommand(@"
DELETE FROM dbo.Version
FROM dbo.Version
JOIN dbo.Translation ON Translation.ContentID = @ID AND Translation.LanguageID = @LanguageID AND Version.ContentID = Translation.ContentID AND Version.LanguageID = Translation.LanguageID
WHERE Version.Version = @Version");

      db.AddInParameter(cmd, "ID", DbType.Int32, id);
      db.AddInParameter(cmd, "LanguageID", DbType.Int32, languageID);
      db.AddInParameter(cmd, "Version", DbType.Int32, version);

      db.ExecuteNonQuery(cmd);
    }


    /// <summary>
    /// Undoes Delete for an item and its subtree by nulling Deleted and DeletedBy on each
    /// Translation row found through the Hierarchy CTE.
    /// </summary>
    public void Restore(int id)
    {
      var db = DatabaseFactory.CreateDatabase();

      var cmd = db.GetSqlStringCommand(@"
WITH Hierarchy AS (
  SELECT Content.ID
  FROM dbo.Content
  WHERE ID = @ID
  UNION ALL
  SELECT Content.ID
  FROM dbo.Content 
  JOIN Hierarchy ON Content.ParentID = Hierarchy.ID
)
UPDATE dbo.Translation SET
  Deleted = null,
  DeletedBy = null
WHERE EXISTS (
    SELECT ID
    FROM Hierarchy
    WHERE ID = Translation.ContentID
)");

      db.AddInParameter(cmd, "ID", DbType.Int32, id);

      db.ExecuteNonQuery(cmd);
    }

    /// <summary>
    /// Counts translations per creation day for an archive view, applying the same filters as
    /// Search through BuildJoinAndWhere, which replaces {join} and {where}.
    /// </summary>
    public ArchiveList GetArchive(ContentQuery query)
    {
      var archive = new Dictionary<DateTime, int>();
      var db = DatabaseFactory.CreateDatabase();

      var cmd = db.GetSqlStringCommand(@"
SELECT DATEPART(YEAR, Created) AS Year, DATEPART(MONTH, Created) AS Month, DATEPART(DAY, Created) AS Day, COUNT(*) as Count
FROM dbo.Content
JOIN dbo.Translation ON Translation.ContentID = Content.ID{join}{where}
GROUP BY DATEPART(YEAR, Created), DATEPART(MONTH, Created), DATEPART(Day, Created)");

      BuildJoinAndWhere(db, cmd, query);

      using (var dr = db.ExecuteReader(cmd))
      {
        while (dr.Read())
        {
          // GROUP BY year, month and day makes each key unique, so Add never meets a duplicate;
          // each entry maps a midnight DateTime to its count.
          archive.Add(new DateTime(dr.GetInt32(0), dr.GetInt32(1), dr.GetInt32(2)), dr.GetInt32(3));
        }
      }

      return new ArchiveList(archive);
    }

    /// <summary>
    /// Pages through content matching a ContentQuery. The statement yields up to two result sets:
    /// the page (unless CountOnly) and the total count (when CountOnly is set or query.Count is
    /// still null). The count is written back to query.Count, so a caller that reuses the query
    /// object for the next page skips the count query.
    /// </summary>
    public PagedList<Content> Search(ContentQuery query)
    {
      List<Content> items = new List<Content>();
      // Pages are zero-based: PageIndex 2 with PageSize 10 gives startRow 20, TOP 30 limits the
      // numbered rows, and RowNumber > 20 keeps rows 21 to 30.
      var startRow = query.PageIndex * query.PageSize;
      var db = DatabaseFactory.CreateDatabase();
      var cmd = db.GetSqlStringCommand(" ");

      if (!query.CountOnly)
      {
        // The Result CTE numbers matching rows with ROW_NUMBER in the chosen order, and the outer
        // SELECT drops RowNumber so the 34 remaining columns line up with Fill's ordinals. {top},
        // {orderby}, {join} and {where} are filled later.
        cmd.CommandText = "WITH Result (" + ContentColumns.Replace("Content.", "C_") + ", " + TranslationColumns.Replace("Translation.", "T_") + ", " + BlobColumns.Replace("Blob.", "B_") + ", RowNumber) AS (\r\n" + 
        @"SELECT{top} Content.ID, Content.ParentID, Content.ContentTypeID, Translation.LanguageID, Translation.DraftBy, Translation.IsTransient, Translation.Slug, Translation.OrderBy, Translation.Weight, Translation.Created, Translation.CreatedBy, Translation.Deleted, Translation.DeletedBy, Translation.Commenting, Translation.DisplayInMenu, Translation.IsSearchable, Translation.AllowedChildren, Translation.Locked, Translation.LockedBy, Translation.IsPublished, Translation.PublishedFrom, Translation.PublishedTo, Translation.Template, Translation.ShortTitle, Translation.Title, Translation.Teaser, Translation.ContentData, Translation.MetaData, Translation.Modified, Translation.ModifiedBy, Translation.ChangeDescription, Translation.BlobID, Blob.Name, Blob.Size, ROW_NUMBER() OVER (ORDER BY {orderby}) RowNumber
FROM dbo.Content
JOIN dbo.Translation ON Translation.ContentID = Content.ID
LEFT JOIN dbo.Blob ON Blob.ID = Translation.BlobID{join}{where}
)
SELECT " + ContentColumns.Replace("Content.", "C_") + ", " + TranslationColumns.Replace("Translation.", "T_") + ", " + BlobColumns.Replace("Blob.", "B_") + @"
FROM Result
WHERE RowNumber > @StartRow;

";
        db.AddInParameter(cmd, "StartRow", DbType.Int32, startRow);
      }

      // The count query reuses {join} and {where}, so it counts the same filtered rows as the page
      // query, ignoring paging.
      if (query.CountOnly || query.Count == null)
      {
        cmd.CommandText += @"SELECT COUNT(*) TotalRowCount
FROM dbo.Content
JOIN dbo.Translation ON Translation.ContentID = Content.ID{join}{where}";
      }

      // Must run after both parts are in CommandText: it fills {join} and {where} for both and may
      // prepend a #SubTree statement at position 0, ahead of the WITH.
      BuildJoinAndWhere(db, cmd, query);

      // PageSize 0 means no paging: no TOP, and with StartRow 0 every row is returned.
      string top = query.PageSize > 0 ? " TOP " + (startRow + query.PageSize) : string.Empty;
      string orderBy = "Translation.ID";

      // The default order is Translation.ID. A text search without an explicit order sorts by
      // full-text rank instead, FT being the join BuildJoinAndWhere adds for query.Text; explicit
      // sort items are each prefixed with Translation. and comma-joined.
      if (query.OrderBy.IsNullOrEmpty())
      {
        if (!string.IsNullOrEmpty(query.Text))
        {
          orderBy = "FT.Rank DESC";
        }
      }
      else
      {
        orderBy = query.OrderBy.Join(", ", x => "Translation." + x.ToString());
      }

      // Weight is nullable, so it is wrapped in COALESCE(Weight, 32767), which sorts unweighted
      // items after weighted ones, with Content.ID as the tiebreak. The DESC form is tested first
      // because the plain Contains test would also match it and leave DESC applying only to
      // Content.ID.
      if (orderBy.Contains("Translation.Weight DESC"))
      {
        orderBy = orderBy.Replace("Translation.Weight DESC", "COALESCE(Translation.Weight, 32767) DESC, Content.ID DESC");
      }
      else if (orderBy.Contains("Translation.Weight"))
      {
        orderBy = orderBy.Replace("Translation.Weight", "COALESCE(Translation.Weight, 32767), Content.ID");
      }

      // Second substitution pass, filling the paging and ordering placeholders.
      cmd.CommandText = StringHelper.NamedFormat(cmd.CommandText, new { top, orderBy });

      using (var dr = db.ExecuteReader(cmd))
      {
        // A CountOnly command carries only the count query, so its single value is the first
        // result.
        if (query.CountOnly)
        {
          dr.Read();
          query.Count = dr.GetInt32(0);
        }
        else
        {
          Fill(dr, items);

          // Otherwise the page comes first, and a second result set exists only when the count
          // query was appended. When it is absent and paging is off, the number of rows read is
          // taken as the total.
          if (dr.NextResult() && dr.Read())
          {
            query.Count = dr.GetInt32(0);
          }
          else if (query.PageSize == 0)
          {
            query.Count = items.Count;
          }
        }
      }

      // A Count that is still null becomes 0.
      return new PagedList<Content>(items, query.PageIndex, query.PageSize, query.Count ?? 0);
    }

    /// <summary>
    /// Builds the filtering shared by Search and GetArchive. It collects JOIN and WHERE fragments
    /// from the query, adds their parameters to cmd, and substitutes {join} and {where} in
    /// cmd.CommandText. It may also prepend a statement that fills a #SubTree temp table.
    /// </summary>
    private void BuildJoinAndWhere(Database db, DbCommand cmd, ContentQuery query)
    {
      // The HashSets drop identical fragments, so an Extension join requested by several filters
      // appears only once.
      var joins = new HashSet<string>();
      var wheres = new HashSet<string>();

      #region SubTree
      // Tree-position filters: ParentID anchors the tree at that item, otherwise at the root
      // items; MinDepth and MaxDepth count levels from the anchor, which is depth 0.
      if (query.ParentID.HasValue || query.MinDepth != null || query.MaxDepth != null)
      {
        var subTree = @"WITH SubTree AS (
SELECT Content.ID, 0 as Depth FROM Content WHERE {0}
UNION ALL
SELECT Content.ID, SubTree.Depth + 1 as Depth FROM Content JOIN SubTree ON Content.ParentId = SubTree.Id
)
SELECT ID INTO #SubTree FROM SubTree";

        if (query.ParentID.HasValue)
        {
          // Depth exactly 0 below a parent means the parent alone, matched directly on
          // Translation.ContentID without the CTE.
          if (query.MaxDepth == 0 && (query.MinDepth ?? 0) == 0)
          {
            wheres.Add("ContentID = @ParentID");
            subTree = string.Empty;
          }
          else if (query.MaxDepth == 1 && query.MinDepth == 1)
          {
            // Depth exactly 1 means the direct children, tested with a plain ParentID comparison.
            wheres.Add("ParentID = @ParentID");
            subTree = string.Empty;
          }
          else
          {
            // Any other range needs the recursive CTE anchored at the parent; its IDs are
            // materialised into #SubTree and joined.
            subTree = string.Format(subTree, "ID = @ParentID");
          }

          db.AddInParameter(cmd, "ParentID", DbType.Int32, query.ParentID);
        }
        else
        {
          // Without a parent, depth 0 means the root items, which need no recursion.
          if (query.MaxDepth == 0 && (query.MinDepth ?? 0) == 0)
          {
            wheres.Add("ParentID IS NULL");
            subTree = string.Empty;
          }
          else
          {
            subTree = string.Format(subTree, "ParentID IS NULL");
          }
        }

        if (!string.IsNullOrEmpty(subTree))
        {
          if (query.MaxDepth == null && query.MinDepth == null)
          {
            // Just need root and descendants, no conditions.
          }
          else if (query.MaxDepth == query.MinDepth)
          {
            // Depth bounds filter the CTE output. MinDepth 1 and MaxDepth 3 under a parent keep
            // children through great-grandchildren and drop the parent. Equal bounds become a
            // single Depth test, and one missing bound gives a one-sided comparison.
            subTree += " WHERE Depth = @Depth";
            db.AddInParameter(cmd, "Depth", DbType.Int32, query.MaxDepth);
          }
          else if (query.MaxDepth == null && query.MinDepth >= 0)
          {
            subTree += " WHERE Depth >= @MinDepth";
            db.AddInParameter(cmd, "MinDepth", DbType.Int32, query.MinDepth);
          }
          else if (query.MinDepth == null && query.MaxDepth > 0)
          {
            subTree += " WHERE Depth <= @MaxDepth";
            db.AddInParameter(cmd, "MaxDepth", DbType.Int32, query.MaxDepth);
          }
          else
          {
            subTree += " WHERE Depth BETWEEN @MinDepth AND @MaxDepth";
            db.AddInParameter(cmd, "MinDepth", DbType.Int32, query.MinDepth);
            db.AddInParameter(cmd, "MaxDepth", DbType.Int32, query.MaxDepth);
          }

          // The SubTree statement is prepended and ended with a semicolon because a WITH must open
          // its own statement. SELECT INTO creates #SubTree before the main query in the same
          // batch reads it.
          cmd.CommandText = cmd.CommandText.Insert(0, subTree + ";\r\n\r\n");
          joins.Add(@"JOIN dbo.#SubTree ON #SubTree.ID = Content.ID");
        }
      }
      #endregion

      #region Translation
      // Keeps only published rows (DraftBy 0), or transient drafts as well when SearchTransient is
      // set.
      if (query.SearchTransient)
      {
        wheres.Add("(Translation.DraftBy = 0 OR Translation.IsTransient = 1)");
      }
      else
      {
        wheres.Add("Translation.DraftBy = 0");
      }

      // Language filters apply only when the query names a site; without one, all languages match.
      if (query.Site != null)
      {
        // Always keeps only translations in the site's current language.
        if (query.LanguageMode == LanguageMode.Always)
        {
          wheres.Add("Translation.LanguageID = @LanguageID");
          db.AddInParameter(cmd, "LanguageID", DbType.Int32, query.Site.LanguageID);
        }
        else if (query.LanguageMode == LanguageMode.NotTranslated)
        {
          // NotTranslated ranks each item's translations in the site via the Fallback join: the
          // requested language first (0), then language weight with NULL as 32767, then
          // Language.ID, keeping rank 1. The WHERE drops items whose winner is the requested
          // language, leaving those lacking it. With languages 2 and 3 present and 1 requested,
          // rank 1 is whichever of 2 or 3 ranks higher, and the item stays.
          joins.Add(@"JOIN (SELECT Translation.ID, ROW_NUMBER() OVER (PARTITION BY ContentID ORDER BY CASE WHEN Language.ID = @LanguageID THEN 0 ELSE COALESCE(Language.Weight, 32767) END, Language.ID) Row
      FROM Translation
      JOIN Language ON Language.ID = Translation.LanguageID
      WHERE Language.SiteID = @SiteID) Fallback ON Fallback.ID = Translation.ID AND Fallback.Row = 1");
          wheres.Add("Translation.LanguageID <> @LanguageID");
          db.AddInParameter(cmd, "LanguageID", DbType.Int32, query.Site.LanguageID);
          db.AddInParameter(cmd, "SiteID", DbType.Int32, query.Site.ID);
        }
        else if (query.LanguageMode == LanguageMode.AllTranslations)
        {
          // AllTranslations keeps every translation whose language belongs to the site, so an item
          // can appear once per language.
          joins.Add(@"JOIN dbo.Language ON Language.ID = Translation.LanguageID");
          wheres.Add("Language.SiteID = @SiteID");
          db.AddInParameter(cmd, "SiteID", DbType.Int32, query.Site.ID);
        }
        else if (query.LanguageMode == LanguageMode.Fallback)
        {
          // Fallback uses the same ranking as NotTranslated without the exclusion, giving one
          // translation per item: the requested language where it exists.
          joins.Add(@"JOIN (SELECT Translation.ID, ROW_NUMBER() OVER (PARTITION BY ContentID ORDER BY CASE WHEN Language.ID = @LanguageID THEN 0 ELSE COALESCE(Language.Weight, 32767) END, Language.ID) Row
      FROM Translation
      JOIN Language ON Language.ID = Translation.LanguageID
      WHERE Language.SiteID = @SiteID) Fallback ON Fallback.ID = Translation.ID AND Fallback.Row = 1");
          db.AddInParameter(cmd, "LanguageID", DbType.Int32, query.Site.LanguageID);
          db.AddInParameter(cmd, "SiteID", DbType.Int32, query.Site.ID);
        }
      }

      // Tri-state flags: null leaves deleted and locked rows unfiltered, true keeps only flagged
      // rows and false only unflagged ones.
      if (query.SearchDeleted != null)
      {
        if (query.SearchDeleted.Value)
        {
          wheres.Add("Translation.Deleted IS NOT NULL");
        }
        else
        {
          wheres.Add("Translation.Deleted IS NULL");
        }
      }

      if (query.SearchLocked != null)
      {
        if (query.SearchLocked.Value)
        {
          wheres.Add("Translation.Locked IS NOT NULL");
        }
        else
        {
          wheres.Add("Translation.Locked IS NULL");
        }
      }

      if (query.LockedByID != null)
      {
        wheres.Add("Translation.LockedBy = @LockedBy");
        db.AddInParameter(cmd, "LockedBy", DbType.Int32, query.LockedByID.Value);
      }


      // Content-type filter; InvertContentTypes turns = and IN into <> and NOT IN.
      if (!query.ContentTypes.IsNullOrEmpty())
      {
        var contentTypes = new List<string>();

        // Inherit expands each requested type into itself plus every descendant type from
        // ContentTypeService, and IDs the service does not know are skipped. Distinct then removes
        // overlaps, e.g. when a type and its subtype are both requested.
        if (query.ContentTypeMode == ContentTypeMode.Inherit)
        {
          var contentTypeService = ServiceLocator.Get<ContentTypeService>();

          foreach (string id in query.ContentTypes)
          {
            var contentType = contentTypeService.Get(id);

            if (contentType != null)
            {
              contentTypes.Add(id);
              contentTypes.AddRange(contentTypeService.GetDescendants(contentType.Type).ConvertAll<string>(x => x.ID));
            }
          }

          contentTypes = contentTypes.Distinct().ToList();
        }
        else
        {
          contentTypes = query.ContentTypes.Distinct().ToList();
        }

        if (contentTypes.Count == 1)
        {
          if (query.InvertContentTypes)
          {
            wheres.Add("Content.ContentTypeID <> @ContentTypeID");
          }
          else
          {
            wheres.Add("Content.ContentTypeID = @ContentTypeID");
          }
          db.AddInParameter(cmd, "ContentTypeID", DbType.String, contentTypes[0]);
        }
        else
        {
          var parameters = new List<string>();
          for (var i = 0; i < contentTypes.Count; i++)
          {
            parameters.Add("@ContentTypeID_" + i);
            db.AddInParameter(cmd, "ContentTypeID_" + i, DbType.String, contentTypes[i]);
          }

          if (query.InvertContentTypes)
          {
            wheres.Add("Content.ContentTypeID NOT IN (" + parameters.Join(", ", x => x) + ")");
          }
          else
          {
            wheres.Add("Content.ContentTypeID IN (" + parameters.Join(", ", x => x) + ")");
          }
        }
      }

      if (query.CreatedByID != null)
      {
        wheres.Add("Translation.CreatedBy = @CreatedBy");
        db.AddInParameter(cmd, "CreatedBy", DbType.Int32, query.CreatedByID.Value);
      }

      if (query.FromDate != null)
      {
        wheres.Add("Translation.Created >= @FromDate");
        db.AddInParameter(cmd, "FromDate", DbType.DateTime, query.FromDate);
      }

      if (query.ToDate != null)
      {
        wheres.Add("Translation.Created <= @ToDate");
        db.AddInParameter(cmd, "ToDate", DbType.DateTime, query.ToDate);
      }

      // The effective searchable flag is the translation's own value or, when NULL, the content
      // type's default in Extension. The parameter is the negation of SearchNonSearchable: true
      // keeps only non-searchable items, false only searchable ones.
      if (query.SearchNonSearchable != null)
      {
        joins.Add(@"JOIN dbo.Extension ON Extension.ID = Content.ContentTypeID");
        wheres.Add("COALESCE(Translation.IsSearchable, Extension.IsSearchable) = @IsSearchable");
        db.AddInParameter(cmd, "IsSearchable", DbType.Boolean, query.SearchNonSearchable == null ? (bool?)null : !query.SearchNonSearchable.Value);
      }

      // true keeps only unpublished translations. false keeps published ones whose window contains
      // SearchDate, where a NULL bound counts as open.
      if (query.SearchUnPublished != null)
      {
        if (query.SearchUnPublished == true)
        {
          wheres.Add("Translation.IsPublished = @IsPublished");

          db.AddInParameter(cmd, "IsPublished", DbType.Boolean, false);
        }
        else
        {
          wheres.Add("Translation.IsPublished = @IsPublished");
          wheres.Add("(Translation.PublishedFrom IS NULL OR Translation.PublishedFrom <= @PublishedFrom)");
          wheres.Add("(Translation.PublishedTo IS NULL OR Translation.PublishedTo >= @PublishedTo)");

          db.AddInParameter(cmd, "IsPublished", DbType.Boolean, true);
          db.AddInParameter(cmd, "PublishedFrom", DbType.DateTime, query.SearchDate);
          db.AddInParameter(cmd, "PublishedTo", DbType.DateTime, query.SearchDate);
        }
      }

      // Matches a metadata entry by name and type inside the MetaData XML. The name and type come
      // from the persisted XElement's n and t attributes and are written into the XQuery path
      // text, while the value is passed as a parameter.
      if (query.MetaDataValue != null && PersistanceHelper.IsPersistable(query.MetaDataValue.ValueType))
      {
        var x = PersistanceHelper.ToXElement(query.MetaDataValue);
        // Doubling double quotes keeps the name inside the double-quoted XQuery literal, and
        // doubling single quotes keeps it inside the single-quoted SQL argument of value(); a name
        // O'Neil is written as O''Neil.
        var name = x.Attribute("n").Value.Replace("\"", "\"\"").Replace("'", "''");
        var type = x.Attribute("t").Value.Replace("\"", "\"\"").Replace("'", "''");
        var value = x.Value;

        // The path (...)[1] takes the first matching p element under d and compares its text as
        // nvarchar(max) with @MetaDataValue, so the comparison runs on the persisted text form.
        wheres.Add(String.Format(@"Translation.MetaData.value('(/d/p[@n = ""{0}"" and @t = ""{1}""])[1]', 'nvarchar(max)') = @MetaDataValue", name, type));
        db.AddInParameter(cmd, "MetaDataValue", DbType.String, value);
      }

      // Runs the same test against the item's own properties in the ContentData XML, using
      // @ContentDataValue.
      if (query.PropertyValue != null && PersistanceHelper.IsPersistable(query.PropertyValue.ValueType))
      {
        var x = PersistanceHelper.ToXElement(query.PropertyValue);
        var name = x.Attribute("n").Value.Replace("\"", "\"\"").Replace("'", "''");
        var type = x.Attribute("t").Value.Replace("\"", "\"\"").Replace("'", "''");
        var value = x.Value;

        wheres.Add(String.Format(@"ContentData.value('(/d/p[@n = ""{0}"" and @t = ""{1}""])[1]', 'nvarchar(max)') = @ContentDataValue", name, type));
        db.AddInParameter(cmd, "ContentDataValue", DbType.String, value);
      }
      #endregion

      #region Tags
      // Tags are matched per translation row: the EXISTS ties TranslationTag to the same
      // ContentID, LanguageID and DraftBy, so a draft's tags count only for that draft.
      if (!query.Tags.IsNullOrEmpty())
      {
        var sql = @"EXISTS (
SELECT Name
FROM dbo.Tag 
JOIN dbo.TranslationTag ON TranslationTag.TagID = Tag.ID 
WHERE TranslationTag.ContentID = Translation.ContentID 
AND TranslationTag.LanguageID = Translation.LanguageID 
AND TranslationTag.DraftBy = Translation.DraftBy
AND Name {0})";

        // One tag is an equality test. With several, Any puts them all in one IN list, while the
        // other mode adds one EXISTS per tag, ANDed together, so every tag must be present.
        if (query.Tags.Count == 1)
        {
          wheres.Add(string.Format(sql, "= @Tag"));
          db.AddInParameter(cmd, "Tag", DbType.String, query.Tags[0]);
        }
        else
        {
          var parameters = new List<string>();
          if (query.TagFilterMode == TagFilterMode.Any)
          {
            for (var i = 0; i < query.Tags.Count; i++)
            {
              parameters.Add("@Tag_" + i);
              db.AddInParameter(cmd, "Tag_" + i, DbType.String, query.Tags[i]);
            }

            wheres.Add(string.Format(sql, "IN (" + parameters.Join(", ", x => x) + ")"));
          }
          else
          {
            for (var i = 0; i < query.Tags.Count; i++)
            {
              wheres.Add(string.Format(sql, "= @Tag_" + i));
              db.AddInParameter(cmd, "Tag_" + i, DbType.String, query.Tags[i]);
            }
          }
        }
      }
      #endregion

      #region DisplayInMenu
      // Effective menu flags are the translation's value or the content type's default. Normal
      // mode needs all bits of @DisplayInMenu set and inverted mode needs none of them; with flags
      // 3, normal needs both bits 1 and 2, and inverted excludes items having either.
      if (query.DisplayInMenu != null)
      {
        joins.Add(@"JOIN dbo.Extension ON Extension.ID = Content.ContentTypeID");

        if (query.InvertDisplayInMenu)
        {
          wheres.Add("COALESCE(Translation.DisplayInMenu, Extension.DisplayInMenu) & @DisplayInMenu = 0");
        }
        else
        {
          wheres.Add("COALESCE(Translation.DisplayInMenu, Extension.DisplayInMenu) & @DisplayInMenu = @DisplayInMenu");
        }

        db.AddInParameter(cmd, "DisplayInMenu", DbType.Byte, query.DisplayInMenu);
      }
      #endregion

      #region ContentSection
      // ContentSection is treated as a flag set. A requested value equal to the sum of all enum
      // values wants every section, so no filter is added. Otherwise each section whose bits are
      // all contained in the value is collected and tested against Extension.Section.
      var sections = Enum.GetValues(typeof(ContentSection));

      if (query.ContentSection != null)
      {
        if ((int)query.ContentSection.Value != (int)sections.Cast<int>().Sum())
        {
          joins.Add(@"JOIN dbo.Extension ON Extension.ID = Content.ContentTypeID");

          var searchSections = new List<int>();

          foreach (ContentSection section in sections)
          {
            if ((query.ContentSection.Value & section) == section)
            {
              searchSections.Add((int)section);
            }
          }

          if (searchSections.Count == 1)
          {
            wheres.Add("Extension.Section = @Section");
            db.AddInParameter(cmd, "Section", DbType.Int32, searchSections[0]);
          }
          else
          {
            var parameters = new List<string>();
            for (var i = 0; i < searchSections.Count; i++)
            {
              parameters.Add("@Section_" + i);
              db.AddInParameter(cmd, "Section_" + i, DbType.Int32, searchSections[i]);
            }

            wheres.Add("Extension.Section IN (" + parameters.Join(", ", x => x) + ")");
          }
        }
      }
      #endregion

      #region Free-text search
      // Runs a full-text search on Translation's SearchText via CONTAINSTABLE, using the
      // normalised query text from FullTextSearch. The join is aliased FT because Search orders by
      // FT.Rank.
      if (!string.IsNullOrEmpty(query.Text))
      {
        var ft = new FullTextSearch(query.Text, FullTextSearchOptions.TrimPrefixAll);

        // SearchInFiles also searches blob text. Blob hits are mapped to translations through
        // BlobID, combined with direct translation hits by UNION, and summed per Translation.ID,
        // so a translation matching in both places scores higher.
        if (query.SearchInFiles)
        {
          joins.Add(@"JOIN (SELECT ID, SUM(Rank) AS Rank FROM (
  SELECT Translation.ID, Rank 
  FROM dbo.Translation 
  JOIN CONTAINSTABLE(dbo.Blob, SearchText, @Query, LANGUAGE @Language) ON [Key] = Translation.BlobID
  UNION 
  SELECT [Key], Rank 
  FROM CONTAINSTABLE(dbo.Translation, SearchText, @Query, LANGUAGE @Language)
  ) as x 
GROUP BY ID) as FT ON Translation.ID = FT.ID");
        }
        else
        {
          joins.Add(@"JOIN CONTAINSTABLE(dbo.Translation, SearchText, @Query, LANGUAGE @Language) FT ON FT.[Key] = Translation.ID");
        }

        // LANGUAGE takes an LCID, and 0, the neutral language, is used when the query has no site.
        db.AddInParameter(cmd, "Language", DbType.Int32, query.Site == null ? 0 : ft.GetLCID(query.Site.LanguageCode));
        db.AddInParameter(cmd, "Query", DbType.String, ft.NormalForm);
      }
      #endregion

      #region AccessMask
      // Permission filter: an item passes when its effective access mask, combined with the user's
      // global mask, contains every requested bit.
      if (query.AccessMask != null)
      {
        var permissionService = ServiceLocator.Get<PermissionService>();
        // The global mask comes from PermissionService.GetPermission called with 0 and null, and
        // it is OR-ed into every item's mask below.
        var globalMask = permissionService.GetPermission(query.UserID, 0, null).AccessMask;

        if (query.UserID == UserService.AnonymousID)
        {
          // For each entity, the subquery folds matching access control entries bit by bit over
          // the bits 1 to 128: a bit is 0 if any entry denies it, else 1 if any entry allows it,
          // and the sum is cast to tinyint. Entries allowing 3 and denying 2 yield 1. Anonymous
          // users match the anonymous and everyone roles, or entries for the anonymous user ID.
          joins.Add(string.Concat(@"LEFT JOIN (
  SELECT EntityID, CAST(CASE WHEN MAX(DenyMask & 1) = 1 THEN 0 ELSE Max(AllowMask & 1) END + CASE WHEN MAX(DenyMask & 2) = 2 THEN 0 ELSE Max(AllowMask & 2) END + CASE WHEN MAX(DenyMask & 4) = 4 THEN 0 ELSE Max(AllowMask & 4) END + CASE WHEN MAX(DenyMask & 8) = 8 THEN 0 ELSE Max(AllowMask & 8) END + CASE WHEN MAX(DenyMask & 16) = 16 THEN 0 ELSE Max(AllowMask & 16) END + CASE WHEN MAX(DenyMask & 32) = 32 THEN 0 ELSE Max(AllowMask & 32) END + CASE WHEN MAX(DenyMask & 64) = 64 THEN 0 ELSE Max(AllowMask & 64) END + CASE WHEN MAX(DenyMask & 128) = 128 THEN 0 ELSE Max(AllowMask & 128) END AS tinyint) AS AccessMask
  FROM dbo.AccessControlEntry 
  WHERE EntityType = @EntityType
  AND (RoleID IN (", UserService.AnonymousID, ", ", UserService.EveryoneID, ") OR UserID = ", UserService.AnonymousID, @")
  GROUP BY EntityID
) AS Permission ON Permission.EntityID = Content.ID"));
          // T-SQL gives | and & the same precedence, evaluated left to right, so this reads (item
          // mask | global mask) & requested = requested. Item mask 1, global mask 2 and requested
          // 3 give (1|2)&3 = 3, a match. Items with no entries get mask 0 and depend on the global
          // mask alone.
          wheres.Add("ISNULL(Permission.AccessMask, 0) | ISNULL(@GlobalMask, 0) & @AccessMask = @AccessMask");

          db.AddInParameter(cmd, "EntityType", DbType.Byte, EntityType.Content);
          db.AddInParameter(cmd, "GlobalMask", DbType.Byte, globalMask);
          db.AddInParameter(cmd, "AccessMask", DbType.Byte, query.AccessMask);
        }
        else
        {
          // Signed-in users match their own roles, the authenticated and everyone roles, or
          // entries for their own user ID.
          joins.Add(string.Concat(@"LEFT JOIN (
  SELECT EntityID, CAST(CASE WHEN MAX(DenyMask & 1) = 1 THEN 0 ELSE Max(AllowMask & 1) END + CASE WHEN MAX(DenyMask & 2) = 2 THEN 0 ELSE Max(AllowMask & 2) END + CASE WHEN MAX(DenyMask & 4) = 4 THEN 0 ELSE Max(AllowMask & 4) END + CASE WHEN MAX(DenyMask & 8) = 8 THEN 0 ELSE Max(AllowMask & 8) END + CASE WHEN MAX(DenyMask & 16) = 16 THEN 0 ELSE Max(AllowMask & 16) END + CASE WHEN MAX(DenyMask & 32) = 32 THEN 0 ELSE Max(AllowMask & 32) END + CASE WHEN MAX(DenyMask & 64) = 64 THEN 0 ELSE Max(AllowMask & 64) END + CASE WHEN MAX(DenyMask & 128) = 128 THEN 0 ELSE Max(AllowMask & 128) END AS tinyint) AS AccessMask
  FROM dbo.AccessControlEntry 
  WHERE EntityType = @EntityType
  AND (RoleID IN (SELECT RoleID FROM UserRole WHERE UserID = @UserID UNION SELECT ", UserService.AuthenticatedID, " UNION SELECT ", UserService.EveryoneID, @") OR UserID = @UserID)
  GROUP BY EntityID
) AS Permission ON Permission.EntityID = Content.ID"));
          wheres.Add("ISNULL(Permission.AccessMask, 0) | ISNULL(@GlobalMask, 0) & @AccessMask = @AccessMask");

          db.AddInParameter(cmd, "UserID", DbType.Int32, query.UserID);
          db.AddInParameter(cmd, "EntityType", DbType.Byte, EntityType.Content);
          db.AddInParameter(cmd, "GlobalMask", DbType.Byte, globalMask);
          db.AddInParameter(cmd, "AccessMask", DbType.Byte, query.AccessMask);
        }
      }
      #endregion

      #region Pieces
      // Fragments are joined with newlines, the WHERE fragments with AND, and an empty list turns
      // its placeholder into an empty string.
      string join = string.Empty;

      if (!joins.IsNullOrEmpty())
      {
        join = Environment.NewLine + joins.Join(Environment.NewLine, x => x);
      }

      string where = string.Empty;

      if (!wheres.IsNullOrEmpty())
      {
        where = Environment.NewLine + "WHERE " + wheres.Join(Environment.NewLine + "AND ", x => x);
      }

      cmd.CommandText = StringHelper.NamedFormat(cmd.CommandText, new { join, where });
      #endregion
    }

    /// <summary>
    /// Pages through drafts with the same two-result-set scheme as Search(ContentQuery) but simpler
    /// filters. It filters optionally by one language, then by either one user's drafts or every
    /// draft (DraftBy not 0). It has no full-text or weight handling, and ordering defaults to
    /// Translation.ID.
    /// </summary>
    public PagedList<Content> Search(DraftQuery query)
    {
      List<Content> items = new List<Content>();
      var startRow = query.PageIndex * query.PageSize;
      var db = DatabaseFactory.CreateDatabase();
      var cmd = db.GetSqlStringCommand(" ");

      if (!query.CountOnly)
      {
        cmd.CommandText = @"
WITH Result (" + ContentColumns.Replace("Content.", "C_") + ", " + TranslationColumns.Replace("Translation.", "T_") + ", " + BlobColumns.Replace("Blob.", "B_") + @", RowNumber) AS (
SELECT{top} Content.ID, Content.ParentID, Content.ContentTypeID, Translation.LanguageID, Translation.DraftBy, Translation.IsTransient, Translation.Slug, Translation.OrderBy, Translation.Weight, Translation.Created, Translation.CreatedBy, Translation.Deleted, Translation.DeletedBy, Translation.Commenting, Translation.DisplayInMenu, Translation.IsSearchable, Translation.AllowedChildren, Translation.Locked, Translation.LockedBy, Translation.IsPublished, Translation.PublishedFrom, Translation.PublishedTo, Translation.Template, Translation.ShortTitle, Translation.Title, Translation.Teaser, Translation.ContentData, Translation.MetaData, Translation.Modified, Translation.ModifiedBy, Translation.ChangeDescription, Translation.BlobID, Blob.Name, Blob.Size, ROW_NUMBER() OVER (ORDER BY {orderby}) RowNumber
FROM dbo.Content
JOIN dbo.Translation ON Translation.ContentID = Content.ID
LEFT JOIN dbo.Blob ON Blob.ID = Translation.BlobID{where}
)
SELECT " + ContentColumns.Replace("Content.", "C_") + ", " + TranslationColumns.Replace("Translation.", "T_") + ", " + BlobColumns.Replace("Blob.", "B_") + @"
FROM Result
WHERE RowNumber > @StartRow;

";
        db.AddInParameter(cmd, "StartRow", DbType.Int32, startRow);
      }

      // The count is queried only when CountOnly is set or query.Count is still null.
      if (query.CountOnly || query.Count == null)
      {
        cmd.CommandText = cmd.CommandText + @"SELECT COUNT(*) TotalRowCount
FROM dbo.Content
JOIN dbo.Translation ON Translation.ContentID = Content.ID{where}";
      }

      List<string> wheres = new List<string>();

      if (query.LanguageID != null)
      {
        wheres.Add("Translation.LanguageID = @LanguageID");
        db.AddInParameter(cmd, "LanguageID", DbType.Int32, query.LanguageID.Value);
      }

      if (query.UserID != null)
      {
        wheres.Add("Translation.DraftBy = @DraftBy");
        db.AddInParameter(cmd, "DraftBy", DbType.Int32, query.UserID.Value);
      }
      else
      {
        wheres.Add("Translation.DraftBy <> 0");
      }

      string top = query.PageSize > 0 ? " TOP " + (startRow + query.PageSize) : string.Empty;
      string orderBy = "Translation.ID";

      if (!query.OrderBy.IsNullOrEmpty())
      {
        orderBy = query.OrderBy.Join(", ", x => "Translation." + x.ToString());
      }

      string where = string.Empty;

      if (!wheres.IsNullOrEmpty())
      {
        where = Environment.NewLine + "WHERE " + wheres.Join(Environment.NewLine + "AND ", x => x);
      }

      cmd.CommandText = StringHelper.NamedFormat(cmd.CommandText, new { top, orderBy, where });

      using (var dr = db.ExecuteReader(cmd))
      {
        if (query.CountOnly)
        {
          dr.Read();
          query.Count = dr.GetInt32(0);
        }
        else
        {
          Fill(dr, items);

          if (dr.NextResult() && dr.Read())
          {
            query.Count = dr.GetInt32(0);
          }
          else if (query.PageSize == 0)
          {
            query.Count = items.Count;
          }
        }
      }

      return new PagedList<Content>(items, query.PageIndex, query.PageSize, query.Count ?? 0);
    }

    /// <summary>
    /// Writes an item back by updating the Content row (parent and type) and the one Translation
    /// row identified by ID, LanguageID and DraftBy. Both updates run in one batch inside a
    /// TransactionScope.
    /// </summary>
    public void Update(Content content)
    {
      var db = DatabaseFactory.CreateDatabase();

      using (var scope = new System.Transactions.TransactionScope())
      {
        var cmd = db.GetSqlStringCommand(@"
UPDATE dbo.Content
SET ParentID = @ParentID, 
    ContentTypeID = @ContentTypeID
WHERE Content.ID = @ID;

UPDATE dbo.Translation 
SET DraftBy = @DraftBy,
    IsTransient = @IsTransient,
    Slug = @Slug,
    OrderBy = @OrderBy,
    Weight = @Weight,
    Created = @Created,
    CreatedBy = @CreatedBy,
    Deleted = @Deleted,
    DeletedBy = @DeletedBy,
    Commenting = @Commenting,
    DisplayInMenu = @DisplayInMenu,
    IsSearchable = @IsSearchable,
    AllowedChildren = @AllowedChildren,
    Locked = @Locked, 
    LockedBy = @LockedBy, 
    IsPublished = @IsPublished,
    PublishedFrom = @PublishedFrom,
    PublishedTo = @PublishedTo,
    Template = @Template,
    ShortTitle = @ShortTitle,
    Title = @Title,
    Teaser = @Teaser,
    ContentData = @ContentData,
    MetaData = @MetaData,
    Modified = @Modified,
    ModifiedBy = @ModifiedBy,
    ChangeDescription = @ChangeDescription, 
    SearchText = @SearchText,
    BlobID = @BlobID
WHERE Translation.ContentID = @ID
AND Translation.LanguageID = @LanguageID
AND Translation.DraftBy = @DraftBy;");

        db.AddInParameter(cmd, "ID", DbType.Int32, content.ID);
        db.AddInParameter(cmd, "ParentID", DbType.Int32, content.ParentID);
        db.AddInParameter(cmd, "ContentTypeID", DbType.String, content.ContentTypeID);

        // DraftBy appears both in SET and in the WHERE with the same value, so the update targets
        // the row already holding this draft or the published row and never moves a row between
        // them. For a draft the owner is taken from ModifiedByID, so that must be the drafting
        // user.
        db.AddInParameter(cmd, "DraftBy", DbType.Int32, content.IsDraft ? content.ModifiedByID : 0);
        db.AddInParameter(cmd, "IsTransient", DbType.Boolean, content.IsTransient);
        db.AddInParameter(cmd, "Slug", DbType.AnsiString, content.Slug);
        db.AddInParameter(cmd, "OrderBy", DbType.AnsiString, content.OrderByInternal == null ? null : content.OrderByInternal.ToString());
        db.AddInParameter(cmd, "Weight", DbType.Int16, content.Weight);
        db.AddInParameter(cmd, "Created", DbType.DateTime, content.Created);
        db.AddInParameter(cmd, "CreatedBy", DbType.Int32, content.CreatedByID);
        db.AddInParameter(cmd, "Deleted", DbType.DateTime, content.Deleted);
        db.AddInParameter(cmd, "DeletedBy", DbType.Int32, content.DeletedByID);
        db.AddInParameter(cmd, "Commenting", DbType.Byte, content.CommentingInternal);
        db.AddInParameter(cmd, "DisplayInMenu", DbType.Byte, content.DisplayInMenuInternal);
        db.AddInParameter(cmd, "IsSearchable", DbType.Boolean, content.IsSearchableInternal);
        db.AddInParameter(cmd, "AllowedChildren", DbType.String, content.AllowedChildrenInternal.IsNullOrEmpty() ? (string)null : content.AllowedChildrenInternal.Join(",", x => x));
        db.AddInParameter(cmd, "Locked", DbType.DateTime, content.Locked);
        db.AddInParameter(cmd, "LockedBy", DbType.Int32, content.LockedByID);
        db.AddInParameter(cmd, "IsPublished", DbType.Boolean, content.IsPublished);
        db.AddInParameter(cmd, "PublishedFrom", DbType.DateTime, content.PublishedFrom);
        db.AddInParameter(cmd, "PublishedTo", DbType.DateTime, content.PublishedTo);
        db.AddInParameter(cmd, "Template", DbType.String, content.Template);

        db.AddInParameter(cmd, "ShortTitle", DbType.String, content.ShortTitle);
        db.AddInParameter(cmd, "Title", DbType.String, content.Title);
        db.AddInParameter(cmd, "Teaser", DbType.String, content.TeaserInternal);
        db.AddInParameter(cmd, "ContentData", DbType.Xml, content.ToXml());
        db.AddInParameter(cmd, "MetaData", DbType.Xml, content.MetaData.ToXml());
        db.AddInParameter(cmd, "Modified", DbType.DateTime, content.Modified);
        db.AddInParameter(cmd, "ModifiedBy", DbType.Int32, content.ModifiedByID);
        db.AddInParameter(cmd, "ChangeDescription", DbType.String, content.ChangeDescription);
        db.AddInParameter(cmd, "SearchText", DbType.String, content.AutoSearchText());
        db.AddInParameter(cmd, "BlobID", DbType.Guid, content is Document ? ((Document)content).BlobID : (Guid?)null);

        db.AddInParameter(cmd, "LanguageID", DbType.Int32, content.LanguageID);

        db.ExecuteNonQuery(cmd);

        scope.Complete();
      }
    }

    /// <summary>
    /// Changes only the content type on the Content row; translations keep their stored data.
    /// </summary>
    public void UpdateContentType(int id, string contentTypeID)
    {
      var db = DatabaseFactory.CreateDatabase();

      var cmd = db.GetSqlStringCommand(@"
UPDATE dbo.Content
SET ContentTypeID = @ContentTypeID
WHERE Content.ID = @ID;");

      db.AddInParameter(cmd, "ID", DbType.Int32, id);
      db.AddInParameter(cmd, "ContentTypeID", DbType.String, contentTypeID);

      db.ExecuteNonQuery(cmd);
    }

    /// <summary>
    /// Publishes a user's draft of one language; the draft row is the Translation row whose DraftBy
    /// equals draft.ModifiedByID. Both paths leave a published row (DraftBy 0) with its lock
    /// cleared.
    /// </summary>
    public void Publish(Content draft)
    {
      var db = DatabaseFactory.CreateDatabase();

      using (var scope = new System.Transactions.TransactionScope())
      {

        DbCommand cmd = null;

        // For a transient draft, the draft row itself is turned into the published row: DraftBy 0,
        // IsTransient false, lock cleared.
        if (draft.IsTransient)
        {
          cmd = db.GetSqlStringCommand(@"
UPDATE dbo.Translation SET
  DraftBy = @DraftBy,  
  IsTransient = @IsTransient,  
  Locked = @Locked, 
  LockedBy = @LockedBy
WHERE ContentID = @ContentID
AND LanguageID = @LanguageID
AND DraftBy = @ModifiedBy");

          db.AddInParameter(cmd, "IsTransient", DbType.Boolean, false);
        }
        else
        {
          // Otherwise the draft's values are copied over the existing published row through the
          // derived table Draft, and the draft row is then deleted; both statements run in the one
          // command and transaction. IsTransient is not copied, and the lock columns are reset
          // rather than taken from the draft.
          cmd = db.GetSqlStringCommand(@"
UPDATE dbo.Translation SET 
  DraftBy = @DraftBy,  
  Slug = Draft.Slug,
  OrderBy = Draft.OrderBy,
  Weight = Draft.Weight,
  Created = Draft.Created,
  CreatedBy = Draft.CreatedBy,
  Deleted = Draft.Deleted,
  DeletedBy = Draft.DeletedBy,
  Commenting = Draft.Commenting,
  DisplayInMenu = Draft.DisplayInMenu,
  IsSearchable = Draft.IsSearchable,
  AllowedChildren = Draft.AllowedChildren,
  Locked = @Locked, 
  LockedBy = @LockedBy, 
  IsPublished = Draft.IsPublished,
  PublishedFrom = Draft.PublishedFrom,
  PublishedTo = Draft.PublishedTo,
  Template = Draft.Template,
  ShortTitle = Draft.ShortTitle,
  Title = Draft.Title,
  Teaser = Draft.Teaser,
  ContentData = Draft.ContentData,
  MetaData = Draft.MetaData,
  Modified = Draft.Modified,
  ModifiedBy = Draft.ModifiedBy,
  ChangeDescription = Draft.ChangeDescription, 
  SearchText = Draft.SearchText,
  BlobID = Draft.BlobID
FROM (SELECT Translation.LanguageID, Translation.DraftBy, Translation.IsTransient, Translation.Slug, Translation.OrderBy, Translation.Weight, Translation.Created, Translation.CreatedBy, Translation.Deleted, Translation.DeletedBy, Translation.Commenting, Translation.DisplayInMenu, Translation.IsSearchable, Translation.AllowedChildren, Translation.Locked, Translation.LockedBy, Translation.IsPublished, Translation.PublishedFrom, Translation.PublishedTo, Translation.Template, Translation.ShortTitle, Translation.Title, Translation.Teaser, Translation.ContentData, Translation.MetaData, Translation.Modified, Translation.ModifiedBy, Translation.ChangeDescription, Translation.BlobID, SearchText
      FROM dbo.Translation
      WHERE Translation.ContentID = @ContentID
      AND Translation.LanguageID = @LanguageID 
      AND Translation.DraftBy = @ModifiedBy) AS Draft
WHERE Translation.ContentID = @ContentID
AND Translation.LanguageID = @LanguageID
AND Translation.DraftBy = 0;

DELETE FROM dbo.Translation
WHERE Translation.ContentID = @ContentID
AND Translation.LanguageID = @LanguageID 
AND Translation.DraftBy = @ModifiedBy");
        }

        // Parameters shared by both statements: @DraftBy is always 0 here, and the null Locked and
        // LockedBy values clear any edit lock.
        db.AddInParameter(cmd, "DraftBy", DbType.Int32, 0);
        db.AddInParameter(cmd, "Locked", DbType.DateTime, null);
        db.AddInParameter(cmd, "LockedBy", DbType.Int32, null);

        db.AddInParameter(cmd, "ContentID", DbType.Int32, draft.ID);
        db.AddInParameter(cmd, "LanguageID", DbType.Int32, draft.LanguageID);
        db.AddInParameter(cmd, "ModifiedBy", DbType.Int32, draft.ModifiedByID);

        db.ExecuteNonQuery(cmd);

        scope.Complete();
      }
    }

    /// <summary>
    /// Turns every row of a content-plus-translation reader into a Content, reading by the enum
    /// ordinals. The query must therefore list its columns in exactly that order, with Blob.Name
    /// and Blob.Size at 32 and 33. Rows are appended in reader order, which SelectTranslations
    /// relies on.
    /// </summary>
    protected void Fill(IDataReader dr, List<Content> list)
    {
      Content content = null;
      var contentID = 0;

      while (dr.Read())
      {
        contentID = dr.GetInt32((int)ContentColumn.ID);
        // CreateInstance picks the CLR type from the ContentTypeID string before any field is set,
        // so ContentData later loads into the right subclass.
        content = CreateInstance(contentID, dr.GetString((int)ContentColumn.ContentTypeID));
        content.ID = contentID;
        content.ParentID = dr.IsDBNull((int)ContentColumn.ParentID) ? (int?)null : dr.GetInt32((int)ContentColumn.ParentID);
        content.ContentTypeID = dr.GetString((int)ContentColumn.ContentTypeID);

        content.LanguageIDInternal = dr.GetInt32((int)TranslationColumn.LanguageID);
        // IsDraft only records whether DraftBy is non-zero; the owning user's ID is not kept on
        // the object.
        content.IsDraft = dr.GetInt32((int)TranslationColumn.DraftBy) != 0;
        content.IsTransient = dr.GetBoolean((int)TranslationColumn.IsTransient);
        content.Slug = dr.GetString((int)TranslationColumn.Slug);
        content.OrderByInternal = dr.IsDBNull((int)TranslationColumn.OrderBy) ? null : new SortItem(dr.GetString((int)TranslationColumn.OrderBy));
        content.Weight = dr.IsDBNull((int)TranslationColumn.Weight) ? (short?)null : dr.GetInt16((int)TranslationColumn.Weight);
        content.Created = dr.GetDateTime((int)TranslationColumn.Created);
        content.CreatedByID = dr.GetInt32((int)TranslationColumn.CreatedBy);
        content.Deleted = dr.IsDBNull((int)TranslationColumn.Deleted) ? (DateTime?)null : dr.GetDateTime((int)TranslationColumn.Deleted);
        content.DeletedByID = dr.IsDBNull((int)TranslationColumn.DeletedBy) ? (int?)null : dr.GetInt32((int)TranslationColumn.DeletedBy);
        content.CommentingInternal = dr.IsDBNull((int)TranslationColumn.Commenting) ? (Commenting?)null : (Commenting)dr.GetByte((int)TranslationColumn.Commenting);
        content.DisplayInMenuInternal = dr.IsDBNull((int)TranslationColumn.DisplayInMenu) ? (DisplayInMenu?)null : (DisplayInMenu)dr.GetByte((int)TranslationColumn.DisplayInMenu);
        content.IsSearchableInternal = dr.IsDBNull((int)TranslationColumn.IsSearchable) ? (bool?)null : dr.GetBoolean((int)TranslationColumn.IsSearchable);
        // NULL becomes an empty list; otherwise the comma-separated text written by Insert or
        // Update is split back into type IDs.
        content.AllowedChildrenInternal = dr.IsDBNull((int)TranslationColumn.AllowedChildren) ? new List<string>() : dr.GetString((int)TranslationColumn.AllowedChildren).Split(',').ToList();
        content.Locked = dr.IsDBNull((int)TranslationColumn.Locked) ? (DateTime?)null : dr.GetDateTime((int)TranslationColumn.Locked);
        content.LockedByID = dr.IsDBNull((int)TranslationColumn.LockedBy) ? (int?)null : dr.GetInt32((int)TranslationColumn.LockedBy);
        content.IsPublished = dr.GetBoolean((int)TranslationColumn.IsPublished);
        content.PublishedFrom = dr.IsDBNull((int)TranslationColumn.PublishedFrom) ? (DateTime?)null : dr.GetDateTime((int)TranslationColumn.PublishedFrom);
        content.PublishedTo = dr.IsDBNull((int)TranslationColumn.PublishedTo) ? (DateTime?)null : dr.GetDateTime((int)TranslationColumn.PublishedTo);
        content.Template = dr.IsDBNull((int)TranslationColumn.Template) ? null : dr.GetString((int)TranslationColumn.Template);

        content.ShortTitle = dr.IsDBNull((int)TranslationColumn.ShortTitle) ? null : dr.GetString((int)TranslationColumn.ShortTitle);
        content.Title = dr.GetString((int)TranslationColumn.Title);
        content.TeaserInternal = dr.IsDBNull((int)TranslationColumn.Teaser) ? null : dr.GetString((int)TranslationColumn.Teaser);

        // ContentData is loaded through IPersistable.Load, which fills the item's own properties
        // from the parsed dictionary; a NULL skips loading.
        if (!dr.IsDBNull((int)TranslationColumn.ContentData))
        {
          ((IPersistable)content).Load(dr.GetString((int)TranslationColumn.ContentData).ToPersistableDictionary());
        }

        content.MetaData = dr.IsDBNull((int)TranslationColumn.MetaData) ? new PersistableDictionary() : dr.GetString((int)TranslationColumn.MetaData).ToPersistableDictionary();
        content.Modified = dr.GetDateTime((int)TranslationColumn.Modified);
        content.ModifiedByID = dr.GetInt32((int)TranslationColumn.ModifiedBy);
        content.ChangeDescription = dr.IsDBNull((int)TranslationColumn.ChangeDescription) ? null : dr.GetString((int)TranslationColumn.ChangeDescription);

        // Only a Document gets blob fields. A NULL BlobID becomes Guid.Empty, and a missing blob
        // gives a null name and size 0, since the LEFT JOIN yields NULLs when no Blob row matches.
        if (content is Document)
        {
          ((Document)content).BlobID = dr.IsDBNull((int)TranslationColumn.BlobID) ? Guid.Empty : dr.GetGuid((int)TranslationColumn.BlobID);
          ((Document)content).BlobName = dr.IsDBNull(32) ? null : dr.GetString(32);
          ((Document)content).Size = dr.IsDBNull(33) ? 0 : dr.GetInt64(33);
        }

        list.Add(content);
      }
    }

    /// <summary>
    /// Like Fill, but for queries that add the ten Version columns at ordinals 32 to 41.
    /// Translation settings come from the published row, while the version number, titles, data,
    /// metadata, modification fields and blob come from the Version row.
    /// </summary>
    protected void FillVersion(IDataReader dr, List<Content> list)
    {
      Content content = null;
      var contentID = 0;

      while (dr.Read())
      {
        contentID = dr.GetInt32((int)ContentColumn.ID);
        content = CreateInstance(contentID, dr.GetString((int)ContentColumn.ContentTypeID));
        content.ID = contentID;
        content.ParentID = dr.IsDBNull((int)ContentColumn.ParentID) ? (int?)null : dr.GetInt32((int)ContentColumn.ParentID);
        content.ContentTypeID = dr.GetString((int)ContentColumn.ContentTypeID);

        content.LanguageIDInternal = dr.GetInt32((int)TranslationColumn.LanguageID);
        content.IsDraft = dr.GetInt32((int)TranslationColumn.DraftBy) != 0;
        content.IsTransient = dr.GetBoolean((int)TranslationColumn.IsTransient);
        content.Slug = dr.GetString((int)TranslationColumn.Slug);
        content.OrderByInternal = dr.IsDBNull((int)TranslationColumn.OrderBy) ? null : new SortItem(dr.GetString((int)TranslationColumn.OrderBy));
        content.Weight = dr.IsDBNull((int)TranslationColumn.Weight) ? (short?)null : dr.GetInt16((int)TranslationColumn.Weight);
        content.Created = dr.GetDateTime((int)TranslationColumn.Created);
        content.CreatedByID = dr.GetInt32((int)TranslationColumn.CreatedBy);
        content.Deleted = dr.IsDBNull((int)TranslationColumn.Deleted) ? (DateTime?)null : dr.GetDateTime((int)TranslationColumn.Deleted);
        content.DeletedByID = dr.IsDBNull((int)TranslationColumn.DeletedBy) ? (int?)null : dr.GetInt32((int)TranslationColumn.DeletedBy);
        content.CommentingInternal = dr.IsDBNull((int)TranslationColumn.Commenting) ? (Commenting?)null : (Commenting)dr.GetByte((int)TranslationColumn.Commenting);
        content.DisplayInMenuInternal = dr.IsDBNull((int)TranslationColumn.DisplayInMenu) ? (DisplayInMenu?)null : (DisplayInMenu)dr.GetByte((int)TranslationColumn.DisplayInMenu);
        content.IsSearchableInternal = dr.IsDBNull((int)TranslationColumn.IsSearchable) ? (bool?)null : dr.GetBoolean((int)TranslationColumn.IsSearchable);
        content.AllowedChildrenInternal = dr.IsDBNull((int)TranslationColumn.AllowedChildren) ? new List<string>() : dr.GetString((int)TranslationColumn.AllowedChildren).Split(',').ToList();
        content.Locked = dr.IsDBNull((int)TranslationColumn.Locked) ? (DateTime?)null : dr.GetDateTime((int)TranslationColumn.Locked);
        content.LockedByID = dr.IsDBNull((int)TranslationColumn.LockedBy) ? (int?)null : dr.GetInt32((int)TranslationColumn.LockedBy);
        content.IsPublished = dr.GetBoolean((int)TranslationColumn.IsPublished);
        content.PublishedFrom = dr.IsDBNull((int)TranslationColumn.PublishedFrom) ? (DateTime?)null : dr.GetDateTime((int)TranslationColumn.PublishedFrom);
        content.PublishedTo = dr.IsDBNull((int)TranslationColumn.PublishedTo) ? (DateTime?)null : dr.GetDateTime((int)TranslationColumn.PublishedTo);
        content.Template = dr.IsDBNull((int)TranslationColumn.Template) ? null : dr.GetString((int)TranslationColumn.Template);

        content.Version = dr.GetInt32((int)VersionColumn.Version);
        content.ShortTitle = dr.IsDBNull((int)VersionColumn.ShortTitle) ? null : dr.GetString((int)VersionColumn.ShortTitle);
        content.Title = dr.GetString((int)VersionColumn.Title);
        content.TeaserInternal = dr.IsDBNull((int)VersionColumn.Teaser) ? null : dr.GetString((int)VersionColumn.Teaser);

        if (!dr.IsDBNull((int)VersionColumn.ContentData))
        {
          ((IPersistable)content).Load(dr.GetString((int)VersionColumn.ContentData).ToPersistableDictionary());
        }

        content.MetaData = dr.IsDBNull((int)VersionColumn.MetaData) ? new PersistableDictionary() : dr.GetString((int)VersionColumn.MetaData).ToPersistableDictionary();
        content.Modified = dr.GetDateTime((int)VersionColumn.Modified);
        content.ModifiedByID = dr.GetInt32((int)VersionColumn.ModifiedBy);
        content.ChangeDescription = dr.IsDBNull((int)VersionColumn.ChangeDescription) ? null : dr.GetString((int)VersionColumn.ChangeDescription);

        // Blob name and size follow the version columns, at ordinals 42 and 43.
        if (content is Document)
        {
          ((Document)content).BlobID = dr.IsDBNull((int)VersionColumn.BlobID) ? Guid.Empty : dr.GetGuid((int)VersionColumn.BlobID);
          ((Document)content).BlobName = dr.GetString(42);
          ((Document)content).Size = dr.GetInt64(43);
        }

        list.Add(content);
      }
    }

    /// <summary>
    /// Chooses one translation from rows already ordered by language weight. A single row is
    /// returned as is; otherwise it returns the row in languageID, or failing that the first row,
    /// which is the highest-priority language. Empty input gives null.
    /// </summary>
    private Content SelectTranslation(List<Content> translations, int languageID)
    {
      if (translations.Count == 0)
      {
        return null;
      }

      if (translations.Count == 1)
      {
        return translations[0];
      }

      foreach (var translation in translations)
      {
        if (translation.LanguageID == languageID)
        {
          return translation;
        }
      }

      return translations[0];
    }

    /// <summary>
    /// Reduces rows for many items to one per item; rows of the same item must be adjacent and
    /// ordered by language weight, as the callers' ORDER BY clauses arrange. The stack top is the
    /// current item's chosen row: a new ID pushes, and a row in languageID replaces the top. Rows
    /// (5, lang 2), (5, lang 1), (7, lang 3) with languageID 1 give 5 in lang 1 and 7 in lang 3.
    /// </summary>
    private List<Content> SelectTranslations(List<Content> translations, int languageID)
    {
      var stack = new Stack<Content>();
      Content peek;

      foreach (var translation in translations)
      {
        if (stack.Count == 0)
        {
          stack.Push(translation);
        }
        else
        {
          peek = stack.Peek();

          if (peek.ID != translation.ID)
          {
            stack.Push(translation);
          }
          else if (translation.LanguageID == languageID)
          {
            stack.Pop();
            stack.Push(translation);
          }
        }
      }

      // Enumerating a Stack yields the top first, so Reverse restores the input order: depth-first
      // for sitemaps, root first for ancestors.
      return stack.Reverse().ToList();
    }

    /// <summary>
    /// Resolves a Content instance for a type ID through ServiceLocator. When the resolved object's
    /// full type name differs from the ID, it substitutes a plain Document, Folder or Content by
    /// that object's content-type section and logs a warning with the item ID. Any exception is
    /// logged and rethrown with its original stack.
    /// </summary>
    private Content CreateInstance(int id, string contentTypeID)
    {
      Content content = null;

      try
      {
        content = ServiceLocator.Get<Content>(contentTypeID);
        if (content.GetType().FullName != contentTypeID)
        {
          if (content.ContentType.Section == ContentSection.Files)
          {
            content = new Document();
          }
          else if (content.ContentType.Section == ContentSection.Folders)
          {
            content = new Folder();
          }
          else
          {
            content = new Content();
          }

          _log.WarnFormat("Unable to load {0} with ID {1}. Using {2}.", contentTypeID, id, content.GetType().Name);
        }
      }
      catch (Exception exc)
      {
        _log.ErrorFormat("Failed to load {0} with ID {1}: {2}", contentTypeID, id, exc.Message);
        throw;
      }

      return content;
    }
  }
}
