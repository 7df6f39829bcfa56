// Stand-in for Microsoft.Practices.EnterpriseLibrary.Data.DatabaseFactory (Enterprise Library Data Access Application Block).
using System.Configuration;
using System.Data.Common;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public static class DatabaseFactory
    {
        // The default database is the last connection string: the application's own config
        // is read after machine.config, whose entries come first.
        public static Database CreateDatabase()
        {
            ConnectionStringSettingsCollection all = ConfigurationManager.ConnectionStrings;
            if (all.Count == 0)
            {
                throw new ConfigurationErrorsException("No connection string is configured.");
            }

            return Create(all[all.Count - 1]);
        }

        public static Database CreateDatabase(string name)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[name];
            if (settings == null)
            {
                throw new ConfigurationErrorsException(string.Format("The connection string '{0}' is not configured.", name));
            }

            return Create(settings);
        }

        private static Database Create(ConnectionStringSettings settings)
        {
            return new Database(settings.ConnectionString, DbProviderFactories.GetFactory(settings.ProviderName));
        }
    }
}
