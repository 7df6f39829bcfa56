/*
 * Provides the SQL Server storage for the repository layer. It checks that a configured database
 * can host the application, installs the schema by running batch scripts, reports the schema
 * version and the database size, and registers the SQL-backed repositories in a Unity container.
 * Every query gets its database from DatabaseFactory.CreateDatabase() with no name, so all members
 * work against the same default database. Install runs the connection, server and emptiness checks
 * in that order, then the Prepare, Create and Populate scripts. Initialize compares the installed
 * version with the calling assembly's version.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Reflection;
using System.Text;
using log4net;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Unity;
using Unity.Lifetime;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Properties;

namespace Sysazo.Core.Repositories.SqlServer
{
    public class SqlRepositoryProvider : IRepositoryProvider
    {
        /// <summary>
        /// The logger is static so that the static RunScript can use it as well as the instance
        /// members.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Opens a connection and disposes it at once. Any exception is logged and turned into
        /// false, so callers can report a failed check instead of handling a connection error.
        /// </summary>
        private bool CanOpen()
        {
            var db = DatabaseFactory.CreateDatabase();

            using (DbConnection con = db.CreateConnection())
            {
                try
                {
                    con.Open();
                    return true;
                }
                catch (Exception ex)
                {
                    _log.Error(ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads four SERVERPROPERTY values from one row and passes only when the major version is
        /// at least 9 and IsFullTextInstalled is 1.
        /// </summary>
        private bool HasRequiredServerProperties()
        {
            string version = null;
            string productLevel = null;
            string edition = null;
            int fulltext = 0;

            var db = DatabaseFactory.CreateDatabase();
            DbCommand cmd = db.GetSqlStringCommand("SELECT SERVERPROPERTY('ProductVersion'), SERVERPROPERTY('ProductLevel'), SERVERPROPERTY('Edition'), SERVERPROPERTY('IsFullTextInstalled')");

            using (IDataReader reader = db.ExecuteReader(cmd))
            {
                if (reader.Read())
                {
                    version = reader.GetString(0);
                    productLevel = reader.GetString(1);
                    edition = reader.GetString(2);
                    // IsFullTextInstalled can come back NULL; it is then treated as 0, which fails
                    // the check.
                    fulltext = reader.IsDBNull(3) ? 0 : reader.GetInt32(3);
                }
            }

            int major = 0;
            // If the version text cannot be parsed, TryParse leaves major at 0, and the check
            // below then fails.
            Int32.TryParse(StringHelper.LeftBefore(version, "."), out major);

            // versionName only feeds the log message. For example, major 10 gives " 2008". Majors
            // above 10 leave it empty, so the message reads just "Microsoft SQL Server".
            string versionName = string.Empty;
            if (major == 8)
            {
                versionName += " 2000";
            }
            else if (major == 9)
            {
                versionName += " 2005";
            }
            else if (major == 10)
            {
                versionName += " 2008";
            }

            if (major < 9 || fulltext != 1)
            {
                _log.ErrorFormat("Microsoft SQL Server 2005 or later with fulltext search is required. Current version is Microsoft SQL Server{0} ({1}) - {2} {3} {4} fulltext search.", versionName, productLevel, version, edition, fulltext == 1 ? "with" : "without");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Counts user tables that are not marked is_ms_shipped and that lack the
        /// microsoft_database_tools_support extended property, so tables created by SQL Server
        /// tooling do not make the database count as non-empty. A count of one or more fails the
        /// check.
        /// </summary>
        private bool IsEmpty()
        {
            var db = DatabaseFactory.CreateDatabase();
            DbCommand cmd = db.GetSqlStringCommand(@"SELECT COUNT(*)
FROM sys.tables t
LEFT JOIN sys.extended_properties ep
ON (t.object_id = ep.major_id and ep.minor_id = 0 and ep.class = 1 and ep.name = N'microsoft_database_tools_support')
WHERE t.is_ms_shipped = 0
AND ep.major_id IS NULL");

            int count = (int)db.ExecuteScalar(cmd);

            if (count > 0)
            {
                _log.ErrorFormat("An empty database is required. The specified database contains {0} tables and views.", count);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does nothing when a version can already be read. Each failed check throws with its
        /// resource text before any script runs. The scripts run in a fixed order, and a failure
        /// partway through rethrows and leaves the earlier batches applied.
        /// </summary>
        public void Install()
        {
            if (!IsInstalled)
            {
                _log.Info("Installing " + GetType().FullName);

                GetInstallationChecks();

                if (!CanOpen())
                {
                    throw new Exception(Resources.Check_DbConnection_Failed);
                }

                if (!HasRequiredServerProperties())
                {
                    throw new Exception(Resources.Check_SqlServer_Failed);
                }

                if (!IsEmpty())
                {
                    throw new Exception(Resources.Check_DbIsEmpty_Failed);
                }

                _log.Debug("Preparing database");
                // The script path is built by plain concatenation, so ApplicationDirectory must
                // end with a path separator. The false argument keeps the script file on disk.
                RunScript(SysazoContext.Current.ApplicationDirectory + @"App_Data/Scripts/Prepare.sql", false);

                _log.Debug("Creating tables");
                RunScript(SysazoContext.Current.ApplicationDirectory + @"App_Data/Scripts/Create.sql", false);

                _log.Debug("Populating database");
                RunScript(SysazoContext.Current.ApplicationDirectory + @"App_Data/Scripts/Populate.sql", false);
            }
        }

        /// <summary>
        /// Builds the three checks in a fixed order. The server and emptiness checks are only
        /// evaluated when the connection check passes; otherwise they keep their initial Status. A
        /// failed check gets its Text replaced with the failure wording and a FailureMessage.
        /// </summary>
        public List<InstallationCheck> GetInstallationChecks()
        {
            var checks = new List<InstallationCheck>();
            var dbConnection = new InstallationCheck { Text = Resources.Check_DbConnection };
            checks.Add(dbConnection);

            var sqlServer = new InstallationCheck { Text = Resources.Check_SqlServer };
            checks.Add(sqlServer);

            var dbEmpty = new InstallationCheck { Text = Resources.Check_DbIsEmpty };
            checks.Add(dbEmpty);

            if (CanOpen())
            {
                dbConnection.Status = CheckStatus.Passed;

                if (HasRequiredServerProperties())
                {
                    sqlServer.Status = CheckStatus.Passed;
                }
                else
                {
                    sqlServer.Status = CheckStatus.Failed;
                    sqlServer.Text = Resources.Check_SqlServer_Failed;
                    sqlServer.FailureMessage = Resources.Check_SqlServer_Failed_Message;
                }

                if (IsEmpty())
                {
                    dbEmpty.Status = CheckStatus.Passed;
                }
                else
                {
                    dbEmpty.Status = CheckStatus.Failed;
                    dbEmpty.Text = Resources.Check_DbIsEmpty_Failed;
                    dbEmpty.FailureMessage = Resources.Check_DbIsEmpty_Failed_Message;
                }
            }
            else
            {
                dbConnection.Status = CheckStatus.Failed;
                dbConnection.Text = Resources.Check_DbConnection_Failed;
                dbConnection.FailureMessage = Resources.Check_DbConnection_Failed_Message;
            }

            return checks;
        }

        /// <summary>
        /// Queries the database on every read, through Version.
        /// </summary>
        public bool IsInstalled
        {
            get { return Version != null; }
        }

        /// <summary>
        /// ExecuteScalar with a string argument calls the stored procedure dbo.GetVersion. A
        /// missing procedure, a failed connection, a null result or unparseable text all end in the
        /// catch and yield null, which IsInstalled reads as not installed.
        /// </summary>
        public Version Version
        {
            get
            {
                try
                {
                    var db = DatabaseFactory.CreateDatabase();
                    return new Version((string)db.ExecuteScalar("dbo.GetVersion"));
                }
                catch (Exception ex)
                {
                    _log.Debug("Could not get version number from repository.", ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// The first result set of sp_spaceused has the database size as text in column 1. For
        /// example, "12.50 MB" becomes 12.50 after the text before "MB" is taken and any comma is
        /// changed to a dot, and then 12.5 * 1024 * 1024 = 13107200 bytes. When no row is returned,
        /// the default "0.00 MB" gives 0.
        /// </summary>
        public long TotalSize
        {
            get
            {
                string size = "0.00 MB";
                var db = DatabaseFactory.CreateDatabase();

                DbCommand cmd = db.GetStoredProcCommand("sp_spaceused");
                using (IDataReader reader = db.ExecuteReader(cmd))
                {
                    if (reader.Read())
                    {
                        size = reader.GetString(1);
                    }
                }

                double mb = PersistanceHelper.ConvertFromString<double>(StringHelper.LeftBefore(size, "MB").Replace(",",".").Trim());
                return (long)(mb * 1024 * 1024);
            }
        }

        public void Initialize(NameValueCollection settings)
        {
            if (IsInstalled)
            {
                // Version is queried again here, so dbVersion can still be null if the database
                // stops answering after IsInstalled returned true.
                Version dbVersion = Version;
                Version appVersion = Assembly.GetCallingAssembly().GetName().Version;

                if (dbVersion == null || dbVersion.Major != appVersion.Major || dbVersion.Minor != appVersion.Minor || dbVersion.Build != appVersion.Build)
                {
                    throw new Exception(String.Format("Database version {0} does not match assembly version {1}.", dbVersion, appVersion.ToString(3)));
                }
            }
        }

        /// <summary>
        /// ContainerControlledLifetimeManager makes each repository a single shared instance per
        /// container.
        /// </summary>
        public void Register(IUnityContainer container)
        {
            container.RegisterType<IBindingRepository, SqlBindingRepository>(new ContainerControlledLifetimeManager());
            container.RegisterType<IBlobRepository, SqlBlobRepository>(new ContainerControlledLifetimeManager());
            container.RegisterType<ICommentRepository, SqlCommentRepository>(new ContainerControlledLifetimeManager());
            container.RegisterType<IContentRepository, SqlContentRepository>(new ContainerControlledLifetimeManager());
            container.RegisterType<IDashboardRepository, SqlDashboardRepository>(new ContainerControlledLifetimeManager());
            container.RegisterType<IExtensionRepository, SqlExtensionRepository>(new ContainerControlledLifetimeManager());
            container.RegisterType<IJobRepository, SqlJobRepository>(new ContainerControlledLifetimeManager());
            container.RegisterType<IMimeTypeRepository, SqlMimeTypeRepository>(new ContainerControlledLifetimeManager());
            container.RegisterType<IPermissionRepository, SqlPermissionRepository>(new ContainerControlledLifetimeManager());
            container.RegisterType<IRoleRepository, SqlRoleRepository>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISettingRepository, SqlSettingRepository>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISiteRepository, SqlSiteRepository>(new ContainerControlledLifetimeManager());
            container.RegisterType<ITagRepository, SqlTagRepository>(new ContainerControlledLifetimeManager());
            container.RegisterType<IUserRepository, SqlUserRepository>(new ContainerControlledLifetimeManager());
            container.RegisterType<IWidgetRepository, SqlWidgetRepository>(new ContainerControlledLifetimeManager());
        }

        /// <summary>
        /// Splits the script on lines that contain only GO, ignoring case and surrounding
        /// whitespace, and sends each batch as its own command, because GO is a client-side batch
        /// separator and not T-SQL. The file is deleted only after every batch succeeds. On failure
        /// it logs the script path and the failing batch, then rethrows.
        /// </summary>
        internal static void RunScript(string script, bool delete)
        {
            // builder is declared outside the try so the catch can log the batch that was being
            // built or run.
            StringBuilder builder = null;

            try
            {
                var db = DatabaseFactory.CreateDatabase();
                using (StreamReader reader = new StreamReader(script))
                {
                    while (!reader.EndOfStream)
                    {
                        builder = new StringBuilder();
                        string line;

                        while (!reader.EndOfStream)
                        {
                            line = reader.ReadLine();
                            // A line such as "GO 5" does not match, so it stays in the batch text
                            // sent to the server.
                            if (line != null && line.ToUpper().Trim().Equals("GO"))
                            {
                                break;
                            }

                            builder.AppendLine(line);
                        }

                        DbCommand cmd = db.GetSqlStringCommand(builder.ToString());
                        // Batches run one at a time with no transaction around them, so batches
                        // already executed stay applied when a later one fails.
                        db.ExecuteNonQuery(cmd);
                    }
                }

                if (delete)
                {
                    File.Delete(script);
                }
            }
            catch (Exception ex)
            {
                _log.Error(string.Format("Failed to run script '{0}'", script), ex);
                if (builder != null)
                {
                    _log.Debug(builder.ToString());
                }

                throw;
            }
        }
    }
}
