// Stand-ins for SQL Server built-ins SQLite lacks: xml .value(), full-text rank, .WRITE, binary casts,
// DATALENGTH and SERVERPROPERTY.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.XPath;
using Mono.Data.Sqlite;

namespace SqlServer
{
    internal static class Functions
    {
        // Answers the install checks for itself: a version they accept, with full text.
        public const string ProductVersion = "10.50.0.0";

        private static readonly object _lock = new object();
        private static bool _registered;

        public static void Register()
        {
            lock (_lock)
            {
                if (_registered) return;
                foreach (var type in typeof(Functions).GetNestedTypes(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
                {
                    if (typeof(SqliteFunction).IsAssignableFrom(type)) SqliteFunction.RegisterFunction(type);
                }

                _registered = true;
            }
        }

        private static string Text(object value)
        {
            return value == null || value is DBNull ? null : value is byte[] ? Encoding.UTF8.GetString((byte[])value) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        // xml_value(xml, xpath[, '@name', value]...): the first node's value, or NULL
        [SqliteFunction(Name = "xml_value", Arguments = -1, FuncType = FunctionType.Scalar)]
        public sealed class XmlValue : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                string xml = Text(args[0]);
                if (string.IsNullOrEmpty(xml)) return DBNull.Value;

                string xpath = Text(args[1]);
                for (int i = 2; i + 1 < args.Length; i += 2)
                {
                    string name = Regex.Escape(Text(args[i]));
                    xpath = Regex.Replace(xpath, @"sql:variable\(\s*[""']" + name + @"[""']\s*\)", m => Literal(Text(args[i + 1]) ?? string.Empty), RegexOptions.IgnoreCase);
                }

                // SQL Server's .value() converts to a named SQL type and rejects a path that is
                // not a singleton; here the first match comes back as an untyped string.
                XPathNodeIterator nodes = new XPathDocument(new StringReader(xml)).CreateNavigator().Select(xpath);
                return nodes.MoveNext() ? (object)nodes.Current.Value : DBNull.Value;
            }

            private static string Literal(string s)
            {
                if (!s.Contains("\"")) return "\"" + s + "\"";
                if (!s.Contains("'")) return "'" + s + "'";
                return "concat(\"" + s.Replace("\"", "\", '\"', \"") + "\")";
            }
        }

        // ft_rank(text, condition): the CONTAINS rank (1-1000) of a text, 0 when it does not match
        [SqliteFunction(Name = "ft_rank", Arguments = 2, FuncType = FunctionType.Scalar)]
        public sealed class FullTextRank : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                string text = Text(args[0]);
                string condition = Text(args[1]);
                if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(condition)) return 0L;
                return (long)FullText.Rank(text, condition);
            }
        }

        // column.WRITE(data, offset, length)
        [SqliteFunction(Name = "blob_write", Arguments = 4, FuncType = FunctionType.Scalar)]
        public sealed class BlobWrite : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                // SQL Server raises an error for .WRITE on a NULL column or at an offset past the
                // value's end; here NULL counts as empty and the offset is clamped, so the chunk
                // is appended.
                var data = Binary(args[0]) ?? new byte[0];
                var chunk = Binary(args[1]) ?? new byte[0];
                long offset = args[2] is DBNull ? data.Length : Math.Min(Convert.ToInt64(args[2]), data.Length);
                long length = args[3] is DBNull ? data.Length - offset : Math.Min(Convert.ToInt64(args[3]), data.Length - offset);
                var result = new byte[data.Length - length + chunk.Length];
                Array.Copy(data, result, offset);
                Array.Copy(chunk, 0, result, offset, chunk.Length);
                Array.Copy(data, offset + length, result, offset + chunk.Length, data.Length - offset - length);
                return result;
            }
        }

        // CAST(x AS [var]binary): integers become 4 (8) bytes, big-endian, as on SQL Server
        [SqliteFunction(Name = "to_binary", Arguments = 1, FuncType = FunctionType.Scalar)]
        public sealed class ToBinary : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return (object)Binary(args[0]) ?? DBNull.Value;
            }
        }

        [SqliteFunction(Name = "bin_concat", Arguments = 2, FuncType = FunctionType.Scalar)]
        public sealed class BinaryConcat : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                var a = Binary(args[0]);
                var b = Binary(args[1]);
                return a == null || b == null ? (object)DBNull.Value : a.Concat(b).ToArray();
            }
        }

        [SqliteFunction(Name = "datalength", Arguments = 1, FuncType = FunctionType.Scalar)]
        public sealed class DataLength : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return args[0] is DBNull ? DBNull.Value : (object)(long)Binary(args[0]).Length;
            }
        }

        [SqliteFunction(Name = "serverproperty", Arguments = 1, FuncType = FunctionType.Scalar)]
        public sealed class ServerProperty : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                switch ((Text(args[0]) ?? string.Empty).ToLowerInvariant())
                {
                    case "productversion": return ProductVersion;
                    // SQL Server gives its service pack level, such as RTM, and its edition name
                    // here; this stub gives fixed texts naming SQLite.
                    case "productlevel": return "SQLite " + SqliteConnection.SQLiteVersion;
                    case "edition": return "SQL Server stand-in on SQLite";
                    case "isfulltextinstalled": return 1L;
                    default: return DBNull.Value;
                }
            }
        }

        private static byte[] Binary(object value)
        {
            if (value == null || value is DBNull) return null;
            if (value is byte[]) return (byte[])value;
            if (value is long)
            {
                long n = (long)value;
                // A bigint small enough for 32 bits yields 4 bytes here, for DATALENGTH too, where
                // SQL Server gives 8.
                var bytes = n >= int.MinValue && n <= int.MaxValue ? BitConverter.GetBytes((int)n) : BitConverter.GetBytes(n);
                if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
                return bytes;
            }

            return Encoding.Unicode.GetBytes(Text(value));
        }
    }

    // CONTAINS conditions as the code forms them (FullTextSearch.NormalForm): "phrase" AND "prefix*" AND ...
    internal static class FullText
    {
        private static readonly Regex Phrase = new Regex(@"""(?<phrase>[^""]*)""");

        // Every phrase must occur; the rank grows with their occurrences.
        public static int Rank(string text, string condition)
        {
            var words = new Words(text);
            int hits = 0;
            // Only quoted phrases count and all of them are required, so OR, NEAR, AND NOT and
            // unquoted words are not honoured as in SQL Server, and the rank is a scaled
            // occurrence rate, not SQL Server's.
            foreach (Match m in Phrase.Matches(condition))
            {
                var phrase = Term(m.Groups["phrase"].Value);
                int count = phrase.Length == 0 ? 0 : words.Count(phrase);
                if (count == 0) return 0;
                hits += count;
            }

            return hits == 0 ? 0 : Math.Max(1, Math.Min(1000, hits * 1000 / Math.Max(1, words.List.Count)));
        }

        internal sealed class Words
        {
            public readonly List<string> List = new List<string>();

            public Words(string text)
            {
                foreach (Match m in Regex.Matches(text, @"[\p{L}\p{N}_]+")) List.Add(m.Value.ToLowerInvariant());
            }

            // Occurrences of a phrase; a word ending in * matches as a prefix.
            public int Count(string[] phrase)
            {
                int count = 0;
                for (int i = 0; i + phrase.Length <= List.Count; i++)
                {
                    bool match = true;
                    for (int j = 0; j < phrase.Length && match; j++)
                    {
                        string w = phrase[j];
                        match = w.EndsWith("*") ? List[i + j].StartsWith(w.TrimEnd('*')) : List[i + j] == w;
                    }

                    if (match) count++;
                }

                return count;
            }
        }

        private static string[] Term(string text)
        {
            var phrase = Regex.Matches(text.ToLowerInvariant(), @"[\p{L}\p{N}_]+\*?").Cast<Match>().Select(m => m.Value).ToArray();
            if (text.TrimEnd().EndsWith("*") && phrase.Length > 0 && !phrase[phrase.Length - 1].EndsWith("*")) phrase[phrase.Length - 1] += "*";
            return phrase;
        }
    }
}
