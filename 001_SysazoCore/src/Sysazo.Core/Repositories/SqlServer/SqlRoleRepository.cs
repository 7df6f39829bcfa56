/*
 * Reads and writes roles and user-role links in SQL Server through Enterprise Library, where each
 * method opens its own Database from DatabaseFactory and runs one parameterized command. The three
 * Get overloads and Search hand their readers to Fill, which maps columns by position using
 * RoleColumn, so every SELECT must list columns in RoleColumns order. Search builds its SQL from
 * {top}, {columns}, {orderby} and {where} placeholders filled by NamedFormat, and can return a
 * page, a total count, or both as two result sets. Order-by entries pass through
 * ToOrderByExpression, which only accepts RoleColumn names.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data;
using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Search;
using System.Linq;
using Sysazo.Core.Services;

namespace Sysazo.Core.Repositories.SqlServer
{
	/// <summary>
	/// Represents a data access layer for Role instances on SQL Server
	/// </summary>
	public class SqlRoleRepository : IRoleRepository
	{
		#region Role Columns Enum

		/// <summary>
		/// Each member's ordinal is the column position Fill reads, and its names are the only
		/// accepted order-by columns, so reordering or renaming it changes both.
		/// </summary>
		private enum RoleColumn
		{
			ID,
			Name,
			Description,
			Created,
			Modified,
			MetaData,
			Guid,
		}

		#endregion

		#region Role Columns

		/// <summary>
		/// Must stay in the same order as RoleColumn because Search's paged query selects exactly
		/// these columns.
		/// </summary>
		private const string RoleColumns = "Role.ID, Role.Name, Role.Description, Role.Created, Role.Modified, Role.MetaData, Role.Guid";

		#endregion

		#region IRoleRepository Members

		public void AddUserToRole(int userID, int roleID)
		{
			var db = DatabaseFactory.CreateDatabase();

			var cmd = db.GetSqlStringCommand(@"
INSERT INTO dbo.UserRole (UserID, RoleID)
VALUES (@UserID, @RoleID)");

			db.AddInParameter(cmd, "UserID", DbType.Int32, userID);
			db.AddInParameter(cmd, "RoleID", DbType.Int32, roleID);

			db.ExecuteNonQuery(cmd);
		}

		/// <summary>
		/// Returns the first matching row, or null when the query yields no rows.
		/// </summary>
		public Role Get(int id)
		{
			var items = new List<Role>();
			var db = DatabaseFactory.CreateDatabase();

			var cmd = db.GetSqlStringCommand(@"
SELECT Role.ID, Role.Name, Role.Description, Role.Created, Role.Modified, Role.MetaData, Role.Guid
FROM dbo.Role
WHERE ID = @ID");

			db.AddInParameter(cmd, "ID", DbType.Int32, id);

			using (IDataReader dr = db.ExecuteReader(cmd))
			{
				Fill(dr, items);
			}

			if (items.Count == 0)
				return null;

			return items[0];
		}

		public Role Get(Guid guid)
		{
			var items = new List<Role>();
			var db = DatabaseFactory.CreateDatabase();

			var cmd = db.GetSqlStringCommand(@"
SELECT Role.ID, Role.Name, Role.Description, Role.Created, Role.Modified, Role.MetaData, Role.Guid
FROM dbo.Role
WHERE Guid = @Guid");

			db.AddInParameter(cmd, "Guid", DbType.Guid, guid);

			using (IDataReader dr = db.ExecuteReader(cmd))
			{
				Fill(dr, items);
			}

			if (items.Count == 0)
				return null;

			return items[0];
		}

		/// <summary>
		/// If several rows share a name, the query has no ORDER BY, so which row is returned first
		/// is not fixed by this code.
		/// </summary>
		public Role Get(string name)
		{
			var items = new List<Role>();
			var db = DatabaseFactory.CreateDatabase();

			var cmd = db.GetSqlStringCommand(@"
SELECT Role.ID, Role.Name, Role.Description, Role.Created, Role.Modified, Role.MetaData, Role.Guid
FROM dbo.Role
WHERE Name = @Name");

			db.AddInParameter(cmd, "Name", DbType.String, name);

			using (IDataReader dr = db.ExecuteReader(cmd))
			{
				Fill(dr, items);
			}

			if (items.Count == 0)
				return null;

			return items[0];
		}

		public void Insert(Role role)
		{
			var db = DatabaseFactory.CreateDatabase();

			// Both statements run in one batch, so SCOPE_IDENTITY returns the ID generated by this
			// insert, and CONVERT makes ExecuteScalar return a value the int cast accepts.
			var cmd = db.GetSqlStringCommand(@"
INSERT INTO dbo.Role (Name, Description, Created, Modified, MetaData, Guid)
VALUES (@Name, @Description, @Created, @Modified, @MetaData, @Guid);

SELECT CONVERT(int, SCOPE_IDENTITY())");

			db.AddInParameter(cmd, "Name", DbType.String, role.Name);
			db.AddInParameter(cmd, "Description", DbType.String, role.Description);
			db.AddInParameter(cmd, "Created", DbType.DateTime, role.Created);
			db.AddInParameter(cmd, "Modified", DbType.DateTime, role.Modified);
			db.AddInParameter(cmd, "MetaData", DbType.Xml, PersistanceHelper.ToXml(role.MetaData));
			db.AddInParameter(cmd, "Guid", DbType.Guid, role.Guid);

			// Writes the new key back onto the caller's Role.
			role.ID = (int)db.ExecuteScalar(cmd);
		}

		public void Remove(int id)
		{
			var db = DatabaseFactory.CreateDatabase();

			// Deletes only the Role row and leaves UserRole rows for that ID alone.
			var cmd = db.GetSqlStringCommand(@"
DELETE FROM dbo.Role
WHERE ID = @ID");

			db.AddInParameter(cmd, "ID", DbType.Int32, id);

			db.ExecuteNonQuery(cmd);
		}

		public void RemoveUserFromRole(int userID, int roleID)
		{
			var db = DatabaseFactory.CreateDatabase();

			var cmd = db.GetSqlStringCommand(@"
DELETE FROM dbo.UserRole 
WHERE UserID = @UserID
AND RoleID = @RoleID");

			db.AddInParameter(cmd, "UserID", DbType.Int32, userID);
			db.AddInParameter(cmd, "RoleID", DbType.Int32, roleID);

			db.ExecuteNonQuery(cmd);
		}

		public PagedList<Role> Search(RoleQuery query)
		{
			var items = new List<Role>();
			// For PageIndex 2 and PageSize 10, startRow is 20 and endRow is 30, so TOP 30 ordered
			// rows are numbered and RowNumber > 20 keeps rows 21 to 30.
			var startRow = query.PageIndex * query.PageSize;
			var endRow = startRow + query.PageSize;
			var db = DatabaseFactory.CreateDatabase();
			// Placeholder text; the real CommandText is assembled below before the command
			// executes.
			var cmd = db.GetSqlStringCommand(" ");

			if (!query.CountOnly)
			{
				cmd.CommandText = @"WITH Result AS (
SELECT{top} {columns}, ROW_NUMBER() OVER (ORDER BY {orderby}) RowNumber
FROM dbo.Role{where}
)
SELECT {columns}
FROM Result AS Role
WHERE RowNumber > @StartRow;

";
				db.AddInParameter(cmd, "StartRow", DbType.Int32, startRow);
			}

			// The count runs as a second result set only when asked for, or when no count is known
			// from an earlier call.
			if (query.CountOnly || !query.Count.HasValue)
			{
				cmd.CommandText += @"SELECT COUNT(*) TotalRowCount
FROM dbo.Role{where}";
			}

			var where = new List<string>();
			// A PageSize of 0 on page 0 gives endRow 0, so TOP is dropped and every matching row
			// is returned.
			var top = (endRow > 0 ? " TOP " + endRow : string.Empty);
			var orderBy = "Role.ID";

			if (!query.OrderBy.IsNullOrEmpty())
				orderBy = query.OrderBy.Join(", ", x => ToOrderByExpression(Convert.ToString(x)));

			// search for system roles
			if (!query.IncludeSystemRoles)
				where.Add("ID > 0");

			// search for windows roles
			if (query.SearchWindowsRoles != null)
			{
				if (query.SearchWindowsRoles.Value)
				{
					// With system roles included the ID > 0 filter is absent, so negative IDs are
					// ORed with Guid-bearing roles, while ID 0 without a Guid matches neither
					// branch.
					if (query.IncludeSystemRoles)
						where.Add("(ID < 0 OR Guid IS NOT NULL)"); // include system roles
					else
						where.Add("Guid IS NOT NULL");
				}
				else
				{
					// filter out windows roles
					where.Add("Guid IS NULL");
				}
			}

			// search query
			if (query.Text != null)
			{
				where.Add("Name like @Query");
				// The text is wrapped in % for a substring match, and any % or _ inside it still
				// act as LIKE wildcards.
				db.AddInParameter(cmd, "Query", DbType.String, "%" + query.Text + "%");
			}

			// search for users
			if (!query.Users.IsNullOrEmpty())
			{
				// Each user's role set is widened with fixed role IDs from UserService: Everyone
				// always, Anonymous if the anonymous user is listed, Authenticated if any user ID
				// is positive.
				var everyoneUserUnion = " UNION SELECT " + UserService.EveryoneID;

				if (query.Users.Contains(UserService.AnonymousID))
					everyoneUserUnion += " UNION SELECT " + UserService.AnonymousID;

				if (query.Users.Any(x => x > 0))
					everyoneUserUnion += " UNION SELECT " + UserService.AuthenticatedID;

				if (query.Users.Count == 1)
				{
					// A lone anonymous user skips the UserRole lookup and gets just the Anonymous
					// and Everyone roles.
					if (query.Users[0] == UserService.AnonymousID)
						where.Add("ID IN (" + UserService.AnonymousID + ", " + UserService.EveryoneID + ")");
					else
						where.Add("ID IN (SELECT RoleID FROM UserRole WHERE UserID = " + query.Users[0] + everyoneUserUnion + ")");
				}
				else
					where.Add("ID IN (SELECT RoleID FROM UserRole WHERE UserID IN (" + query.Users.Join(", ", i => i.ToString()) + ")" + everyoneUserUnion + ")");
			}

			string whereClause = string.Empty;

			if (!where.IsNullOrEmpty())
			{
				// Conditions are joined with AND, and the same clause fills {where} in both the
				// paged query and the count query.
				whereClause = "\r\nWHERE " + where.Join("\r\nAND ", x => x);
			}

			cmd.CommandText = cmd.CommandText.NamedFormat(new
			{
				top = top,
				columns = RoleColumns,
				orderby = orderBy,
				where = whereClause
			});

			using (IDataReader dr = db.ExecuteReader(cmd))
			{
				if (query.CountOnly)
				{
					// Only the count statement was built, so its single row is the first result
					// set.
					dr.Read();
					query.Count = dr.GetInt32(0);
				}
				else
				{
					Fill(dr, items);

					// No second result set means the count was skipped because Count already had a
					// value; a PageSize of 0 then takes the loaded row count, otherwise the
					// existing Count stays.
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

			// A Count still null here is passed as 0.
			return new PagedList<Role>(items, query.PageIndex, query.PageSize, query.Count ?? 0);
		}

		public void Update(Role role)
		{
			var db = DatabaseFactory.CreateDatabase();

			// Overwrites every column of the row with that ID, Created included, so callers must
			// send the full role.
			var cmd = db.GetSqlStringCommand(@"
UPDATE dbo.Role SET
  Name = @Name, 
  Description = @Description, 
  Created = @Created, 
  Modified = @Modified, 
  MetaData = @MetaData,
  Guid = @Guid
WHERE ID = @ID
");

			db.AddInParameter(cmd, "ID", DbType.Int32, role.ID);
			db.AddInParameter(cmd, "Name", DbType.String, role.Name);
			db.AddInParameter(cmd, "Description", DbType.String, role.Description);
			db.AddInParameter(cmd, "Created", DbType.DateTime, role.Created);
			db.AddInParameter(cmd, "Modified", DbType.DateTime, role.Modified);
			db.AddInParameter(cmd, "MetaData", DbType.Xml, PersistanceHelper.ToXml(role.MetaData));
			db.AddInParameter(cmd, "Guid", DbType.Guid, role.Guid);

			db.ExecuteNonQuery(cmd);
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Loads Role instances from an IDataReader
		/// </summary>
		protected void Fill(IDataReader dr, IList<Role> list)
		{
			Role item = null;

			while (dr.Read())
			{
				item = new Role();
				item.ID = dr.GetInt32((int)RoleColumn.ID);
				item.Name = dr.GetString((int)RoleColumn.Name);
				// Description, MetaData and Guid may be NULL in the table; a NULL MetaData becomes
				// an empty dictionary rather than null.
				item.Description = dr.IsDBNull((int)RoleColumn.Description) ? null : dr.GetString((int)RoleColumn.Description);
				item.Created = dr.GetDateTime((int)RoleColumn.Created);
				item.Modified = dr.GetDateTime((int)RoleColumn.Modified);
				item.MetaData = dr.IsDBNull((int)RoleColumn.MetaData) ? new PersistableDictionary() : PersistanceHelper.ToPersistableDictionary(dr.GetString((int)RoleColumn.MetaData));
				item.Guid = dr.IsDBNull((int)RoleColumn.Guid) ? (Guid?)null : dr.GetGuid((int)RoleColumn.Guid);

				list.Add(item);
			}
		}

		/// <summary>
		/// Maps an order by entry ("Column" or "Column ASC|DESC") to a Role column expression
		/// </summary>
		private static string ToOrderByExpression(string value)
		{
			// For "name desc" the parts are "name" and "desc", the column matches Name ignoring
			// case, and the result is "Role.Name DESC"; null, empty, or more than two parts
			// throws.
			var parts = (value ?? string.Empty).Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			var column = parts.Length > 0 && parts.Length <= 2
				? Enum.GetNames(typeof(RoleColumn)).FirstOrDefault(n => string.Equals(n, parts[0], StringComparison.OrdinalIgnoreCase))
				: null;

			if (column == null)
				throw new ArgumentException("Invalid order by column: " + value);

			if (parts.Length == 1)
				return "Role." + column;

			if (string.Equals(parts[1], "ASC", StringComparison.OrdinalIgnoreCase))
				return "Role." + column + " ASC";

			if (string.Equals(parts[1], "DESC", StringComparison.OrdinalIgnoreCase))
				return "Role." + column + " DESC";

			// Any second word other than ASC or DESC, in any case, is rejected.
			throw new ArgumentException("Invalid order by direction: " + value);
		}

		#endregion
	}
}
