// Stand-in for SQL Server's T-SQL parser: tokens and statements of a T-SQL batch.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SqlServer
{
    internal enum TokKind { Id, QId, Str, Num, Param, Op, Raw }

    internal sealed class Tok
    {
        public TokKind Kind;
        public string Text;
        public int Pos;

        public Tok(TokKind kind, string text, int pos = -1)
        {
            Kind = kind;
            Text = text;
            Pos = pos;
        }

        public bool Is(string keyword)
        {
            return Kind == TokKind.Id && string.Equals(Text, keyword, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsOp(string op)
        {
            return Kind == TokKind.Op && Text == op;
        }

        public bool IsName
        {
            get { return Kind == TokKind.Id || Kind == TokKind.QId; }
        }

        public string Upper
        {
            get { return Text.ToUpperInvariant(); }
        }

        public override string ToString()
        {
            switch (Kind)
            {
                case TokKind.QId: return "\"" + Text.Replace("\"", "\"\"") + "\"";
                case TokKind.Param: return Text.ToLowerInvariant();
                default: return Text;
            }
        }
    }

    internal abstract class Stmt
    {
    }

    internal sealed class SqlStmt : Stmt
    {
        public List<Tok> Toks;
    }

    internal sealed class ExecStmt : Stmt
    {
        public string Name;
    }

    internal sealed class ProcStmt : Stmt
    {
        public string Name;
        public string Body;
    }

    internal sealed class NoopStmt : Stmt
    {
    }

    internal static class TSql
    {
        private static readonly HashSet<string> Starts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "WITH", "CREATE", "SET", "EXEC"
        };

        public static List<Tok> Tokenize(string sql)
        {
            var list = new List<Tok>();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '-' && i + 1 < n && sql[i + 1] == '-')
                {
                    while (i < n && sql[i] != '\n') i++;
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\''))
                {
                    if (c != '\'') i++;
                    int s = i++;
                    while (i < n && !(sql[i] == '\'' && (i + 1 >= n || sql[i + 1] != '\''))) i += sql[i] == '\'' ? 2 : 1;
                    i++;
                    list.Add(new Tok(TokKind.Str, sql.Substring(s, Math.Min(i, n) - s), start));
                }
                else if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    var b = new StringBuilder();
                    i++;
                    while (i < n)
                    {
                        if (sql[i] == close)
                        {
                            if (i + 1 < n && sql[i + 1] == close) { b.Append(close); i += 2; continue; }
                            i++;
                            break;
                        }
                        b.Append(sql[i++]);
                    }
                    list.Add(new Tok(TokKind.QId, b.ToString(), start));
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
                {
                    while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    // Only digits and dots are read. A binary constant such as 0x1F becomes the
                    // number 0 followed by the name x1F, and 1E5 splits into 1 and the name E5.
                    // SQL Server reads each of these as a single constant.
                    list.Add(new Tok(TokKind.Num, sql.Substring(start, i - start), start));
                }
                else if (c == '@' || c == '#' || c == '_' || char.IsLetter(c))
                {
                    i++;
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
                    string text = sql.Substring(start, i - start);
                    list.Add(new Tok(c == '@' ? TokKind.Param : c == '#' ? TokKind.QId : TokKind.Id, text, start));
                }
                else
                {
                    string two = i + 1 < n ? sql.Substring(i, 2) : null;
                    if (two == "<=" || two == ">=" || two == "<>")
                    {
                        i += 2;
                        list.Add(new Tok(TokKind.Op, two, start));
                    }
                    else
                    {
                        i++;
                        list.Add(new Tok(TokKind.Op, c.ToString(), start));
                    }
                }
            }

            return list;
        }

        public static List<Stmt> Parse(string sql)
        {
            var parser = new Parser { Source = sql, T = Tokenize(sql) };
            var list = new List<Stmt>();
            while (parser.Skip())
            {
                list.Add(parser.Statement());
            }

            return list;
        }

        public static int Match(List<Tok> t, int open)
        {
            int depth = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i].IsOp("(")) depth++;
                else if (t[i].IsOp(")") && --depth == 0) return i;
            }

            return t.Count - 1;
        }

        // Splits t[from, to) at top-level commas.
        public static List<List<Tok>> Split(List<Tok> t, int from, int to)
        {
            var parts = new List<List<Tok>>();
            var current = new List<Tok>();
            int depth = 0;
            for (int i = from; i < to; i++)
            {
                if (t[i].IsOp("(")) depth++;
                else if (t[i].IsOp(")")) depth--;
                if (depth == 0 && t[i].IsOp(","))
                {
                    parts.Add(current);
                    current = new List<Tok>();
                    continue;
                }

                current.Add(t[i]);
            }

            if (current.Count > 0 || parts.Count > 0) parts.Add(current);
            return parts;
        }

        public static string Join(IEnumerable<Tok> toks)
        {
            var b = new StringBuilder();
            Tok previous = null;
            foreach (var tok in toks)
            {
                if (previous != null && !previous.IsOp(".") && !tok.IsOp(".") && !(tok.IsOp("(") && previous.Kind == TokKind.Id))
                {
                    b.Append(' ');
                }

                b.Append(tok);
                previous = tok;
            }

            return b.ToString();
        }

        private sealed class Parser
        {
            public string Source;
            public List<Tok> T;
            public int P;

            public bool Skip()
            {
                while (P < T.Count && T[P].IsOp(";")) P++;
                return P < T.Count;
            }

            private bool At(int i, string keyword)
            {
                return i < T.Count && T[i].Is(keyword);
            }

            public Stmt Statement()
            {
                Skip();
                Tok k = T[P];
                if (k.Is("CREATE"))
                {
                    if (At(P + 1, "PROCEDURE"))
                    {
                        int @as = P + 2;
                        while (@as < T.Count && !T[@as].Is("AS")) @as++;
                        var name = new StringBuilder();
                        for (int i = P + 2; i < @as; i++) name.Append(T[i].Kind == TokKind.Op ? "." : T[i].Text);
                        P = T.Count;
                        return new ProcStmt { Name = ObjectName(name.ToString()), Body = @as + 1 < T.Count ? Source.Substring(T[@as + 1].Pos) : string.Empty };
                    }

                    if (At(P + 1, "VIEW"))
                    {
                        var stmt = new SqlStmt { Toks = T.GetRange(P, T.Count - P) };
                        P = T.Count;
                        return stmt;
                    }

                    if (At(P + 1, "FULLTEXT"))
                    {
                        // SQL Server would create the full-text catalog or index. Here CREATE
                        // FULLTEXT yields a NoopStmt, and its tokens up to the next statement
                        // keyword are dropped.
                        P = End(P + 1, "NOOP");
                        return new NoopStmt();
                    }
                }

                // SET IDENTITY_INSERT, EXEC sp_fulltext_database: nothing to do on SQLite
                if (k.Is("SET") || k.Is("EXEC"))
                {
                    // SQL Server would run SET options and EXEC calls. Here every statement led by
                    // SET or EXEC becomes a NoopStmt, and its tokens up to the next statement
                    // keyword are discarded, so nothing of it is executed.
                    P = End(P + 1, "NOOP");
                    return new NoopStmt();
                }

                int e = End(P + 1, k.Upper);
                var sql = new SqlStmt { Toks = T.GetRange(P, e - P) };
                P = e;
                return sql;
            }

            // Finds where the statement that began with `lead` ends (T-SQL needs no ';').
            private int End(int i, string lead)
            {
                int depth = 0, cases = 0;
                bool set = false, rows = false, main = lead != "WITH";
                for (; i < T.Count; i++)
                {
                    Tok t = T[i];
                    if (t.IsOp("(")) { depth++; continue; }
                    if (t.IsOp(")")) { if (depth-- == 0) return i; continue; }
                    if (depth > 0) continue;
                    if (t.IsOp(";")) return i;
                    if (t.Kind != TokKind.Id) continue;
                    if (t.Is("CASE")) { cases++; continue; }
                    if (cases > 0) { if (t.Is("END")) cases--; continue; }
                    if (t.Is("VALUES")) rows = true;
                    if (!Starts.Contains(t.Text)) continue;

                    Tok previous = i > 0 ? T[i - 1] : null;
                    string kw = t.Upper;
                    if (kw == "WITH" && !(i + 2 < T.Count && T[i + 1].IsName && (T[i + 2].Is("AS") || T[i + 2].IsOp("(")))) continue;
                    if (lead == "CREATE" || lead == "NOOP") return i;
                    if (!main && (kw == "SELECT" || kw == "INSERT" || kw == "UPDATE" || kw == "DELETE"))
                    {
                        main = true;
                        lead = kw;
                        continue;
                    }

                    if (kw == "SELECT" && previous != null && (previous.Is("UNION") || previous.Is("ALL"))) continue;
                    if (kw == "SELECT" && lead == "INSERT" && !rows) { rows = true; continue; }
                    if (kw == "SET" && lead == "UPDATE" && !set) { set = true; continue; }
                    return i;
                }

                return T.Count;
            }
        }

        // "dbo.GetVersion" -> "GetVersion"
        public static string ObjectName(string name)
        {
            int dot = name.LastIndexOf('.');
            return dot < 0 ? name : name.Substring(dot + 1);
        }

        public static string Quote(string s)
        {
            return "'" + s.Replace("'", "''") + "'";
        }

        public static string Unquote(string literal)
        {
            return literal.Substring(1, literal.Length - 2).Replace("''", "'");
        }

        public static string Format(double value)
        {
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
