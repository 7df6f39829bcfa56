// Stand-in for SQL Server's batch execution: runs the statements of a T-SQL batch on SQLite, one by one.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServer
{
    internal sealed class Engine : ICatalog
    {
        private readonly SqliteConnection _db;
        private readonly Dictionary<string, object> _vars;
        private Dictionary<string, string> _columnTypes;

        public Engine(SqliteConnection db, Dictionary<string, object> vars)
        {
            _db = db;
            _vars = vars;
            RecordsAffected = -1;
        }

        public int RecordsAffected { get; private set; }

        public IEnumerable<ResultSet> Run(IEnumerable<Stmt> statements)
        {
            foreach (var statement in statements)
            {
                foreach (var result in Run(statement))
                {
                    yield return result;
                }
            }
        }

        private IEnumerable<ResultSet> Run(Stmt statement)
        {
            var sql = statement as SqlStmt;
            if (sql != null)
            {
                var result = Execute(sql.Toks);
                if (result != null) yield return result;
                yield break;
            }

            var exec = statement as ExecStmt;
            if (exec != null)
            {
                foreach (var result in Exec(exec)) yield return result;
                yield break;
            }

            var proc = statement as ProcStmt;
            if (proc != null)
            {
                NonQuery("CREATE TABLE IF NOT EXISTS __Procedure (Name TEXT PRIMARY KEY COLLATE NOCASE, Body TEXT)");
                // An existing procedure of the same name is silently replaced, whereas SQL
                // Server's CREATE PROCEDURE fails when an object of that name already exists.
                using (var command = new SqliteCommand("INSERT OR REPLACE INTO __Procedure (Name, Body) VALUES (@n, @b)", _db))
                {
                    command.Parameters.Add(new SqliteParameter("@n", proc.Name));
                    command.Parameters.Add(new SqliteParameter("@b", proc.Body));
                    command.ExecuteNonQuery();
                }
            }
        }

        private IEnumerable<ResultSet> Exec(ExecStmt exec)
        {
            if (exec.Name.Equals("sp_spaceused", StringComparison.OrdinalIgnoreCase))
            {
                double mb = Convert.ToInt64(Scalar(TSql.Tokenize("SELECT page_count * page_size FROM pragma_page_count, pragma_page_size"))) / 1048576.0;
                // Answers with a single row whose unallocated space is always '0.00 MB' and whose
                // size counts the pages of the SQLite database; SQL Server's sp_spaceused also
                // returns a second result set with reserved, data, index and unused space.
                yield return Reader("SELECT " + TSql.Quote(_db.Database) + " AS database_name, " + TSql.Quote(TSql.Format(mb) + " MB") + " AS database_size, '0.00 MB' AS \"unallocated space\"", null);
                yield break;
            }

            object body = null;
            if (Convert.ToInt64(Scalar(TSql.Tokenize("SELECT COUNT(*) FROM sqlite_master WHERE name = '__Procedure'"))) > 0)
            {
                using (var command = new SqliteCommand("SELECT Body FROM __Procedure WHERE Name = @n", _db))
                {
                    command.Parameters.Add(new SqliteParameter("@n", exec.Name));
                    body = command.ExecuteScalar();
                }
            }

            if (body == null) throw new SqlServerException("Could not find stored procedure '" + exec.Name + "'.");

            var engine = new Engine(_db, new Dictionary<string, object>());
            foreach (var result in engine.Run(TSql.Parse((string)body))) yield return result;
        }

        private ResultSet Execute(List<Tok> toks)
        {
            var translated = new Translator(this).Translate(toks);
            if (translated.ReturnsRows) return Reader(translated.Sql, translated.Types);

            int count = NonQuery(translated.Sql);
            foreach (var after in translated.After) NonQuery(after);
            if (translated.IsDdl)
            {
                _columnTypes = null;
            }
            else if (toks[0].Is("INSERT") || toks[0].Is("UPDATE") || toks[0].Is("DELETE") || toks[0].Is("WITH"))
            {
                RecordsAffected = Math.Max(RecordsAffected, 0) + count;
            }

            return null;
        }

        private object Scalar(List<Tok> select)
        {
            var translated = new Translator(this).Translate(select);
            using (var command = Command(translated.Sql))
            {
                return Try(translated.Sql, () => command.ExecuteScalar()) ?? DBNull.Value;
            }
        }

        private int NonQuery(string sql)
        {
            using (var command = Command(sql))
            {
                return Try(sql, () => command.ExecuteNonQuery());
            }
        }

        private ResultSet Reader(string sql, string[] types)
        {
            var command = Command(sql);
            return new ResultSet(command, Try(sql, () => command.ExecuteReader()), types);
        }

        private static T Try<T>(string sql, Func<T> run)
        {
            try
            {
                return run();
            }
            catch (SqliteException ex)
            {
                // SQLite's own message is passed on with the translated SQL appended, so error
                // texts differ from the ones SQL Server gives.
                throw new SqlServerException(ex.Message + " (SQLite: " + sql + ")", ex);
            }
        }

        private SqliteCommand Command(string sql)
        {
            var parameters = new Dictionary<string, SqliteParameter>();
            foreach (var tok in TSql.Tokenize(sql))
            {
                string name = tok.Text.ToLowerInvariant();
                if (tok.Kind != TokKind.Param || parameters.ContainsKey(name)) continue;
                object value;
                if (!_vars.TryGetValue(name, out value)) throw new SqlServerException("Must declare the scalar variable \"" + tok.Text + "\".");
                parameters.Add(name, new SqliteParameter(name, ToSqlite(value)));
            }

            var command = new SqliteCommand(sql, _db);
            foreach (var parameter in parameters.Values) command.Parameters.Add(parameter);
            return command;
        }

        // Values as SQLite keeps them: integers, text (dates, guids), blobs.
        public static object ToSqlite(object value)
        {
            if (value == null || value is DBNull) return DBNull.Value;
            if (value is bool) return (bool)value ? 1L : 0L;
            if (value is Guid) return ((Guid)value).ToString("D");
            // Times are cut to milliseconds, whereas SQL Server's datetime2 keeps 100-nanosecond
            // ticks and its datetime rounds to 1/300 second.
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            // The offset is dropped and only UTC text is kept, whereas SQL Server's datetimeoffset
            // stores the offset with the value.
            if (value is DateTimeOffset) return ((DateTimeOffset)value).UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (value is Enum || value is byte || value is sbyte || value is short || value is ushort || value is int || value is uint || value is long) return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            // Decimals become doubles here and can lose digits, whereas SQL Server's decimal keeps
            // them exactly.
            if (value is float || value is double || value is decimal) return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (value is string || value is byte[]) return value;
            if (value is char[]) return new string((char[])value);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        #region ICatalog

        public string ColumnType(string column)
        {
            if (_columnTypes == null)
            {
                var types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                var tables = new List<string>();
                using (var command = new SqliteCommand("SELECT name FROM sqlite_master WHERE type = 'table'", _db))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read()) tables.Add(reader.GetString(0));
                }

                foreach (var table in tables)
                {
                    foreach (var c in Columns(table))
                    {
                        string existing;
                        types[c.Key] = types.TryGetValue(c.Key, out existing) && existing != c.Value ? null : c.Value;
                    }
                }

                _columnTypes = types;
            }

            string type;
            return _columnTypes.TryGetValue(column, out type) ? type : null;
        }

        public string KeyColumn(string table)
        {
            var keys = Columns(table).Where(x => x.Key.StartsWith("*")).ToList();
            return keys.Count == 1 ? "\"" + keys[0].Key.Substring(1) + "\"" : "ID";
        }

        // Column names and declared types; the primary key column is also listed as "*name".
        private IEnumerable<KeyValuePair<string, string>> Columns(string table)
        {
            var list = new List<KeyValuePair<string, string>>();
            using (var command = new SqliteCommand("PRAGMA table_info(\"" + table.Replace("\"", "\"\"") + "\")", _db))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    string name = Convert.ToString(reader.GetValue(1));
                    string type = Convert.ToString(reader.GetValue(2));
                    list.Add(new KeyValuePair<string, string>(name, type));
                    if (Convert.ToInt64(reader.GetValue(5)) > 0) list.Add(new KeyValuePair<string, string>("*" + name, type));
                }
            }

            return list;
        }

        #endregion
    }
}
