// Stand-in for SQL Server's query processor: rewrites one T-SQL statement for SQLite.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServer
{
    internal sealed class Translated
    {
        public string Sql;
        public bool ReturnsRows;
        public bool IsDdl;
        public string[] Types;                  // SQL Server type of each result column, where known
        public List<string> After = new List<string>();
    }

    // What the translator asks the database about.
    internal interface ICatalog
    {
        string ColumnType(string column);
        string KeyColumn(string table);
    }

    internal sealed class Translator
    {
        private static readonly Regex SqlVariable = new Regex(@"sql:variable\(\s*[""'](@\w+)[""']\s*\)", RegexOptions.IgnoreCase);
        private static readonly HashSet<string> TextTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "char", "varchar", "nvarchar", "xml", "uniqueidentifier" };

        private readonly ICatalog _catalog;

        public Translator(ICatalog catalog)
        {
            _catalog = catalog;
        }

        public Translated Translate(List<Tok> input)
        {
            var t = Normalize(input);
            var result = new Translated();
            Tok k = t[0];

            if (k.Is("CREATE"))
            {
                result.IsDdl = true;
                if (t[1].Is("TABLE")) return CreateTable(t, result);

                // CREATE VIEW
                int @as = t.FindIndex(x => x.Is("AS"));
                result.Sql = TSql.Join(t.Take(@as + 1)) + " " + TSql.Join(Rewrite(t.GetRange(@as + 1, t.Count - @as - 1)));
                return result;
            }

            // The statement after the common table expressions
            int main = 0;
            if (k.Is("WITH"))
            {
                int depth = 0;
                for (main = 1; main < t.Count; main++)
                {
                    if (t[main].IsOp("(")) depth++;
                    else if (t[main].IsOp(")")) depth--;
                    else if (depth == 0 && (t[main].Is("SELECT") || t[main].Is("INSERT") || t[main].Is("UPDATE") || t[main].Is("DELETE"))) break;
                }
            }

            Tok verb = t[main];
            string prefix = string.Empty;
            if (verb.Is("SELECT"))
            {
                int into = TopLevel(t, main, "INTO");
                if (into > 0)
                {
                    // SELECT ... INTO #x FROM ... -> CREATE TABLE #x AS SELECT ... FROM ...
                    Tok name = t[into + 1];
                    t.RemoveRange(into, 2);
                    prefix = "CREATE " + (name.Text.StartsWith("#") ? "TEMP " : string.Empty) + "TABLE " + name + " AS ";
                    result.IsDdl = true;
                }
                else
                {
                    result.ReturnsRows = true;
                    result.Types = SelectItems(t, main).Select(x => InferType(Expression(x), true)).ToArray();
                }
            }
            else if (verb.Is("DELETE"))
            {
                if (!t[main + 1].Is("FROM")) t.Insert(main + 1, new Tok(TokKind.Id, "FROM"));
                int from = TopLevel(t, main + 3, "FROM");
                if (from > 0)
                {
                    // DELETE FROM t FROM t JOIN ... WHERE ... -> DELETE FROM t WHERE rowid IN (SELECT t.rowid FROM t JOIN ... WHERE ...)
                    Tok target = t[main + 2];
                    var select = t.GetRange(from, t.Count - from);
                    t.RemoveRange(from, t.Count - from);
                    t.Add(new Tok(TokKind.Raw, "WHERE rowid IN (SELECT " + target + ".rowid"));
                    t.AddRange(select);
                    t.Add(new Tok(TokKind.Op, ")"));
                }
            }
            else if (verb.Is("UPDATE"))
            {
                int from = TopLevel(t, main + 2, "FROM");
                if (from > 0 && t[from + 1].IsName && string.Equals(t[from + 1].Text, t[main + 1].Text, StringComparison.OrdinalIgnoreCase) && t[from + 2].IsOp(","))
                {
                    // UPDATE #t SET ... FROM #t, x -> UPDATE #t SET ... FROM x
                    t.RemoveRange(from + 1, 2);
                }
            }

            var rewritten = Rewrite(t);
            if (k.Is("WITH")) rewritten.Insert(1, new Tok(TokKind.Id, "RECURSIVE"));
            result.Sql = prefix + TSql.Join(rewritten);
            return result;
        }

        #region Tokens

        // dbo., sys. views, COLLATE
        private static List<Tok> Normalize(List<Tok> input)
        {
            var t = new List<Tok>();
            for (int i = 0; i < input.Count; i++)
            {
                Tok tok = input[i];
                if (tok.IsName && tok.Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i + 1 < input.Count && input[i + 1].IsOp("."))
                {
                    i++;
                    continue;
                }

                if (tok.Is("sys") && i + 2 < input.Count && input[i + 1].IsOp("."))
                {
                    t.Add(new Tok(TokKind.Raw, SystemView(input[i + 2].Text)));
                    i += 2;
                    continue;
                }

                if (tok.Is("COLLATE") && i + 1 < input.Count)
                {
                    t.Add(tok);
                    // Whatever collation is named is replaced by NOCASE. A case-sensitive SQL
                    // Server collation therefore still compares without regard to case here.
                    t.Add(new Tok(TokKind.Id, "NOCASE"));
                    i++;
                    continue;
                }

                t.Add(tok);
            }

            return t;
        }

        // sys.tables, and sys.extended_properties (empty)
        private static string SystemView(string name)
        {
            if (name.Equals("tables", StringComparison.OrdinalIgnoreCase))
            {
                // This sys.tables has only name, object_id and is_ms_shipped, and is_ms_shipped is
                // always 0. SQL Server's sys.tables has many more columns and marks shipped
                // objects.
                return "(SELECT name, rowid AS object_id, 0 AS is_ms_shipped FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite!_%' ESCAPE '!' AND name NOT LIKE '!_!_%' ESCAPE '!')";
            }

            // Every sys view other than tables maps to this empty rowset, including
            // sys.extended_properties. Stored extended properties are never returned, as SQL
            // Server would return them.
            return "(SELECT 0 AS major_id, 0 AS minor_id, 0 AS class, '' AS name WHERE 0)";
        }

        // The index of a keyword at the nesting depth of `start`, before any later statement part.
        private static int TopLevel(List<Tok> t, int start, string keyword)
        {
            int depth = 0;
            for (int i = start; i < t.Count; i++)
            {
                if (t[i].IsOp("(")) depth++;
                else if (t[i].IsOp(")")) depth--;
                else if (depth == 0 && t[i].Is(keyword)) return i;
                if (depth < 0) return -1;
            }

            return -1;
        }

        private static List<List<Tok>> SelectItems(List<Tok> t, int select)
        {
            int i = select + 1;
            if (t[i].Is("DISTINCT") || t[i].Is("ALL")) i++;
            if (t[i].Is("TOP")) i += 2;
            int end = i, depth = 0;
            for (; end < t.Count; end++)
            {
                if (t[end].IsOp("(")) depth++;
                else if (t[end].IsOp(")")) { if (--depth < 0) break; }
                else if (depth == 0 && (t[end].Is("FROM") || t[end].Is("INTO") || t[end].Is("WHERE") || t[end].Is("GROUP") || t[end].Is("ORDER") || t[end].Is("UNION") || t[end].Is("EXCEPT") || t[end].Is("INTERSECT") || t[end].IsOp(";"))) break;
            }

            return TSql.Split(t, i, end);
        }

        // A select item without its alias.
        private static List<Tok> Expression(List<Tok> item)
        {
            int n = item.Count;
            if (n > 2 && item[n - 2].Is("AS")) return item.GetRange(0, n - 2);
            if (n > 1 && item[n - 1].IsName && (item[n - 2].IsOp(")") || item[n - 2].IsName || item[n - 2].Kind == TokKind.Num || item[n - 2].Kind == TokKind.Str)) return item.GetRange(0, n - 1);
            if (n > 2 && item[1].IsOp("=") && item[0].IsName) return item.GetRange(2, n - 2);
            return item;
        }

        private string InferType(List<Tok> e, bool top = false)
        {
            if (e.Count == 0) return null;
            if (e.Count == 1)
            {
                // Any numeric literal is typed int, even one with a decimal point such as 1.5,
                // which SQL Server types as numeric. Any string literal is typed nvarchar, even
                // 'a' without the N prefix, which SQL Server types as varchar.
                if (e[0].Kind == TokKind.Num) return "int";
                if (e[0].Kind == TokKind.Str) return "nvarchar";
            }

            if (e[0].IsOp("(") && TSql.Match(e, 0) == e.Count - 1) return InferType(e.GetRange(1, e.Count - 2));
            if (e[0].Is("CASE"))
            {
                int then = e.FindIndex(x => x.Is("THEN"));
                int end = then + 1, depth = 0;
                for (; end < e.Count; end++)
                {
                    if (e[end].IsOp("(")) depth++;
                    else if (e[end].IsOp(")")) depth--;
                    else if (depth == 0 && (e[end].Is("WHEN") || e[end].Is("ELSE") || e[end].Is("END"))) break;
                }

                return then < 0 ? null : InferType(e.GetRange(then + 1, end - then - 1));
            }

            if (e.Count > 2 && e[0].Kind == TokKind.Id && e[1].IsOp("(") && TSql.Match(e, 1) == e.Count - 1)
            {
                var args = TSql.Split(e, 2, e.Count - 1);
                switch (e[0].Upper)
                {
                    case "CONVERT": return args[0][0].Text;
                    case "CAST": return args[0][args[0].FindLastIndex(x => x.Is("AS")) + 1].Text;
                    case "COUNT": case "DATEPART": return "int";
                    case "ROW_NUMBER": case "DATALENGTH": return "bigint";
                    case "SUM": case "MAX": case "ISNULL": case "COALESCE":
                        return InferType(args[0]);
                }
            }

            // Translation.MetaData.value('...', 'nvarchar(max)')
            if (e.Count > 4 && e[e.Count - 1].IsOp(")"))
            {
                int open = e.FindIndex(x => x.IsOp("("));
                if (open > 1 && e[open - 1].Is("value") && e[open - 2].IsOp(".") && TSql.Match(e, open) == e.Count - 1)
                {
                    var args = TSql.Split(e, open + 1, e.Count - 1);
                    return args.Count > 1 && args[1].Count == 1 && args[1][0].Kind == TokKind.Str ? TSql.Unquote(args[1][0].Text) : null;
                }
            }

            if (!top && e.All(x => x.IsName || x.IsOp(".")) && (e.Count == 1 || e.Count == 3))
            {
                return _catalog.ColumnType(e[e.Count - 1].Text);
            }

            return null;
        }

        #endregion

        #region Expressions

        // Functions, TOP, CONTAINSTABLE, xml .value, .WRITE and + on binaries.
        private List<Tok> Rewrite(List<Tok> input)
        {
            var t = Top(new List<Tok>(input));
            var o = new List<Tok>();
            for (int i = 0; i < t.Count; i++)
            {
                Tok tok = t[i];
                bool call = i + 1 < t.Count && t[i + 1].IsOp("(") && tok.Kind == TokKind.Id;

                if (call && i > 0 && t[i - 1].IsOp(".") && (tok.Is("value") || tok.Is("WRITE")))
                {
                    // chain.value('xpath', 'type'), column.WRITE(data, offset, length)
                    int chainStart = o.Count - 1;
                    while (chainStart >= 1 && o[chainStart].IsOp(".") && o[chainStart - 1].IsName) chainStart -= 2;
                    chainStart++;
                    var chain = o.GetRange(chainStart, o.Count - chainStart - 1);
                    o.RemoveRange(chainStart, o.Count - chainStart);
                    int close = TSql.Match(t, i + 1);
                    var args = TSql.Split(t, i + 2, close).Select(Rewrite).ToList();
                    string target = TSql.Join(chain);
                    if (tok.Is("WRITE"))
                    {
                        o.Add(new Tok(TokKind.Raw, target + " = blob_write(" + target + ", " + string.Join(", ", args.Select(TSql.Join)) + ")"));
                    }
                    else
                    {
                        string xpath = args[0][0].Text;
                        var call2 = "xml_value(" + target + ", " + xpath;
                        foreach (Match m in SqlVariable.Matches(xpath))
                        {
                            call2 += ", " + TSql.Quote(m.Groups[1].Value.ToLowerInvariant()) + ", " + m.Groups[1].Value.ToLowerInvariant();
                        }

                        o.Add(new Tok(TokKind.Raw, call2 + ")"));
                    }

                    i = close;
                    continue;
                }

                if (call)
                {
                    int close = TSql.Match(t, i + 1);
                    var replaced = Function(tok, t, i + 1, close);
                    if (replaced != null)
                    {
                        o.Add(new Tok(TokKind.Raw, replaced));
                        i = close;
                        continue;
                    }
                }

                o.Add(tok);
            }

            return Concatenation(o);
        }

        private string Function(Tok name, List<Tok> t, int open, int close)
        {
            switch (name.Upper)
            {
                case "SCOPE_IDENTITY": return "last_insert_rowid()";
                case "ISNULL": return "ifnull(" + TSql.Join(Rewrite(t.GetRange(open + 1, close - open - 1))) + ")";
                case "GETUTCDATE": return "strftime('%Y-%m-%d %H:%M:%f', 'now')";

                case "CONVERT":
                {
                    var parts = TSql.Split(t, open + 1, close);
                    return Cast(TSql.Join(Rewrite(parts[1])), parts[0][0].Text);
                }

                case "CAST":
                {
                    int @as = open + 1;
                    for (int i = close - 1; i > open; i--)
                    {
                        if (t[i].Is("AS")) { @as = i; break; }
                    }

                    return Cast(TSql.Join(Rewrite(t.GetRange(open + 1, @as - open - 1))), t[@as + 1].Text);
                }

                case "DATEPART":
                {
                    var parts = TSql.Split(t, open + 1, close);
                    return DatePart(parts[0][0].Text, TSql.Join(Rewrite(parts[1])));
                }

                case "CONTAINSTABLE":
                {
                    // CONTAINSTABLE(table, column, query [, LANGUAGE n]) -> ([Key], Rank) of the matching rows
                    var parts = TSql.Split(t, open + 1, close);
                    // Only the table, column and query arguments are read. An optional LANGUAGE or
                    // top_n_by_rank argument, both of which SQL Server honors, is ignored here.
                    string table = TSql.Join(parts[0]);
                    string column = TSql.Join(parts[1].Where(x => !x.IsOp("(") && !x.IsOp(")")));
                    string query = TSql.Join(Rewrite(parts[2]));
                    string key = _catalog.KeyColumn(parts[0][parts[0].Count - 1].Text);
                    return "(SELECT \"Key\", \"Rank\" FROM (SELECT " + table + "." + key + " AS \"Key\", ft_rank(" + table + "." + column + ", " + query + ") AS \"Rank\" FROM " + table + ") WHERE \"Rank\" > 0)";
                }
            }

            return null;
        }

        private static string DatePart(string part, string expr)
        {
            // DATEPART(YEAR | MONTH | DAY, x)
            string format;
            switch (part.ToLowerInvariant())
            {
                // Only year and month are told apart. Every other date part, such as hour, week or
                // weekday, falls to the default and is read as the day of the month, unlike SQL
                // Server's DATEPART.
                case "year": format = "%Y"; break;
                case "month": format = "%m"; break;
                default: format = "%d"; break;
            }

            return "CAST(strftime('" + format + "', " + expr + ") AS INTEGER)";
        }

        /// <summary>
        /// Every target type that does not end in "binary" becomes INTEGER. CAST(x AS varchar(10))
        /// or CONVERT(float, x) thus yields an integer here, where SQL Server would give a string
        /// or a float.
        /// </summary>
        private static string Cast(string expr, string type)
        {
            // int, tinyint, bit; binary, varbinary
            return type.EndsWith("binary", StringComparison.OrdinalIgnoreCase) ? "to_binary(" + expr + ")" : "CAST(" + expr + " AS INTEGER)";
        }

        // SELECT TOP n ... -> SELECT ... LIMIT n (ordered by the ROW_NUMBER of the select, if it has no ORDER BY)
        private static List<Tok> Top(List<Tok> t)
        {
            for (int i = t.Count - 1; i > 0; i--)
            {
                if (!t[i].Is("TOP") || !(t[i - 1].Is("SELECT") || t[i - 1].Is("DISTINCT") || t[i - 1].Is("ALL"))) continue;

                string count = t[i + 1].Text;
                t.RemoveRange(i, 2);

                int depth = 0, end = i;
                bool ordered = false;
                string rowNumber = null;
                for (; end < t.Count; end++)
                {
                    if (t[end].IsOp("(")) depth++;
                    else if (t[end].IsOp(")"))
                    {
                        if (--depth < 0) break;
                        if (depth == 0 && rowNumber == null && end + 2 < t.Count && OverStart(t, end) >= 0)
                        {
                            Tok alias = t[end + 1].Is("AS") ? t[end + 2] : t[end + 1];
                            if (alias.IsName && !alias.Is("FROM")) rowNumber = alias.ToString();
                        }
                    }
                    else if (depth == 0 && (t[end].Is("UNION") || t[end].Is("EXCEPT") || t[end].Is("INTERSECT") || t[end].IsOp(";"))) break;
                    else if (depth == 0 && t[end].Is("ORDER")) ordered = true;
                }

                t.Insert(end, new Tok(TokKind.Raw, (ordered || rowNumber == null ? string.Empty : "ORDER BY " + rowNumber + " ") + "LIMIT " + count));
            }

            return t;
        }

        // The start of "ROW_NUMBER() OVER (...)" ending at `close`, or -1.
        private static int OverStart(List<Tok> t, int close)
        {
            int depth = 0;
            for (int i = close; i >= 0; i--)
            {
                if (t[i].IsOp(")")) depth++;
                else if (t[i].IsOp("(") && --depth == 0) return i > 0 && t[i - 1].Is("OVER") ? i : -1;
            }

            return -1;
        }

        // binary + binary -> bin_concat(a, b)
        private static List<Tok> Concatenation(List<Tok> t)
        {
            for (int i = 1; i < t.Count - 1; i++)
            {
                if (!t[i].IsOp("+")) continue;
                int left = OperandStart(t, i - 1), right = OperandEnd(t, i + 1);
                if (left < 0 || right < 0) continue;
                var l = t.GetRange(left, i - left);
                var r = t.GetRange(i + 1, right - i);
                if (IsBinary(l) || IsBinary(r))
                {
                    t.RemoveRange(left, right - left + 1);
                    t.Insert(left, new Tok(TokKind.Raw, "bin_concat(" + TSql.Join(l) + ", " + TSql.Join(r) + ")"));
                    i = left;
                }
            }

            return t;
        }

        private static bool IsBinary(List<Tok> e)
        {
            return e.Count == 1 && e[0].Kind == TokKind.Raw && (e[0].Text.StartsWith("to_binary(") || e[0].Text.StartsWith("bin_concat("));
        }

        private static int OperandStart(List<Tok> t, int i)
        {
            if (t[i].IsOp(")"))
            {
                int depth = 0;
                for (; i >= 0; i--)
                {
                    if (t[i].IsOp(")")) depth++;
                    else if (t[i].IsOp("(") && --depth == 0) break;
                }

                return i > 0 && t[i - 1].Kind == TokKind.Id ? i - 1 : i;
            }

            if (t[i].Kind == TokKind.Op) return -1;
            while (i >= 2 && t[i - 1].IsOp(".") && t[i - 2].IsName) i -= 2;
            return i;
        }

        private static int OperandEnd(List<Tok> t, int i)
        {
            if (t[i].IsOp("(")) return TSql.Match(t, i);
            if (t[i].Kind == TokKind.Op) return -1;
            if (i + 1 < t.Count && t[i + 1].IsOp("(") && t[i].Kind == TokKind.Id) return TSql.Match(t, i + 1);
            while (i + 2 < t.Count && t[i + 1].IsOp(".") && t[i + 2].IsName) i += 2;
            return i;
        }

        #endregion

        #region DDL

        private Translated CreateTable(List<Tok> t, Translated result)
        {
            Tok name = t[2];
            bool temp = name.Text.StartsWith("#");
            int open = t.FindIndex(x => x.IsOp("("));
            int close = TSql.Match(t, open);
            var defs = TSql.Split(t, open + 1, close);

            // The IDENTITY column becomes the row id.
            string identity = null;
            long seed = 1;
            foreach (var def in defs)
            {
                int at = def.FindIndex(x => x.Is("IDENTITY"));
                if (at > 0 && !def[0].Is("CONSTRAINT"))
                {
                    identity = def[0].Text;
                    // Only the seed of IDENTITY(seed, increment) is read; any increment is
                    // ignored. The sqlite_sequence row written below starts numbering at the seed,
                    // and SQLite's AUTOINCREMENT then steps by one, where SQL Server would step by
                    // the declared increment.
                    if (at + 2 < def.Count && def[at + 1].IsOp("(")) seed = long.Parse(def[at + 2].Text);
                }
            }

            var columns = new List<string>();
            foreach (var def in defs)
            {
                Tok first = def[0];
                if (first.Is("CONSTRAINT"))
                {
                    string constraint = Constraint(def, identity);
                    if (constraint != null) columns.Add(constraint);
                }
                else
                {
                    columns.Add(Column(def, identity));
                }
            }

            result.Sql = "CREATE " + (temp ? "TEMP " : string.Empty) + "TABLE " + name + " (" + string.Join(", ", columns) + ")";
            if (identity != null && !temp)
            {
                result.After.Add("INSERT INTO sqlite_sequence (name, seq) VALUES (" + TSql.Quote(name.Text) + ", " + (seed - 1) + ")");
            }

            return result;
        }

        private string Column(List<Tok> def, string identity)
        {
            var o = new List<string> { new Tok(def[0].Kind, def[0].Text).ToString() };
            int i = 1;
            string type = def.Count > 1 && def[1].Kind == TokKind.Id ? def[1].Text : null;
            bool isIdentity = identity != null && string.Equals(def[0].Text, identity, StringComparison.OrdinalIgnoreCase);
            if (type != null)
            {
                i = 2;
                string size = string.Empty;
                if (i < def.Count && def[i].IsOp("("))
                {
                    int close = TSql.Match(def, i);
                    if (!def[i + 1].Is("max")) size = "(" + TSql.Join(def.GetRange(i + 1, close - i - 1)) + ")";
                    i = close + 1;
                }

                // The declared type of the identity column is replaced by INTEGER PRIMARY KEY
                // AUTOINCREMENT, so a bigint or smallint identity loses its declared type here.
                o.Add(isIdentity ? "INTEGER PRIMARY KEY AUTOINCREMENT" : type + size);
            }

            bool collate = false;
            for (; i < def.Count; i++)
            {
                Tok tok = def[i];
                if (tok.Is("IDENTITY"))
                {
                    if (i + 1 < def.Count && def[i + 1].IsOp("(")) i = TSql.Match(def, i + 1);
                }
                else if (tok.Is("DEFAULT"))
                {
                    int end = def[i + 1].IsOp("(") ? TSql.Match(def, i + 1) : i + 1;
                    var value = Rewrite(def.GetRange(i + 1, end - i));
                    o.Add("DEFAULT " + (value.Count == 1 && (value[0].Kind == TokKind.Num || value[0].Kind == TokKind.Str || value[0].Is("NULL")) ? value[0].ToString() : "(" + TSql.Join(value) + ")"));
                    i = end;
                }
                else if (tok.Is("COLLATE"))
                {
                    o.Add("COLLATE NOCASE");
                    collate = true;
                    i++;
                }
                else
                {
                    o.Add(tok.ToString());
                }
            }

            if (!collate && type != null && TextTypes.Contains(type)) o.Add("COLLATE NOCASE");
            return string.Join(" ", o);
        }

        private string Constraint(List<Tok> def, string identity)
        {
            // The primary key of the IDENTITY column is the row id already.
            int primary = def.FindIndex(x => x.Is("PRIMARY"));
            if (primary >= 0 && identity != null)
            {
                var keys = def.Skip(primary + 2).Where(x => x.IsName).ToList();
                if (keys.Count == 1 && string.Equals(keys[0].Text, identity, StringComparison.OrdinalIgnoreCase)) return null;
            }

            return TSql.Join(Rewrite(def));
        }

        #endregion
    }
}
