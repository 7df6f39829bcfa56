/*
 * Maps rows of the dbo.[User] table to User objects and back through the Enterprise Library Data
 * block, using inline SQL with typed parameters. Each public method gets its own Database from
 * DatabaseFactory and runs one command, so no connection or transaction state is shared between
 * calls. Queries that return whole rows list the columns in the order UserColumn declares, and
 * Fill reads each field by that ordinal. Search builds a paged ROW_NUMBER query and an optional
 * count query as one batch. It collects every filter first and then fills placeholders in the SQL
 * text, so both statements get the same WHERE clause.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Sysazo.Core.Search;

namespace Sysazo.Core.Repositories.SqlServer
{
    public class SqlUserRepository : IUserRepository
    {
        /// <summary>
        /// Ordinal positions of the selected columns. Each member's value must equal its position
        /// in the SELECT lists below (ID is 0, LastSync is 16), because Fill and GetByEmail read by
        /// these numbers, not by column name. Adding or reordering a column means changing this
        /// enum and every SELECT list together.
        /// </summary>
        private enum UserColumn
        {
            ID,
            Username,
            Email,
            Name,
            MetaData,
            Comment,
            IsAdmin,
            IsDeleted,
            Guid,
            ApplicationName,
            ProviderName,
            ProviderUserKey,
            Created,
            IsApproved,
            IsLockedOut,
            LastLogin,
            LastSync
        }

        /// <summary>
        /// Column list in UserColumn order. The queries below spell out an identical list inline,
        /// so both have to be changed in step.
        /// </summary>
        private const string UserColumns = "[User].ID, [User].Username, [User].Email, [User].Name, [User].MetaData, [User].Comment, [User].IsAdmin, [User].IsDeleted, [User].Guid, [User].ApplicationName, [User].ProviderName, [User].ProviderUserKey, [User].Created, [User].IsApproved, [User].IsLockedOut, [User].LastLogin, [User].LastSync";

        /// <summary>
        /// Loads one user by primary key whether or not it is deleted, since no IsDeleted condition
        /// is applied. Fill does the row mapping. An ID with no row leaves the list empty, and the
        /// method then returns null.
        /// </summary>
        public User Get(int id)
        {
            IList<User> user = new List<User>();
            Database db = DatabaseFactory.CreateDatabase();
            DbCommand dbCommand = db.GetSqlStringCommand(@"
SELECT [User].ID, [User].Username, [User].Email, [User].Name, [User].MetaData, [User].Comment, [User].IsAdmin, [User].IsDeleted, [User].Guid, [User].ApplicationName, [User].ProviderName, [User].ProviderUserKey, [User].Created, [User].IsApproved, [User].IsLockedOut, [User].LastLogin, [User].LastSync
FROM dbo.[User]
WHERE ID = @ID");
            db.AddInParameter(dbCommand, "ID", DbType.Int32, id);
            using (IDataReader dr = db.ExecuteReader(dbCommand))
            {
                Fill(dr, user);
            }
            return user.Count > 0 ? user[0] : null;
        }

        /// <summary>
        /// Returns the ID of the user with this username in the given provider and application
        /// scope, or null when no row matches.
        /// </summary>
        public Nullable<Int32> GetByUsername(String username, String providerName, String applicationName)
        {
            // This must be able to find both deleted and not deleted users as it is not
            // intended to be used explicitly, but rather through key finding in 
            // security repositories and only there do we know if a user is deleted or
            // not.
            Database db = DatabaseFactory.CreateDatabase();
            DbCommand dbCommand = db.GetSqlStringCommand(@"
SELECT ID
FROM dbo.[User]
WHERE Username = @Username");
            // A null or empty provider name is matched with IS NULL rather than = @ProviderName,
            // because in SQL a comparison with NULL is never true. For example, providerName ""
            // finds rows whose ProviderName is NULL, not rows storing an empty string.
            if (String.IsNullOrEmpty(providerName))
            {
                dbCommand.CommandText += @"
AND ProviderName IS NULL";
            }
            else
            {
                dbCommand.CommandText += @"
AND ProviderName  = @ProviderName";
                db.AddInParameter(dbCommand, "ProviderName", DbType.String, providerName);
            }
            // Application scope follows the same rule: null or empty matches only NULL
            // ApplicationName rows.
            if (String.IsNullOrEmpty(applicationName))
            {
                dbCommand.CommandText += @"
AND ApplicationName IS NULL";
            }
            else
            {
                dbCommand.CommandText += @"
AND ApplicationName  = @ApplicationName";
                db.AddInParameter(dbCommand, "ApplicationName", DbType.String, applicationName);
            }
            db.AddInParameter(dbCommand, "Username", DbType.String, username);
            // ExecuteScalar yields the first column of the first row. If several rows match, only
            // one ID comes back, and the query has no ORDER BY to decide which.
            Object id = db.ExecuteScalar(dbCommand);
            // With no matching row the scalar is null, which becomes a null Int32?; otherwise the
            // value is converted to Int32.
            return id == null ? (Nullable<Int32>)null : Convert.ToInt32(id);
        }

        /// <summary>
        /// Returns the IDs of every user with this email in the provider and application scope,
        /// deleted users included. The full column list is selected, but only the ID at ordinal 0
        /// is read.
        /// </summary>
        public IList<Int32> GetByEmail(String email, String providerName, String applicationName)
        {
            IList<Int32> users = new List<Int32>();
            Database db = DatabaseFactory.CreateDatabase();
            DbCommand dbCommand = db.GetSqlStringCommand(@"
SELECT [User].ID, [User].Username, [User].Email, [User].Name, [User].MetaData, [User].Comment, [User].IsAdmin, [User].IsDeleted, [User].Guid, [User].ApplicationName, [User].ProviderName, [User].ProviderUserKey, [User].Created, [User].IsApproved, [User].IsLockedOut, [User].LastLogin, [User].LastSync
FROM dbo.[User]
WHERE Email = @Email");
            // Scope matching works as in GetByUsername: null or empty names match NULL columns
            // only.
            if (String.IsNullOrEmpty(providerName))
            {
                dbCommand.CommandText += @"
AND ProviderName IS NULL";
            }
            else
            {
                dbCommand.CommandText += @"
AND ProviderName  = @ProviderName";
                db.AddInParameter(dbCommand, "ProviderName", DbType.String, providerName);
            }
            if (String.IsNullOrEmpty(applicationName))
            {
                dbCommand.CommandText += @"
AND ApplicationName IS NULL";
            }
            else
            {
                dbCommand.CommandText += @"
AND ApplicationName  = @ApplicationName";
                db.AddInParameter(dbCommand, "ApplicationName", DbType.String, applicationName);
            }
            // IsDeleted sorts false before true, so active users come first. With one active and
            // one deleted match, index 0 of the result is the active user's ID.
            dbCommand.CommandText += @"
ORDER BY IsDeleted";
            db.AddInParameter(dbCommand, "Email", DbType.String, email);
            using (IDataReader dr = db.ExecuteReader(dbCommand))
            {
                while (dr.Read())
                {
                    users.Add(dr.GetInt32((Int32)UserColumn.ID));
                }
            }
            return users;
        }

        /// <summary>
        /// Writes every property except ID, then reads back the generated identity. SCOPE_IDENTITY
        /// is limited to this batch's insert, and the CONVERT to int lets the scalar be unboxed
        /// directly as Int32.
        /// </summary>
        public void Insert(User user)
        {
            Database db = DatabaseFactory.CreateDatabase();
            DbCommand dbCommand = db.GetSqlStringCommand(@"
INSERT INTO dbo.[User] (
  Username, Email, Name, MetaData, Comment, IsAdmin, IsDeleted, Guid, ApplicationName, ProviderName, ProviderUserKey, Created, IsApproved, IsLockedOut, LastLogin, LastSync
)
VALUES (
  @Username, @Email, @Name, @MetaData, @Comment, @IsAdmin, @IsDeleted, @Guid, @ApplicationName, @ProviderName, @ProviderUserKey, @Created, @IsApproved, @IsLockedOut, @LastLogin, @LastSync
);

SELECT CONVERT(int, SCOPE_IDENTITY())");
            db.AddInParameter(dbCommand, "Username", DbType.String, user.Username);
            // Email is sent as a non-Unicode string, while the other text columns are sent as
            // Unicode String.
            db.AddInParameter(dbCommand, "Email", DbType.AnsiString, user.Email);
            db.AddInParameter(dbCommand, "Name", DbType.String, user.Name);
            // MetaData is serialised to XML by PersistanceHelper; Fill turns it back into a
            // PersistableDictionary.
            db.AddInParameter(dbCommand, "MetaData", DbType.Xml, PersistanceHelper.ToXml(user.MetaData));
            db.AddInParameter(dbCommand, "Comment", DbType.String, user.Comment);
            db.AddInParameter(dbCommand, "IsAdmin", DbType.Boolean, user.IsAdmin);
            db.AddInParameter(dbCommand, "IsDeleted", DbType.Boolean, user.IsDeleted);
            db.AddInParameter(dbCommand, "Guid", DbType.Guid, user.Guid);
            db.AddInParameter(dbCommand, "ApplicationName", DbType.String, user.ApplicationName);
            db.AddInParameter(dbCommand, "ProviderName", DbType.String, user.ProviderName);
            db.AddInParameter(dbCommand, "ProviderUserKey", DbType.String, user.ProviderUserKey);
            db.AddInParameter(dbCommand, "Created", DbType.DateTime, user.Created);
            db.AddInParameter(dbCommand, "IsApproved", DbType.Boolean, user.IsApproved);
            db.AddInParameter(dbCommand, "IsLockedOut", DbType.Boolean, user.IsLockedOut);
            db.AddInParameter(dbCommand, "LastLogin", DbType.DateTime, user.LastLogin);
            db.AddInParameter(dbCommand, "LastSync", DbType.DateTime, user.LastSync);
            // The new identity is written onto the object the caller passed in.
            user.ID = (Int32)db.ExecuteScalar(dbCommand);
        }

        /// <summary>
        /// Runs a filtered, sorted, paged user search and sets query.Count as a side effect. The
        /// SQL is built in three steps. First the SELECT and/or COUNT statements are written with
        /// {top}, {orderby} and {where} placeholders. Then the filter clauses and their parameters
        /// are collected. Last, NamedFormat fills the placeholders, so both statements share one
        /// WHERE text.
        /// </summary>
        public PagedList<User> Search(UserQuery query)
        {
            IList<User> users = new List<User>();
            // Row numbers start at 1, so startRow is the number of rows skipped. Page 2 of size 10
            // gives startRow 20 and endRow 30. The outer query then keeps rows numbered above 20,
            // and TOP 30 limits the inner set.
            Int32 startRow = query.PageIndex * query.PageSize;
            Int32 endRow = startRow + query.PageSize;
            Database db = DatabaseFactory.CreateDatabase();
            // The command starts with a single space because both statement blocks below are
            // optional and are assigned or appended later.
            DbCommand dbCommand = db.GetSqlStringCommand(" ");

            // A count-only query is not used to fill this list, in which case
            // performing the query would just be a waste
            if (!query.CountOnly)
            {
                // This assignment replaces the placeholder space; the count block, if needed, is
                // appended after it.
                dbCommand.CommandText = @"WITH Result AS (
  SELECT{top} [User].ID, [User].Username, [User].Email, [User].Name, [User].MetaData, [User].Comment, [User].IsAdmin, [User].IsDeleted, [User].Guid, [User].ApplicationName, [User].ProviderName, [User].ProviderUserKey, [User].Created, [User].IsApproved, [User].IsLockedOut, [User].LastLogin, [User].LastSync, ROW_NUMBER() OVER (ORDER BY {orderby}) RowNumber
  FROM dbo.[User]{where}
)
SELECT [User].ID, [User].Username, [User].Email, [User].Name, [User].MetaData, [User].Comment, [User].IsAdmin, [User].IsDeleted, [User].Guid, [User].ApplicationName, [User].ProviderName, [User].ProviderUserKey, [User].Created, [User].IsApproved, [User].IsLockedOut, [User].LastLogin, [User].LastSync
FROM Result AS [User]
WHERE RowNumber > @StartRow;

";
                // StartRow is bound only here, since the count-only batch does not reference it.
                db.AddInParameter(dbCommand, "StartRow", DbType.Int32, startRow);
            }

            // Performing count-only query or count has not been specified by caller
            // This will recalculate Count even if it has already been set. This
            // behavior can be utilized in order to avoid duplicate executions.
            if (query.CountOnly || query.Count == null)
            {
                // The count is appended as a second statement in the same batch and read through
                // NextResult below. In count-only mode it is the only statement.
                dbCommand.CommandText += @"SELECT COUNT(*) TotalRowCount
FROM dbo.[User]{where}";
            }

            List<String> wheres = new List<String>();
            // pageSize 0 makes both startRow and endRow 0, so no TOP is added and every matching
            // row is returned.
            String top = endRow > 0 ? " TOP " + endRow : String.Empty;
            String orderBy = "[User].ID";
            // Each sort item is prefixed with the table alias and rendered through its ToString;
            // with no sort items, rows are numbered by ID.
            if (!CollectionHelper.IsNullOrEmpty(query.OrderBy))
            {
                orderBy = CollectionHelper.Join(query.OrderBy, ", ",
                    x => "[User]." + x.ToString());
            }
            // Unless IncludeSystemUsers is set, only IDs above zero are kept.
            if (!query.IncludeSystemUsers)
            {
                wheres.Add("ID > 0");
            }
            // True keeps rows that have a Guid and false keeps rows without one. When system users
            // are also included, negative IDs pass whatever their Guid, because the ID > 0 clause
            // was not added above.
            if (query.SearchWindowsUsers != null)
            {
                if (query.SearchWindowsUsers.Value)
                {
                    if (query.IncludeSystemUsers)
                    {
                        wheres.Add("(ID < 0 OR Guid IS NOT NULL)");
                    }
                    else
                    {
                        wheres.Add("Guid IS NOT NULL");
                    }
                }
                else
                {
                    wheres.Add("Guid IS NULL");
                }
            }
            // Provider and application filters are skipped whenever SearchWindowsUsers is true, so
            // they apply only when it is false or null.
            if (query.ProviderName != null && query.SearchWindowsUsers != true)
            {
                wheres.Add("ProviderName = @ProviderName");
                db.AddInParameter(dbCommand, "ProviderName", DbType.String, query.ProviderName);
            }
            if (query.ApplicationName != null && query.SearchWindowsUsers != true)
            {
                wheres.Add("ApplicationName = @ApplicationName");
                db.AddInParameter(dbCommand, "ApplicationName", DbType.String, query.ApplicationName);
            }
            // These nullable flags filter only when set; null leaves both true and false rows in.
            if (query.SearchDeleted != null)
            {
                wheres.Add("IsDeleted = @IsDeleted");
                db.AddInParameter(dbCommand, "IsDeleted", DbType.Boolean, query.SearchDeleted);
            }
            if (query.SearchApproved != null)
            {
                wheres.Add("IsApproved = @IsApproved");
                db.AddInParameter(dbCommand, "IsApproved", DbType.Boolean, query.SearchApproved);
            }
            if (query.SearchAdministrators != null)
            {
                wheres.Add("IsAdmin = @IsAdmin");
                db.AddInParameter(dbCommand, "IsAdmin", DbType.Boolean, query.SearchAdministrators);
            }
            // Text is wrapped in % signs, so it matches anywhere inside name, username or email.
            if (query.Text != null)
            {
                wheres.Add("(Name like @Query OR Username like @Query OR Email like @Query)");
                db.AddInParameter(dbCommand, "Query", DbType.String, "%" + query.Text + "%");
            }
            // Role IDs are written into the SQL as number literals. One role produces RoleID = n;
            // several produce RoleID IN (n1, n2, ...).
            if (!CollectionHelper.IsNullOrEmpty(query.Roles))
            {
                if (query.Roles.Count == 1)
                {
                    wheres.Add("ID IN (SELECT UserID FROM UserRole WHERE RoleID = " + query.Roles[0] + ")");
                }
                else
                {
                    wheres.Add("ID IN (SELECT UserID FROM UserRole WHERE RoleID IN (" +
                        CollectionHelper.Join(query.Roles, ", ", i => Convert.ToString(i)) + "))");
                }
            }
            // Only persistable metadata values are filtered on. The value is serialised the same
            // way stored MetaData is, and its n and t attributes and its text are bound as
            // parameters. The XQuery then compares the first matching p element's value, read as
            // nvarchar(max), with that text.
            if (query.MetaDataValue != null && PersistanceHelper.IsPersistable(query.MetaDataValue.ValueType))
            {
                XElement element = PersistanceHelper.ToXElement(query.MetaDataValue);
                String name = element.Attribute("n").Value;
                String typeName = element.Attribute("t").Value;
                String value = element.Value;
                wheres.Add(
                    "MetaData.value('(/d/p[@n = sql:variable(\"@MetaDataName\") and @t = sql:variable(\"@MetaDataType\")])[1]', 'nvarchar(max)') = @MetaDataValue");
                db.AddInParameter(dbCommand, "MetaDataName", DbType.String, name);
                db.AddInParameter(dbCommand, "MetaDataType", DbType.String, typeName);
                db.AddInParameter(dbCommand, "MetaDataValue", DbType.String, value);
            }
            String where = String.Empty;
            // Clauses are joined with AND. With no clauses, both statements stay unfiltered.
            if (!CollectionHelper.IsNullOrEmpty(wheres))
            {
                where = "\r\nWHERE " + CollectionHelper.Join(wheres, "\r\nAND ", x => x);
            }
            // Fills the {top}, {orderby} and {where} placeholders, so the same filter text lands
            // in the paged and the count statement.
            dbCommand.CommandText = dbCommand.CommandText.NamedFormat(new
            {
                top,
                orderby = orderBy,
                where
            });

            using (IDataReader dr = db.ExecuteReader(dbCommand))
            {
                // In count-only mode the batch has one result set with a single row.
                if (query.CountOnly)
                {
                    dr.Read();
                    query.Count = dr.GetInt32(0);
                }
                else
                {
                    Fill(dr, users);
                    // A count result set exists only when Count was null on entry; otherwise the
                    // caller's Count is kept. If no count was produced and pageSize is 0, every
                    // row was fetched, so the number of rows read is the total.
                    if (dr.NextResult() && dr.Read())
                    {
                        query.Count = dr.GetInt32(0);
                    }
                    else if (query.PageSize == 0)
                    {
                        query.Count = users.Count;
                    }
                }
            }
            // A Count still null at this point is reported as 0.
            return new PagedList<User>(users, query.PageIndex, query.PageSize, query.Count ?? 0);
        }

        /// <summary>
        /// Overwrites every column, Created included, of the row whose ID matches user.ID. No row
        /// count is checked, so an unknown ID changes nothing and raises no error.
        /// </summary>
        public void Update(User user)
        {
            Database db = DatabaseFactory.CreateDatabase();
            DbCommand dbCommand = db.GetSqlStringCommand(@"
UPDATE dbo.[User] SET
Username = @Username, 
Email = @Email, 
Name = @Name, 
MetaData = @MetaData,
Comment = @Comment,
IsAdmin = @IsAdmin, 
IsDeleted = @IsDeleted, 
Guid = @Guid,
ApplicationName = @ApplicationName, 
ProviderName = @ProviderName, 
ProviderUserKey = @ProviderUserKey, 
Created = @Created, 
IsApproved = @IsApproved, 
IsLockedOut = @IsLockedOut,
LastLogin = @LastLogin, 
LastSync = @LastSync
WHERE ID = @ID
");
            db.AddInParameter(dbCommand, "Username", DbType.String, user.Username);
            db.AddInParameter(dbCommand, "Email", DbType.AnsiString, user.Email);
            db.AddInParameter(dbCommand, "Name", DbType.String, user.Name);
            db.AddInParameter(dbCommand, "MetaData", DbType.Xml, PersistanceHelper.ToXml(user.MetaData));
            db.AddInParameter(dbCommand, "Comment", DbType.String, user.Comment);
            db.AddInParameter(dbCommand, "IsAdmin", DbType.Boolean, user.IsAdmin);
            db.AddInParameter(dbCommand, "IsDeleted", DbType.Boolean, user.IsDeleted);
            db.AddInParameter(dbCommand, "Guid", DbType.Guid, user.Guid);
            db.AddInParameter(dbCommand, "ApplicationName", DbType.String, user.ApplicationName);
            db.AddInParameter(dbCommand, "ProviderName", DbType.String, user.ProviderName);
            db.AddInParameter(dbCommand, "ProviderUserKey", DbType.String, user.ProviderUserKey);
            db.AddInParameter(dbCommand, "Created", DbType.DateTime, user.Created);
            db.AddInParameter(dbCommand, "IsApproved", DbType.Boolean, user.IsApproved);
            db.AddInParameter(dbCommand, "IsLockedOut", DbType.Boolean, user.IsLockedOut);
            db.AddInParameter(dbCommand, "LastLogin", DbType.DateTime, user.LastLogin);
            db.AddInParameter(dbCommand, "LastSync", DbType.DateTime, user.LastSync);
            db.AddInParameter(dbCommand, "ID", DbType.Int32, user.ID);
            db.ExecuteNonQuery(dbCommand);
        }

        /// <summary>
        /// Reads every remaining row of the current result set only, leaving the reader ready for
        /// NextResult as Search needs. ID, Username, the flags and Created are read without null
        /// checks; the other columns are tested with IsDBNull first. A NULL MetaData becomes an
        /// empty PersistableDictionary rather than null.
        /// </summary>
        protected void Fill(IDataReader dr, IList<User> list)
        {
            User user = null;
            while (dr.Read())
            {
                user = new User();
                user.ID = dr.GetInt32((Int32)UserColumn.ID);
                user.Username = dr.GetString((Int32)UserColumn.Username);
                user.Email = dr.IsDBNull((Int32)UserColumn.Email) ? null : dr.GetString((Int32)UserColumn.Email);
                user.Name = dr.IsDBNull((Int32)UserColumn.Name) ? null : dr.GetString((Int32)UserColumn.Name);
                user.MetaData = dr.IsDBNull((Int32)UserColumn.MetaData) ? new PersistableDictionary() : PersistanceHelper.ToPersistableDictionary(dr.GetString((Int32)UserColumn.MetaData));
                user.Comment = dr.IsDBNull((Int32)UserColumn.Comment) ? null : dr.GetString((Int32)UserColumn.Comment);
                user.IsAdmin = dr.GetBoolean((Int32)UserColumn.IsAdmin);
                user.IsDeleted = dr.GetBoolean((Int32)UserColumn.IsDeleted);
                user.Guid = dr.IsDBNull((Int32)UserColumn.Guid) ? (Guid?)null : dr.GetGuid((Int32)UserColumn.Guid);
                user.ApplicationName = dr.IsDBNull((Int32)UserColumn.ApplicationName) ? null : dr.GetString((Int32)UserColumn.ApplicationName);
                user.ProviderName = dr.IsDBNull((Int32)UserColumn.ProviderName) ? null : dr.GetString((Int32)UserColumn.ProviderName);
                user.ProviderUserKey = dr.IsDBNull((Int32)UserColumn.ProviderUserKey) ? null : dr.GetString((Int32)UserColumn.ProviderUserKey);
                user.Created = dr.GetDateTime((Int32)UserColumn.Created);
                user.IsApproved = dr.GetBoolean((Int32)UserColumn.IsApproved);
                user.IsLockedOut = dr.GetBoolean((Int32)UserColumn.IsLockedOut);
                user.LastLogin = dr.IsDBNull((Int32)UserColumn.LastLogin) ? (DateTime?)null : dr.GetDateTime((Int32)UserColumn.LastLogin);
                user.LastSync = dr.IsDBNull((Int32)UserColumn.LastSync) ? (DateTime?)null : dr.GetDateTime((Int32)UserColumn.LastSync);
                list.Add(user);
            }
        }
    }
}
