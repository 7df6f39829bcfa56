/*
 * Reads and writes rows of the dbo.Dashboard table through Enterprise Library's Database API and
 * turns each row into a Dashboard object. Each public method gets the configured default database
 * from DatabaseFactory, builds a parameterized SQL text command and runs it. GetAll streams its
 * reader into Fill, which reads columns by position, so the SELECT list must stay in
 * DashboardColumn order. Insert writes the new identity value back onto the object it was given.
 */
using System.Collections.Generic;
using System.Data;

using Microsoft.Practices.EnterpriseLibrary.Data;

using Sysazo.Core.Model;

namespace Sysazo.Core.Repositories.SqlServer
{
    public class SqlDashboardRepository :
        IDashboardRepository
    {
        /// <summary>
        /// The dashboard table column names.
        /// </summary>
        private const string DashboardColumns = 
@"Dashboard.ID, Dashboard.UserID, Dashboard.Name, Dashboard.Columns, Dashboard.Weight";

        /// <summary>
        /// Zero-based positions of the selected columns: ID is 0, UserID 1, Name 2, Columns 3 and
        /// Weight 4, the same order as the SELECT in GetAll.
        /// </summary>
        private enum DashboardColumn
        {
            /// <summary>
            /// The ID column index.
            /// </summary>
            ID = 0,

            /// <summary>
            /// The UserID column index.
            /// </summary>
            UserID,

            /// <summary>
            /// The Name column index.
            /// </summary>
            Name,

            /// <summary>
            /// The Columns column index.
            /// </summary>
            Columns,

            /// <summary>
            /// The Weight column index.
            /// </summary>
            Weight
        }

        public List<Dashboard> GetAll()
        {
            var dashboards = new List<Dashboard>();

            const string sql =
@"
SELECT Dashboard.ID, Dashboard.UserID, Dashboard.Name, Dashboard.Columns, Dashboard.Weight
FROM dbo.Dashboard";

            // With no name given, CreateDatabase resolves the default database from configuration,
            // unlike the membership provider, which passes a connection string name.
            var db = DatabaseFactory.CreateDatabase();
            var cmd = db.GetSqlStringCommand(sql);
            using (var dr = db.ExecuteReader(cmd))
            {
                // Fill appends every row the reader returns; with no rows the list comes back
                // empty, never null.
                this.Fill(dr, dashboards);
            }

            return dashboards;
        }

        public void Insert(Dashboard dashboard)
        {
            const string sql =
@"
INSERT INTO dbo.Dashboard (UserID, Name, Columns, Weight)
VALUES (@UserID, @Name, @Columns, @Weight);

SELECT CONVERT(int, SCOPE_IDENTITY())";

            var db = DatabaseFactory.CreateDatabase();
            var cmd = db.GetSqlStringCommand(sql);
            db.AddInParameter(cmd, "UserID", DbType.Int32, dashboard.UserID);
            db.AddInParameter(cmd, "Name", DbType.String, dashboard.Name);
            db.AddInParameter(cmd, "Columns", DbType.Byte, dashboard.Columns);
            db.AddInParameter(cmd, "Weight", DbType.Int16, dashboard.Weight);

            // The batch's second statement returns SCOPE_IDENTITY() converted to int, so
            // ExecuteScalar yields a boxed int and the cast succeeds; without the CONVERT the
            // value comes back as a numeric type and the unboxing cast to int would throw.
            dashboard.ID = (int) db.ExecuteScalar(cmd);
        }

        public void Remove(int id)
        {
            const string sql =
@"
DELETE dbo.Dashboard
WHERE Dashboard.ID = @ID";

            var db = DatabaseFactory.CreateDatabase();
            var cmd = db.GetSqlStringCommand(sql);
            db.AddInParameter(cmd, "ID", DbType.Int32, id);

            // A missing ID deletes nothing and raises no error; the affected-row count is
            // discarded.
            db.ExecuteNonQuery(cmd);
        }

        public void Update(Dashboard dashboard)
        {
            const string sql =
@"
UPDATE dbo.Dashboard SET
  UserID = @UserID, 
  Name = @Name,
  Columns = @Columns,
  Weight = @Weight
WHERE ID = @ID";

            var db = DatabaseFactory.CreateDatabase();
            var cmd = db.GetSqlStringCommand(sql);
            db.AddInParameter(cmd, "UserID", DbType.Int32, dashboard.UserID);
            db.AddInParameter(cmd, "Name", DbType.String, dashboard.Name);
            db.AddInParameter(cmd, "Columns", DbType.Byte, dashboard.Columns);
            db.AddInParameter(cmd, "Weight", DbType.Int16, dashboard.Weight);
            // ID is used only in the WHERE clause, so an update never changes a row's key; an ID
            // with no row updates nothing.
            db.AddInParameter(cmd, "ID", DbType.Int32, dashboard.ID);

            db.ExecuteNonQuery(cmd);
        }

        protected void Fill(IDataReader dr, List<Dashboard> list)
        {
            Dashboard dashboard = null;

            while (dr.Read())
            {
                // UserID and Weight are checked with IsDBNull and become null; ID, Name and
                // Columns are read directly, so a NULL in those columns makes the reader throw.
                // Columns must read as a byte and Weight as a 16-bit integer, matching the
                // parameter types used in Insert and Update.
                dashboard = new Dashboard {
                    ID = dr.GetInt32((int) DashboardColumn.ID),
                    UserID = dr.IsDBNull((int) DashboardColumn.UserID)
                                 ? null
                                 : (int?) dr.GetInt32((int) DashboardColumn.UserID),
                    Name = dr.GetString((int) DashboardColumn.Name),
                    Columns = dr.GetByte((int) DashboardColumn.Columns),
                    Weight = dr.IsDBNull((int) DashboardColumn.Weight)
                                 ? null
                                 : (short?) dr.GetInt16((int) DashboardColumn.Weight)
                };

                // Rows are added to the caller's list, after anything it already holds.
                list.Add(dashboard);
            }
        }
    }
}
