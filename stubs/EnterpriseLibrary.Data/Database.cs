// Stand-in for Microsoft.Practices.EnterpriseLibrary.Data.Database (Enterprise Library Data Access Application Block):
// commands over the ADO.NET provider named by the connection string's providerName.
using System;
using System.Data;
using System.Data.Common;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public class Database
    {
        private readonly string _connectionString;
        private readonly DbProviderFactory _factory;

        public Database(string connectionString, DbProviderFactory factory)
        {
            _connectionString = connectionString;
            _factory = factory;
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
            parameter.ParameterName = name;
            parameter.DbType = dbType;
            parameter.Direction = ParameterDirection.Input;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        public void SetParameterValue(DbCommand command, string parameterName, object value)
        {
            command.Parameters[parameterName].Value = value ?? DBNull.Value;
        }

        public virtual IDataReader ExecuteReader(DbCommand command)
        {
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

        /// <summary>
        /// Only the procedure name is taken; the real overload also accepts parameter values as
        /// params object[].
        /// </summary>
        public virtual object ExecuteScalar(string storedProcedureName)
        {
            return ExecuteScalar(GetStoredProcCommand(storedProcedureName));
        }

        private DbCommand CreateCommand(CommandType commandType, string commandText)
        {
            DbCommand command = _factory.CreateCommand();
            command.CommandType = commandType;
            command.CommandText = commandText;
            return command;
        }

        /// <summary>
        /// Every call opens its own connection and disposes of it afterwards; the real block reuses
        /// the connection of an ambient TransactionScope, which this stub never looks for.
        /// </summary>
        private T Execute<T>(DbCommand command, Func<DbCommand, T> execute)
        {
            using (DbConnection connection = CreateConnection())
            {
                connection.Open();
                command.Connection = connection;
                return execute(command);
            }
        }
    }
}
