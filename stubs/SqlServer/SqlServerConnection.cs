// Stand-in for System.Data.SqlClient.SqlConnection: a SQLite database file named by the connection string
// ("Data Source=|DataDirectory|Lemoon.db"), taking part in System.Transactions by itself.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Transactions;
using IsolationLevel = System.Data.IsolationLevel;
using Mono.Data.Sqlite;

namespace SqlServer
{
    public sealed class SqlServerConnection : DbConnection
    {
        private string _connectionString = string.Empty;
        private ConnectionState _state = ConnectionState.Closed;
        private SharedDatabase _database;
        private readonly List<SqlServerDataReader> _readers = new List<SqlServerDataReader>();

        static SqlServerConnection()
        {
            Functions.Register();
        }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value ?? string.Empty; }
        }

        public override string Database
        {
            // Gives the file name without extension, where SqlConnection gives the current
            // database name (Initial Catalog).
            get { return Path.GetFileNameWithoutExtension(FileName); }
        }

        public override string DataSource
        {
            get { return FileName; }
        }

        public override string ServerVersion
        {
            // A fixed string, where SqlConnection reports the server's actual version.
            get { return Functions.ProductVersion; }
        }

        public override ConnectionState State
        {
            get { return _state; }
        }

        internal SqliteConnection Sqlite
        {
            get
            {
                if (_database == null) throw new InvalidOperationException("The connection is not open.");
                return _database.Connection;
            }
        }

        internal string FileName
        {
            get
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = _connectionString };
                object file;
                if (!builder.TryGetValue("Data Source", out file)) throw new InvalidOperationException("The connection string names no database file.");
                string name = (string)file;
                if (name.StartsWith("|DataDirectory|", StringComparison.OrdinalIgnoreCase))
                {
                    string directory = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory;
                    name = Path.Combine(directory, name.Substring("|DataDirectory|".Length).TrimStart('\\', '/'));
                }

                return name;
            }
        }

        public override void Open()
        {
            if (_state == ConnectionState.Open) throw new InvalidOperationException("The connection is already open.");
            Transaction transaction = Transaction.Current;
            // Like SqlConnection, it enlists in the ambient transaction on open; here every
            // connection to the same file in one transaction shares one SQLite connection, which
            // holds the write lock from BEGIN IMMEDIATE until the transaction ends.
            _database = transaction == null ? new SharedDatabase(FileName) : SharedDatabase.Enlisted(transaction, FileName);
            _state = ConnectionState.Open;
        }

        internal void Track(SqlServerDataReader reader, bool open)
        {
            if (open) _readers.Add(reader);
            else _readers.Remove(reader);
        }

        public override void Close()
        {
            // Closing the connection closes its readers, without running the rest of their batches.
            foreach (var reader in _readers.ToArray()) reader.Abandon();
            if (_database != null)
            {
                _database.Release();
                _database = null;
            }

            _state = ConnectionState.Closed;
        }

        public override void ChangeDatabase(string databaseName)
        {
            // SqlConnection.ChangeDatabase switches databases and BeginTransaction starts a
            // SqlTransaction; this stub throws NotSupportedException for both, leaving
            // System.Transactions as the only way to group work.
            throw new NotSupportedException();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new NotSupportedException();
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlServerCommand { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }

        // One SQLite connection; inside a System.Transactions transaction it is shared by every connection
        // opened in it and commits or rolls back with it.
        private sealed class SharedDatabase : IEnlistmentNotification
        {
            private static readonly Dictionary<string, SharedDatabase> _enlisted = new Dictionary<string, SharedDatabase>();

            private readonly string _key;
            private int _users = 1;

            public SharedDatabase(string file, string key = null)
            {
                _key = key;
                Connection = new SqliteConnection("Data Source=" + file + ";Version=3;Pooling=False;Enlist=N;BinaryGUID=False;Journal Mode=WAL;Default Timeout=30");
                Connection.Open();
                using (var command = new SqliteCommand("PRAGMA foreign_keys = ON; PRAGMA busy_timeout = 30000;", Connection))
                {
                    command.ExecuteNonQuery();
                }
            }

            public SqliteConnection Connection { get; private set; }

            public static SharedDatabase Enlisted(Transaction transaction, string file)
            {
                string key = transaction.TransactionInformation.LocalIdentifier + "|" + file;
                lock (_enlisted)
                {
                    SharedDatabase database;
                    if (_enlisted.TryGetValue(key, out database))
                    {
                        database._users++;
                        return database;
                    }

                    database = new SharedDatabase(file, key);
                    database.Run("BEGIN IMMEDIATE");
                    transaction.EnlistVolatile(database, EnlistmentOptions.None);
                    _enlisted.Add(key, database);
                    return database;
                }
            }

            public void Release()
            {
                lock (_enlisted)
                {
                    if (--_users == 0 && _key == null) Connection.Dispose();
                }
            }

            private void Run(string sql)
            {
                using (var command = new SqliteCommand(sql, Connection))
                {
                    command.ExecuteNonQuery();
                }
            }

            private void End(string sql)
            {
                lock (_enlisted)
                {
                    _enlisted.Remove(_key);
                }

                try
                {
                    Run(sql);
                }
                finally
                {
                    Connection.Dispose();
                }
            }

            public void Prepare(PreparingEnlistment preparingEnlistment)
            {
                try
                {
                    End("COMMIT");
                    preparingEnlistment.Prepared();
                }
                catch (Exception ex)
                {
                    preparingEnlistment.ForceRollback(ex);
                }
            }

            public void Commit(Enlistment enlistment)
            {
                enlistment.Done();
            }

            public void Rollback(Enlistment enlistment)
            {
                if (Connection.State == ConnectionState.Open) End("ROLLBACK");
                enlistment.Done();
            }

            public void InDoubt(Enlistment enlistment)
            {
                enlistment.Done();
            }
        }
    }

    /// <summary>
    /// Unlike SqlException, it carries only a message and inner exception, with no error number or
    /// Errors collection.
    /// </summary>
    public sealed class SqlServerException : DbException
    {
        public SqlServerException(string message, Exception inner = null)
            : base(message, inner)
        {
        }
    }
}
