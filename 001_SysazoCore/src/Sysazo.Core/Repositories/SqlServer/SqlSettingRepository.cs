/*
 * Reads and writes rows of dbo.Setting, each identified by a nullable site ID, a name and a system
 * flag, through the Enterprise Library Database class. Each method starts from a base statement
 * and appends its WHERE and AND clauses to the same command text. When the site ID is null it uses
 * "SiteID IS NULL", because an equality test against NULL never matches in SQL. Values are stored
 * as strings produced by PersistanceHelper.ToXml and turned back into PersistedValue with
 * PersistanceHelper.ToPersistedValue. Each call creates its own Database and runs one command with
 * no transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Repositories;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Sysazo.Core.Repositories.SqlServer
{
    public class SqlSettingRepository : ISettingRepository
    {
        /// <summary>
        /// Returns null both when no row matches and when the matching row's Value column is NULL,
        /// so a caller cannot tell the two apart. Only the first row the reader returns is used.
        /// </summary>
        public PersistedValue Get(int? siteID, string name, bool systemSetting)
        {
            PersistedValue settingValue = null;

            Database database = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand commandValue = database.GetSqlStringCommand(@"
SELECT Value
FROM dbo.Setting");

            // With no site ID, no SiteID parameter is added, because the IS NULL clause needs no
            // value.
            if (!siteID.HasValue)
            {
                commandValue.CommandText += @"
WHERE SiteID IS NULL";
            }
            else
            {
                commandValue.CommandText += @"
WHERE SiteID = @SiteID";

                database.AddInParameter(commandValue, "SiteID", DbType.Int32, siteID);
            }

            // These AND clauses depend on one of the two branches above having already added a
            // WHERE.
            commandValue.CommandText += @"
AND Name = @Name
AND IsSystem = @IsSystem";

            database.AddInParameter(commandValue, "Name", DbType.String, name);
            database.AddInParameter(commandValue, "IsSystem", DbType.Boolean, systemSetting);

            using (IDataReader reader = database.ExecuteReader(commandValue))
            {
                if (reader.Read())
                {
                    if (!reader.IsDBNull(0))
                    {
                        settingValue = PersistanceHelper.ToPersistedValue(reader.GetString(0));
                    }
                }
            }

            return settingValue;
        }

        /// <summary>
        /// Builds a dictionary keyed by Name for one site scope and system flag, and returns it
        /// empty when no rows match. Dictionary.Add throws ArgumentException if two returned rows
        /// share the same name.
        /// </summary>
        public Dictionary<string, PersistedValue> Get(int? siteID, bool systemSetting)
        {
            Dictionary<string, PersistedValue> settings = new Dictionary<string, PersistedValue>();
            Database database = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand commandValue = database.GetSqlStringCommand(@"
SELECT Name, Value
FROM dbo.Setting");

            if (!siteID.HasValue)
            {
                commandValue.CommandText += @"
WHERE SiteID IS NULL";
            }
            else
            {
                commandValue.CommandText += @"
WHERE SiteID = @SiteID";

                database.AddInParameter(commandValue, "SiteID", DbType.Int32, siteID);
            }

            commandValue.CommandText += @"
AND IsSystem = @IsSystem";
            database.AddInParameter(commandValue, "IsSystem", DbType.Boolean, systemSetting);

            using (IDataReader reader = database.ExecuteReader(commandValue))
            {
                while (reader.Read())
                {
                    // A NULL Value still adds its key, with a null entry, so ContainsKey is true
                    // while the value is null.
                    settings.Add(reader.GetString(0), reader.IsDBNull(1) ? null : PersistanceHelper.ToPersistedValue(reader.GetString(1)));
                }
            }

            return settings;
        }

        /// <summary>
        /// Adds a new row without looking for an existing row with the same site, name and flag.
        /// Callers that may already have a row for that key should use Update instead.
        /// </summary>
        public void Insert(int? siteID, string name, bool systemSetting, PersistedValue value)
        {
            Database database = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand commandValue = database.GetSqlStringCommand(@"
INSERT INTO dbo.Setting (SiteID, Name, Value, IsSystem) VALUES (@SiteID, @Name, @Value, @IsSystem)");
            database.AddInParameter(commandValue, "SiteID", DbType.Int32, siteID);
            database.AddInParameter(commandValue, "Name", DbType.String, name);
            database.AddInParameter(commandValue, "Value", DbType.String, PersistanceHelper.ToXml(value));
            database.AddInParameter(commandValue, "IsSystem", DbType.Boolean, systemSetting);


            database.ExecuteNonQuery(commandValue);
        }

        /// <summary>
        /// Deletes only non-system rows, because IsSystem = 0 is fixed in the SQL. A system setting
        /// with the same site and name is left in place, and no error is raised when nothing
        /// matches.
        /// </summary>
        public void Remove(int? siteID, string name)
        {
            Database database = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand commandValue = database.GetSqlStringCommand(@"
DELETE FROM dbo.Setting");

            if (!siteID.HasValue)
            {
                commandValue.CommandText += @"
WHERE SiteID IS NULL";
            }
            else
            {
                commandValue.CommandText += @"
WHERE SiteID = @SiteID";

                database.AddInParameter(commandValue, "SiteID", DbType.Int32, siteID);
            }

            commandValue.CommandText += @"
AND Name = @Name
AND IsSystem = 0";
            database.AddInParameter(commandValue, "Name", DbType.String, name);


            database.ExecuteNonQuery(commandValue);
        }

        /// <summary>
        /// Changes only the Value column of the row matching site, name and flag. The affected-row
        /// count from ExecuteNonQuery is discarded, so updating a missing row silently does
        /// nothing.
        /// </summary>
        public void Update(int? siteID, string name, bool systemSetting, PersistedValue value)
        {
            Database database = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand commandValue = database.GetSqlStringCommand(@"
UPDATE dbo.Setting 
SET Value = @Value");

            if (!siteID.HasValue)
            {
                commandValue.CommandText += @"
WHERE SiteID IS NULL";
            }
            else
            {
                commandValue.CommandText += @"
WHERE SiteID = @SiteID";

                database.AddInParameter(commandValue, "SiteID", DbType.Int32, siteID);
            }
            
            commandValue.CommandText += @"
AND Name = @Name
AND IsSystem = @IsSystem";

            // Parameters are added after the text is finished; they are matched to the SQL by
            // name, so the order of these calls does not matter.
            database.AddInParameter(commandValue, "Value", DbType.String, PersistanceHelper.ToXml(value));
            database.AddInParameter(commandValue, "Name", DbType.String, name);
            database.AddInParameter(commandValue, "IsSystem", DbType.Boolean, systemSetting);

            database.ExecuteNonQuery(commandValue);
        }
    }
}
