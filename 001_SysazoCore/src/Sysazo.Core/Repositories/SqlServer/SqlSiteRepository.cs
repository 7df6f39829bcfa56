/*
 * Loads and stores sites together with their language rows, where one Site object stands for a
 * single site row paired with a single language row. GetAll reads the Site–Language join, and Fill
 * maps each result row by column position using the two private enums. A site with three languages
 * therefore comes back as three Site objects that share the same ID. Insert and Update write both
 * tables inside a TransactionScope, so the two statements commit or roll back together.
 * AddLanguage writes only a language row for a site that already exists. New identity values are
 * read back through SCOPE_IDENTITY and written onto the Site object that was passed in.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Transactions;
using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Repositories;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Sysazo.Core.Repositories.SqlServer
{
    public class SqlSiteRepository : ISiteRepository
    {
        private const string SiteColumns = "Site.ID, Site.SystemName, Site.FallbackMode, Site.IsDefault";
        /// <summary>
        /// Ordinal positions 0–3 of the site columns in the GetAll SELECT; the order here must
        /// match the order of that SELECT list.
        /// </summary>
        private enum SiteColumn
        {
            ID,
            SystemName,
            FallbackMode,
            IsDefault
        }

        private const string LanguageColumns = "Language.ID, Language.SiteID, Language.LanguageCode, Language.Title, Language.Teaser, Language.DefaultContentID, Language.Template, Language.IsEnabled, Language.OrderBy, Language.Weight, Language.MetaData";
        /// <summary>
        /// Starts at 4 because the language columns come right after the four site columns, so ID
        /// is ordinal 4 and MetaData is 14. Adding a site column to the query means shifting every
        /// value here.
        /// </summary>
        private enum LanguageColumn
        {
            ID = 4,
            SiteID,
            LanguageCode,
            Title,
            Teaser,
            DefaultContentID,
            Template,
            IsEnabled,
            OrderBy,
            Weight,
            MetaData
        }
                
        /// <summary>
        /// The inner JOIN leaves out any site that has no language rows. Rows are ordered by site
        /// ID and then by weight. A NULL weight counts as 32767, the largest smallint, so
        /// unweighted languages sort last within their site.
        /// </summary>
        public List<Site> GetAll()
        {
            List<Site> list = new List<Site>();
            Database database = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand commandValue = database.GetSqlStringCommand(@"
SELECT Site.ID, Site.SystemName, Site.FallbackMode, Site.IsDefault,
       Language.ID, Language.SiteID, Language.LanguageCode, Language.Title, Language.Teaser, Language.DefaultContentID, Language.Template, Language.IsEnabled, Language.OrderBy, Language.Weight, Language.MetaData
FROM dbo.Site
JOIN dbo.Language ON Language.SiteID = Site.ID
ORDER BY Site.ID, COALESCE(Language.Weight, 32767)");

            using (IDataReader reader = database.ExecuteReader(commandValue))
            {
                Fill(reader, list);
            }

            return list;
        }

        /// <summary>
        /// True when at least one Translation row points at the language. COUNT returns an SQL int,
        /// which is why the direct cast to int works.
        /// </summary>
        public bool HasContent(int languageID)
        {
            Database database = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand commandValue = database.GetSqlStringCommand(@"
SELECT COUNT (*) 
FROM dbo.Translation 
WHERE LanguageID = @LanguageID
");
            database.AddInParameter(commandValue, "LanguageID", DbType.Int32, languageID);
            int count = (int)database.ExecuteScalar(commandValue);
            return count > 0;
        }

        /// <summary>
        /// Inserts the site row first, because its new identity is needed as the SiteID of the
        /// language row. The IsDefault column is not written here; SetDefault changes it.
        /// </summary>
        public void Insert(Site site)
        {
            Database database = DatabaseFactory.CreateDatabase();

            using (TransactionScope scope = new TransactionScope())
            {
                System.Data.Common.DbCommand commandValue = database.GetSqlStringCommand(@"
INSERT INTO dbo.Site (SystemName, FallbackMode) 
VALUES (@SystemName, @FallbackMode);

SELECT CONVERT(int, SCOPE_IDENTITY())");
                database.AddInParameter(commandValue, "SystemName", DbType.String, site.SystemName);
                database.AddInParameter(commandValue, "FallbackMode", DbType.Byte, site.FallbackMode);

                // site.ID is assigned before the language insert runs. If that insert throws, the
                // database rows roll back but the object keeps the ID.
                site.ID = (int)database.ExecuteScalar(commandValue);

                commandValue = database.GetSqlStringCommand(@"
INSERT INTO dbo.Language (SiteID, LanguageCode, Title, Teaser, DefaultContentID, Template, IsEnabled, OrderBy, Weight, MetaData)
VALUES (@SiteID, @LanguageCode, @Title, @Teaser, @DefaultContentID, @Template, @IsEnabled, @OrderBy, @Weight, @MetaData);

SELECT CONVERT(int, SCOPE_IDENTITY())");

                database.AddInParameter(commandValue, "SiteID", DbType.Int32, site.ID);
                // LanguageCode is sent as fixed-length ANSI text. OrderBy is stored as SortItem's
                // string form, which Fill passes back to the SortItem constructor when reading.
                database.AddInParameter(commandValue, "LanguageCode", DbType.AnsiStringFixedLength, site.LanguageCode);
                database.AddInParameter(commandValue, "Title", DbType.String, site.Title);
                database.AddInParameter(commandValue, "Teaser", DbType.String, site.Teaser);
                database.AddInParameter(commandValue, "DefaultContentID", DbType.Int32, site.DefaultContentID);
                database.AddInParameter(commandValue, "Template", DbType.String, site.Template);
                database.AddInParameter(commandValue, "IsEnabled", DbType.Boolean, site.IsEnabled);
                database.AddInParameter(commandValue, "OrderBy", DbType.AnsiString, site.OrderBy.ToString());
                database.AddInParameter(commandValue, "Weight", DbType.Int16, site.Weight);
                database.AddInParameter(commandValue, "MetaData", DbType.Xml, PersistanceHelper.ToXml(site.MetaData));
                site.LanguageID = (int)database.ExecuteScalar(commandValue);
                // Without Complete, disposing the scope rolls back both inserts.
                scope.Complete();
            }
        }

        /// <summary>
        /// Runs outside any transaction, and site.ID must already hold the ID of an existing site
        /// row. Only LanguageID is set on the object; ID is left unchanged.
        /// </summary>
        public void AddLanguage(Site site)
        {
            Database database = DatabaseFactory.CreateDatabase();

            System.Data.Common.DbCommand commandValue = database.GetSqlStringCommand(@"
INSERT INTO dbo.Language (SiteID, LanguageCode, Title, Teaser, DefaultContentID, Template, IsEnabled, OrderBy, Weight, MetaData)
VALUES (@SiteID, @LanguageCode, @Title, @Teaser, @DefaultContentID, @Template, @IsEnabled, @OrderBy, @Weight, @MetaData);

SELECT CONVERT(int, SCOPE_IDENTITY())");

            database.AddInParameter(commandValue, "SiteID", DbType.Int32, site.ID);
            database.AddInParameter(commandValue, "LanguageCode", DbType.AnsiStringFixedLength, site.LanguageCode);
            database.AddInParameter(commandValue, "Title", DbType.String, site.Title);
            database.AddInParameter(commandValue, "Teaser", DbType.String, site.Teaser);
            database.AddInParameter(commandValue, "DefaultContentID", DbType.Int32, site.DefaultContentID);
            database.AddInParameter(commandValue, "Template", DbType.String, site.Template);
            database.AddInParameter(commandValue, "IsEnabled", DbType.Boolean, site.IsEnabled);
            database.AddInParameter(commandValue, "OrderBy", DbType.AnsiString, site.OrderBy.ToString());
            database.AddInParameter(commandValue, "Weight", DbType.Int16, site.Weight);
            database.AddInParameter(commandValue, "MetaData", DbType.Xml, PersistanceHelper.ToXml(site.MetaData));
            site.LanguageID = (int)database.ExecuteScalar(commandValue);
        }

        /// <summary>
        /// Issues a DELETE against dbo.Site only; this method sends no statement for the site's
        /// Language rows.
        /// </summary>
        public void Remove(int id)
        {
            Database database = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand commandValue = database.GetSqlStringCommand(@"
DELETE FROM dbo.Site
WHERE ID = @ID");
            database.AddInParameter(commandValue, "ID", DbType.Int32, id);
            database.ExecuteNonQuery(commandValue);
        }

        public void RemoveLanguage(int languageID)
        {
            Database database = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand commandValue = database.GetSqlStringCommand(@"
DELETE FROM dbo.Language
WHERE ID = @LanguageID");
            database.AddInParameter(commandValue, "LanguageID", DbType.Int32, languageID);
            database.ExecuteNonQuery(commandValue);
        }

        /// <summary>
        /// Both statements run in one batch: every site is cleared first, then only the matching
        /// site is set. If the ID matches no row, no site is left as default.
        /// </summary>
        public void SetDefault(int id)
        {
            Database database = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand commandValue = database.GetSqlStringCommand(@"
UPDATE dbo.Site 
SET IsDefault = 0;

UPDATE dbo.Site
SET IsDefault = 1
WHERE ID = @ID");
            database.AddInParameter(commandValue, "ID", DbType.Int32, id);
            database.ExecuteNonQuery(commandValue);
        }

        /// <summary>
        /// The site row is matched by site.ID and the language row by site.LanguageID. Because
        /// SiteID is also rewritten from site.ID, the language row ends up attached to whichever
        /// site ID the object holds.
        /// </summary>
        public void Update(Site site)
        {
            Database database = DatabaseFactory.CreateDatabase();

            using (TransactionScope scope = new TransactionScope())
            {
                System.Data.Common.DbCommand commandValue = database.GetSqlStringCommand(@"
UPDATE dbo.Site SET
SystemName = @SystemName,
FallbackMode = @FallbackMode
WHERE ID = @ID");

                database.AddInParameter(commandValue, "ID", DbType.Int32, site.ID);
                database.AddInParameter(commandValue, "SystemName", DbType.String, site.SystemName);
                database.AddInParameter(commandValue, "FallbackMode", DbType.Byte, site.FallbackMode);

                database.ExecuteNonQuery(commandValue);

                commandValue = database.GetSqlStringCommand(@"
UPDATE dbo.Language 
SET SiteID = @SiteID, 
    LanguageCode = @LanguageCode, 
    Title = @Title, 
    Teaser = @Teaser, 
    DefaultContentID = @DefaultContentID,
    Template = @Template,
    IsEnabled = @IsEnabled,
    OrderBy = @OrderBy,
    Weight = @Weight,
    MetaData = @MetaData
WHERE ID = @ID");

                database.AddInParameter(commandValue, "SiteID", DbType.Int32, site.ID);
                database.AddInParameter(commandValue, "LanguageCode", DbType.AnsiStringFixedLength, site.LanguageCode);
                database.AddInParameter(commandValue, "Title", DbType.String, site.Title);
                database.AddInParameter(commandValue, "Teaser", DbType.String, site.Teaser);
                database.AddInParameter(commandValue, "DefaultContentID", DbType.Int32, site.DefaultContentID);
                database.AddInParameter(commandValue, "Template", DbType.String, site.Template);
                database.AddInParameter(commandValue, "IsEnabled", DbType.Boolean, site.IsEnabled);
                database.AddInParameter(commandValue, "OrderBy", DbType.AnsiString, site.OrderBy.ToString());
                database.AddInParameter(commandValue, "Weight", DbType.Int16, site.Weight);
                database.AddInParameter(commandValue, "MetaData", DbType.Xml, PersistanceHelper.ToXml(site.MetaData));
                // Here the ID parameter is the language ID, not the site ID used by the first
                // command.
                database.AddInParameter(commandValue, "ID", DbType.Int32, site.LanguageID);

                database.ExecuteNonQuery(commandValue);

                scope.Complete();
            }
        }

        /// <summary>
        /// Creates a new Site for every reader row and does no grouping by site. Nullable string
        /// and number columns become null. A NULL OrderBy becomes an empty SortItem, and a NULL
        /// MetaData becomes an empty PersistableDictionary, so those two properties are never null
        /// after loading. Columns read without an IsDBNull check will throw if the database returns
        /// NULL for them.
        /// </summary>
        protected void Fill(IDataReader dr, List<Site> list)
        {
            Site item = null;

            while (dr.Read())
            {
                item = new Site();
                item.ID = dr.GetInt32((int)SiteColumn.ID);
                item.SystemName = dr.GetString((int)SiteColumn.SystemName);
                // FallbackMode is stored as a single byte (written with DbType.Byte), so it is
                // read with GetByte and cast to the enum.
                item.FallbackMode = (FallbackMode)dr.GetByte((int)SiteColumn.FallbackMode);
                item.IsDefault = dr.GetBoolean((int)SiteColumn.IsDefault);
                item.LanguageID = dr.GetInt32((int)LanguageColumn.ID);
                item.LanguageCode = dr.GetString((int)LanguageColumn.LanguageCode);
                item.Title = dr.IsDBNull((int)LanguageColumn.Title) ? null : dr.GetString((int)LanguageColumn.Title);
                item.Teaser = dr.IsDBNull((int) LanguageColumn.Teaser) ? null : dr.GetString((int) LanguageColumn.Teaser);
                item.DefaultContentID = dr.IsDBNull((int) LanguageColumn.DefaultContentID) ? (int?)null : dr.GetInt32((int) LanguageColumn.DefaultContentID);
                item.Template = dr.IsDBNull((int)LanguageColumn.Template) ? null : dr.GetString((int)LanguageColumn.Template);
                item.IsEnabled = dr.GetBoolean((int)LanguageColumn.IsEnabled);
                item.OrderBy = dr.IsDBNull((int)LanguageColumn.OrderBy) ? new Search.SortItem() : new Search.SortItem(dr.GetString((int)LanguageColumn.OrderBy));
                // Weight is read with GetInt16, matching the DbType.Int16 used when it is written.
                item.Weight = dr.IsDBNull((int)LanguageColumn.Weight) ? (short?)null : dr.GetInt16((int)LanguageColumn.Weight);
                item.MetaData = dr.IsDBNull((int)LanguageColumn.MetaData) ? new PersistableDictionary() : PersistanceHelper.ToPersistableDictionary(dr.GetString((int)LanguageColumn.MetaData));

                list.Add(item);
            }
        }
    }
}
