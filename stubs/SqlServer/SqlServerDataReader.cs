// Stand-in for System.Data.SqlClient.SqlDataReader: the result sets of a batch, typed as SQL Server types them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using Mono.Data.Sqlite;

namespace SqlServer
{
    internal sealed class ResultSet : IDisposable
    {
        private readonly SqliteCommand _command;
        private readonly SqliteDataReader _reader;
        private readonly Type[] _types;
        private readonly string[] _typeNames;

        public ResultSet(SqliteCommand command, SqliteDataReader reader, string[] types)
        {
            _command = command;
            _reader = reader;
            _types = new Type[reader.FieldCount];
            _typeNames = new string[reader.FieldCount];
            for (int i = 0; i < _types.Length; i++)
            {
                _typeNames[i] = (types != null && i < types.Length ? types[i] : null) ?? reader.GetDataTypeName(i);
                _types[i] = ClrType(_typeNames[i]);
            }
        }

        public SqliteDataReader Reader
        {
            get { return _reader; }
        }

        public int FieldCount
        {
            get { return _types.Length; }
        }

        public string TypeName(int i)
        {
            return _typeNames[i];
        }

        public Type FieldType(int i)
        {
            return _types[i] ?? (_reader.GetFieldType(i) == typeof(long) ? typeof(int) : _reader.GetFieldType(i));
        }

        public object GetValue(int i)
        {
            object raw = _reader.GetValue(i);
            if (raw is DBNull) return raw;
            Type type = _types[i];
            if (type == null)
            {
                // An expression of no known type: integers are int unless they need more.
                return raw is long && (long)raw >= int.MinValue && (long)raw <= int.MaxValue ? (object)(int)(long)raw : raw;
            }

            return To(raw, type);
        }

        public void Dispose()
        {
            _reader.Dispose();
            _command.Dispose();
        }

        public static object To(object raw, Type type)
        {
            if (raw.GetType() == type) return raw;
            if (type == typeof(string))
            {
                if (raw is byte[]) return Encoding.UTF8.GetString((byte[])raw);
                if (raw is DateTime) return ((DateTime)raw).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                if (raw is Guid) return ((Guid)raw).ToString("D");
                if (raw is bool) return (bool)raw ? "1" : "0";
                return Convert.ToString(raw, CultureInfo.InvariantCulture);
            }

            if (type == typeof(Guid)) return raw is byte[] ? new Guid((byte[])raw) : new Guid(Convert.ToString(raw, CultureInfo.InvariantCulture));
            if (type == typeof(DateTime)) return raw is string ? DateTime.Parse((string)raw, CultureInfo.InvariantCulture, DateTimeStyles.None) : Convert.ToDateTime(raw, CultureInfo.InvariantCulture);
            if (type == typeof(byte[])) return raw is string ? Encoding.UTF8.GetBytes((string)raw) : raw;
            if (type == typeof(bool) && raw is string) return (string)raw == "1" || string.Equals((string)raw, "true", StringComparison.OrdinalIgnoreCase);
            return Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
        }

        // SQL Server type name -> CLR type of its values
        public static Type ClrType(string sqlType)
        {
            if (string.IsNullOrEmpty(sqlType)) return null;
            int paren = sqlType.IndexOf('(');
            switch ((paren < 0 ? sqlType : sqlType.Substring(0, paren)).Trim().ToLowerInvariant())
            {
                case "int": case "integer": return typeof(int);
                case "bigint": return typeof(long);
                case "smallint": return typeof(short);
                case "tinyint": return typeof(byte);
                case "bit": return typeof(bool);
                case "datetime": return typeof(DateTime);
                case "uniqueidentifier": return typeof(Guid);
                case "char": case "varchar": case "nvarchar": case "xml": return typeof(string);
                case "varbinary": return typeof(byte[]);
                // Other SQL Server types, such as decimal, float, money, nchar and datetime2, map
                // to nothing, so their values keep SQLite's storage type, with small integers as
                // int, where SqlDataReader gives the declared type's CLR type.
                default: return null;
            }
        }
    }

    public sealed class SqlServerDataReader : DbDataReader
    {
        private readonly SqlServerConnection _connection;
        private readonly CommandBehavior _behavior;
        private readonly Engine _engine;
        private IEnumerator<ResultSet> _results;
        private ResultSet _current;
        private bool _closed;

