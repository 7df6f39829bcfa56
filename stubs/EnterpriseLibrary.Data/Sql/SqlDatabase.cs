// Stand-in for Microsoft.Practices.EnterpriseLibrary.Data.Sql.SqlDatabase: parameter names take the '@' prefix.
using System.Data.Common;

namespace Microsoft.Practices.EnterpriseLibrary.Data.Sql
{
    public class SqlDatabase : Database
    {
        public SqlDatabase(string connectionString, DbProviderFactory factory)
            : base(connectionString, factory)
        {
        }

        protected override string BuildParameterName(string name)
        {
            return name[0] == '@' ? name : "@" + name;
        }
    }
}
