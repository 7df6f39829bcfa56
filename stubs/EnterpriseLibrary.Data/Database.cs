// Stand-in for Microsoft.Practices.EnterpriseLibrary.Data.Database (Enterprise Library Data Access Application Block):
// commands over the ADO.NET provider named by the connection string's providerName.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Transactions;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public class Database
    {
        // Inside a TransactionScope all commands of one connection string share one connection,
        // closed when the transaction completes (as Enterprise Library's TransactionScopeConnections).
        private static readonly Dictionary<Transaction, Dictionary<string, DbConnection>> _transactionConnections = new Dictionary<Transaction, Dictionary<string, DbConnection>>();

        private readonly string _connectionString;
        private readonly DbProviderFactory _factory;

        public Database(string connectionString, DbProviderFactory factory)
        {
            _connectionString = connectionString;
            _factory = factory;
        }

        public string ConnectionString
        {
            get { return _connectionString; }
        }

        public DbProviderFactory DbProviderFactory
        {
            get { return _factory; }
        }

        public virtual DbConnection CreateConnection()
        {
            DbConnection connection = _factory.CreateConnection();
            connection.ConnectionString = _connectionString;
            return connection;
        }

        public virtual DbCommand GetSqlStringCommand(string query)
        {
            return CreateCommand(CommandType.Text, query);
        }

        public virtual DbCommand GetStoredProcCommand(string storedProcedureName)
        {
            return CreateCommand(CommandType.StoredProcedure, storedProcedureName);
        }

        public void AddInParameter(DbCommand command, string name, DbType dbType)
        {
            AddInParameter(command, name, dbType, null);
        }

        public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            DbParameter parameter = _factory.CreateParameter();
            parameter.ParameterName = BuildParameterName(name);
            parameter.DbType = dbType;
            parameter.Direction = ParameterDirection.Input;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        public void SetParameterValue(DbCommand command, string parameterName, object value)
        {
            command.Parameters[BuildParameterName(parameterName)].Value = value ?? DBNull.Value;
        }

        public virtual IDataReader ExecuteReader(DbCommand command)
        {
            DbConnection shared = GetTransactionConnection();
            if (shared != null)
            {
                command.Connection = shared;
                return command.ExecuteReader();
            }

            DbConnection connection = CreateConnection();
            try
            {
                connection.Open();
                command.Connection = connection;
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        public virtual int ExecuteNonQuery(DbCommand command)
        {
            return Execute(command, c => c.ExecuteNonQuery());
        }

        public virtual object ExecuteScalar(DbCommand command)
        {
            return Execute(command, c => c.ExecuteScalar());
        }

        public virtual object ExecuteScalar(string storedProcedureName, params object[] parameterValues)
        {
            DbCommand command = GetStoredProcCommand(storedProcedureName);
            foreach (object value in parameterValues)
            {
                DbParameter parameter = _factory.CreateParameter();
                parameter.Value = value ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }

            return ExecuteScalar(command);
        }

        protected virtual string BuildParameterName(string name)
        {
            return name;
        }

        private DbCommand CreateCommand(CommandType commandType, string commandText)
        {
            DbCommand command = _factory.CreateCommand();
            command.CommandType = commandType;
            command.CommandText = commandText;
            return command;
        }

        private T Execute<T>(DbCommand command, Func<DbCommand, T> execute)
        {
            DbConnection shared = GetTransactionConnection();
            if (shared != null)
            {
                command.Connection = shared;
                return execute(command);
            }

            using (DbConnection connection = CreateConnection())
            {
                connection.Open();
                command.Connection = connection;
                return execute(command);
            }
        }

        private DbConnection GetTransactionConnection()
        {
            Transaction transaction = Transaction.Current;
            if (transaction == null)
            {
                return null;
            }

            lock (_transactionConnections)
            {
                Dictionary<string, DbConnection> connections;
                if (!_transactionConnections.TryGetValue(transaction, out connections))
                {
                    connections = new Dictionary<string, DbConnection>();
                    _transactionConnections.Add(transaction, connections);
                    transaction.TransactionCompleted += OnTransactionCompleted;
                }

                DbConnection connection;
                if (!connections.TryGetValue(_connectionString, out connection))
                {
                    connection = CreateConnection();
                    connection.Open();
                    connections.Add(_connectionString, connection);
                }

                return connection;
            }
        }

        private static void OnTransactionCompleted(object sender, TransactionEventArgs e)
        {
            Dictionary<string, DbConnection> connections;
            lock (_transactionConnections)
            {
                if (!_transactionConnections.TryGetValue(e.Transaction, out connections))
                {
                    return;
                }

                _transactionConnections.Remove(e.Transaction);
            }

            foreach (DbConnection connection in connections.Values)
            {
                connection.Dispose();
            }
        }
    }
}
