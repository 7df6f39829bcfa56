// Stand-in for System.Data.SqlClient.SqlCommand, SqlParameter, SqlParameterCollection and SqlClientFactory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace SqlServer
{
    /// <summary>
    /// CreateDataAdapter and CreateCommandBuilder keep the DbProviderFactory default of null,
    /// unlike SqlClientFactory, which returns instances.
    /// </summary>
    public sealed class SqlServerFactory : DbProviderFactory
    {
        public static readonly SqlServerFactory Instance = new SqlServerFactory();

        public override DbCommand CreateCommand() { return new SqlServerCommand(); }
        public override DbConnection CreateConnection() { return new SqlServerConnection(); }
        public override DbParameter CreateParameter() { return new SqlServerParameter(); }
    }

    public sealed class SqlServerCommand : DbCommand
    {
        private readonly SqlServerParameterCollection _parameters = new SqlServerParameterCollection();

        public override string CommandText { get; set; }
        /// <summary>
        /// Defaults to 0 and is never read, whereas SqlCommand defaults to 30 seconds and enforces
        /// it.
        /// </summary>
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return _parameters; }
        }

        protected override DbParameter CreateDbParameter()
        {
            return new SqlServerParameter();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var connection = (SqlServerConnection)Connection;
            if (connection == null || connection.State != ConnectionState.Open) throw new InvalidOperationException("ExecuteReader requires an open connection.");

            // Parameters and variables share one name space, without the case of the names.
            var vars = new Dictionary<string, object>();
            // Only Value is read, so output and return-value parameters are never filled after
            // execution as SqlCommand fills them.
            foreach (SqlServerParameter parameter in _parameters)
            {
                string name = parameter.ParameterName;
                vars[(name[0] == '@' ? name : "@" + name).ToLowerInvariant()] = parameter.Value;
            }

            var statements = CommandType == CommandType.StoredProcedure
                ? new List<Stmt> { new ExecStmt { Name = TSql.ObjectName(CommandText.Trim()) } }
                : TSql.Parse(CommandText);
            var engine = new Engine(connection.Sqlite, vars);
            return new SqlServerDataReader(connection, engine, engine.Run(statements), behavior);
        }

        public override int ExecuteNonQuery()
        {
            using (var reader = ExecuteReader())
            {
                reader.Close();
                return reader.RecordsAffected;
            }
        }

        public override object ExecuteScalar()
        {
            using (var reader = ExecuteReader())
            {
                return reader.Read() ? reader.GetValue(0) : null;
            }
        }

        /// <summary>
        /// SqlCommand.Cancel tries to stop a running command; this stub does nothing, and Prepare
        /// likewise does nothing.
        /// </summary>
        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }
    }

    public sealed class SqlServerParameter : DbParameter
    {
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }

        public override void ResetDbType()
        {
            DbType = DbType.String;
        }
    }

    public sealed class SqlServerParameterCollection : DbParameterCollection
    {
        private readonly List<SqlServerParameter> _list = new List<SqlServerParameter>();

        public override int Count { get { return _list.Count; } }
        public override object SyncRoot { get { return _list; } }

        public override int Add(object value) { _list.Add((SqlServerParameter)value); return _list.Count - 1; }
        public override void AddRange(Array values) { foreach (var value in values) Add(value); }
        public override void Clear() { _list.Clear(); }
        public override bool Contains(object value) { return _list.Contains(value); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)_list).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return _list.GetEnumerator(); }
        public override int IndexOf(object value) { return _list.IndexOf((SqlServerParameter)value); }
        public override void Insert(int index, object value) { _list.Insert(index, (SqlServerParameter)value); }
        public override void Remove(object value) { _list.Remove((SqlServerParameter)value); }
        public override void RemoveAt(int index) { _list.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { _list.RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return _list[index]; }
        protected override void SetParameter(int index, DbParameter value) { _list[index] = (SqlServerParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { _list[IndexOf(parameterName)] = (SqlServerParameter)value; }

        protected override DbParameter GetParameter(string parameterName)
        {
            int index = IndexOf(parameterName);
            if (index < 0) throw new IndexOutOfRangeException("No parameter named " + parameterName + ".");
            return _list[index];
        }

        public override int IndexOf(string parameterName)
        {
            string name = parameterName.TrimStart('@');
            return _list.FindIndex(x => string.Equals((x.ParameterName ?? string.Empty).TrimStart('@'), name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