        internal SqlServerDataReader(SqlServerConnection connection, Engine engine, IEnumerable<ResultSet> results, CommandBehavior behavior)
        {
            _connection = connection;
            _engine = engine;
            _behavior = behavior;
            _results = results.GetEnumerator();
            connection.Track(this, true);
            try
            {
                NextResult();
            }
            catch
            {
                Close();
                throw;
            }
        }

        public override bool NextResult()
        {
            if (_current != null)
            {
                _current.Dispose();
                _current = null;
            }

            if (_results == null || !_results.MoveNext()) return false;
            _current = _results.Current;
            return true;
        }

        public override bool Read()
        {
            return _current != null && _current.Reader.Read();
        }

        public override void Close()
        {
            if (_closed) return;
            _closed = true;
            try
            {
                // The rest of the batch still runs, as on SQL Server.
                while (NextResult())
                {
                }
            }
            finally
            {
                Abandon();
                if ((_behavior & CommandBehavior.CloseConnection) != 0) _connection.Close();
            }
        }

        internal void Abandon()
        {
            _closed = true;
            _connection.Track(this, false);
            if (_current != null) _current.Dispose();
            _current = null;
            if (_results != null) _results.Dispose();
            _results = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }

        public override int Depth
        {
            get { return 0; }
        }

        public override int FieldCount
        {
            get { return _current == null ? 0 : _current.FieldCount; }
        }

        public override bool HasRows
        {
            get { return _current != null && _current.Reader.HasRows; }
        }

        public override bool IsClosed
        {
            get { return _closed; }
        }

        public override int RecordsAffected
        {
            get { return _engine.RecordsAffected; }
        }

        public override object this[int ordinal]
        {
            get { return GetValue(ordinal); }
        }

        public override object this[string name]
        {
            get { return GetValue(GetOrdinal(name)); }
        }

        public override string GetName(int ordinal)
        {
            return _current.Reader.GetName(ordinal);
        }

        public override int GetOrdinal(string name)
        {
            for (int i = 0; i < FieldCount; i++)
            {
                if (string.Equals(GetName(i), name, StringComparison.OrdinalIgnoreCase)) return i;
            }

            throw new IndexOutOfRangeException(name);
        }

        public override string GetDataTypeName(int ordinal)
        {
            return _current.TypeName(ordinal);
        }

        public override Type GetFieldType(int ordinal)
        {
            return _current.FieldType(ordinal);
        }

        public override object GetValue(int ordinal)
        {
            return _current.GetValue(ordinal);
        }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }

        public override bool IsDBNull(int ordinal)
        {
            return _current.Reader.IsDBNull(ordinal);
        }

        /// <summary>
        /// SqlDataReader's typed getters throw InvalidCastException when the column is not already
        /// of that type; this one converts through ResultSet.To, so GetInt32 on a bigint or
        /// GetString on an int succeeds.
        /// </summary>
        private T Get<T>(int ordinal)
        {
            object value = GetValue(ordinal);
            return value is T ? (T)value : (T)ResultSet.To(value, typeof(T));
        }

        public override bool GetBoolean(int ordinal) { return Get<bool>(ordinal); }
        public override byte GetByte(int ordinal) { return Get<byte>(ordinal); }
        public override char GetChar(int ordinal) { return Get<string>(ordinal)[0]; }
        public override DateTime GetDateTime(int ordinal) { return Get<DateTime>(ordinal); }
        public override decimal GetDecimal(int ordinal) { return Get<decimal>(ordinal); }
        public override double GetDouble(int ordinal) { return Get<double>(ordinal); }
        public override float GetFloat(int ordinal) { return Get<float>(ordinal); }
        public override Guid GetGuid(int ordinal) { return Get<Guid>(ordinal); }
        public override short GetInt16(int ordinal) { return Get<short>(ordinal); }
        public override int GetInt32(int ordinal) { return Get<int>(ordinal); }
        public override long GetInt64(int ordinal) { return Get<long>(ordinal); }
        public override string GetString(int ordinal) { return Get<string>(ordinal); }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            var data = Get<byte[]>(ordinal);
            if (buffer == null) return data.Length;
            int count = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
            Array.Copy(data, dataOffset, buffer, bufferOffset, count);
            return count;
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            var data = GetString(ordinal);
            if (buffer == null) return data.Length;
            int count = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
            data.CopyTo((int)dataOffset, buffer, bufferOffset, count);
            return count;
        }

        public override IEnumerator GetEnumerator()
        {
            return new DbEnumerator(this, (_behavior & CommandBehavior.CloseConnection) != 0);
        }
    }
}
