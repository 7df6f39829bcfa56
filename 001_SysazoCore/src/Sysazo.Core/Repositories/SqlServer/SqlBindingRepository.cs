/*
 * Reads and writes rows of dbo.Binding, each of which ties a host name to a site and, optionally,
 * to a language. Every method gets the default database from the Enterprise Library
 * DatabaseFactory and runs one parameterised SQL text command. GetAll streams the rows through
 * Fill, which reads columns by the positions in BindingColumn, so the SELECT's column order and
 * that enum must stay in step.
 */
using System.Collections.Generic;
using System.Data;

using Microsoft.Practices.EnterpriseLibrary.Data;

using Sysazo.Core.Model;

namespace Sysazo.Core.Repositories.SqlServer
{
    /// <summary>
    /// Stores the host names bound to sites (dbo.Binding).
    /// </summary>
    public class SqlBindingRepository : IBindingRepository
    {
        /// <summary>
        /// These are the ordinal positions of the columns in the GetAll SELECT, and Fill reads by
        /// them. Reordering either the SELECT or the enum makes Fill read the wrong columns.
        /// </summary>
        private enum BindingColumn
        {
            ID = 0,
            SiteID,
            LanguageID,
            HostName
        }

        public List<Binding> GetAll()
        {
            var bindings = new List<Binding>();

            // The ORDER BY ID makes the list come back in insertion order of identity values, not
            // in host name order.
            const string sql =
@"
SELECT Binding.ID, Binding.SiteID, Binding.LanguageID, Binding.HostName
FROM dbo.Binding
ORDER BY Binding.ID";

            var db = DatabaseFactory.CreateDatabase();
            var cmd = db.GetSqlStringCommand(sql);
            using (var dr = db.ExecuteReader(cmd))
            {
                this.Fill(dr, bindings);
            }

            return bindings;
        }

        public void Insert(Binding binding)
        {
            const string sql =
@"
INSERT INTO dbo.Binding (SiteID, LanguageID, HostName)
VALUES (@SiteID, @LanguageID, @HostName);

SELECT CONVERT(int, SCOPE_IDENTITY())";

            var db = DatabaseFactory.CreateDatabase();
            var cmd = db.GetSqlStringCommand(sql);
            db.AddInParameter(cmd, "SiteID", DbType.Int32, binding.SiteID);
            db.AddInParameter(cmd, "LanguageID", DbType.Int32, binding.LanguageID);
            db.AddInParameter(cmd, "HostName", DbType.String, binding.HostName);

            // The batch ends with a SELECT of SCOPE_IDENTITY converted to int, and its value is
            // written back onto the binding. SCOPE_IDENTITY returns a numeric that arrives as
            // decimal, so the unboxing cast to int would throw without the CONVERT.
            binding.ID = (int) db.ExecuteScalar(cmd);
        }

        public void Remove(int id)
        {
            const string sql =
@"
DELETE FROM dbo.Binding
WHERE Binding.ID = @ID";

            var db = DatabaseFactory.CreateDatabase();
            var cmd = db.GetSqlStringCommand(sql);
            db.AddInParameter(cmd, "ID", DbType.Int32, id);

            // If the ID matches no row, nothing is deleted and no error is raised.
            db.ExecuteNonQuery(cmd);
        }

        protected void Fill(IDataReader dr, List<Binding> list)
        {
            while (dr.Read())
            {
                // A NULL LanguageID column becomes a null language on the binding. GetInt32 would
                // throw on a DBNull value, which is why the IsDBNull check comes first.
                list.Add(new Binding {
                    ID = dr.GetInt32((int) BindingColumn.ID),
                    SiteID = dr.GetInt32((int) BindingColumn.SiteID),
                    LanguageID = dr.IsDBNull((int) BindingColumn.LanguageID)
                                     ? null
                                     : (int?) dr.GetInt32((int) BindingColumn.LanguageID),
                    HostName = dr.GetString((int) BindingColumn.HostName)
                });
            }
        }
    }
}
