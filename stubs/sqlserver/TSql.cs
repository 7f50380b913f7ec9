// Stands in for SQL Server's T-SQL parser: splits T-SQL into tokens and rewrites the constructs the
// project's own SQL uses (TOP, WITH(NOLOCK), N'..', [db].[dbo].[t], GETDATE(), @@IDENTITY, IDENT_CURRENT,
// ISNULL, LEN, CONVERT, 'MM/dd/yyyy' date literals, IDENTITY columns) into SQLite's dialect.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStub
{
    enum K { W, Q, S, N, V, O, X }   // word, [quoted] id, string, number, @variable, operator, 0x hex

    class T
    {
        public K K; public string S;
        public T(K k, string s) { K = k; S = s; }
        public bool Is(string w) { return K == K.W && string.Equals(S, w, StringComparison.OrdinalIgnoreCase); }
        public bool Op(string o) { return K == K.O && S == o; }
        public bool Id { get { return K == K.W || K == K.Q; } }
        public override string ToString() { return Emit(this); }

        public static string Emit(T t)
        {
            switch (t.K)
            {
                case K.Q: return "\"" + t.S.Replace("\"", "\"\"") + "\"";
                case K.S: return "'" + t.S.Replace("'", "''") + "'";
                case K.V: return t.S.ToLowerInvariant();
                case K.X: return "X'" + (t.S.Length % 2 == 1 ? "0" : "") + t.S + "'";
                default: return t.S;
            }
        }
    }

    static class TSql
    {
        public static List<T> Lex(string s)
        {
            var r = new List<T>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i], d = i + 1 < n ? s[i + 1] : '\0';
                int j = i + 1;
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && d == '-') { while (i < n && s[i] != '\n') i++; continue; }
                if (c == '/' && d == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? n : e + 2; continue; }
                if (c == '\'' || ((c == 'N' || c == 'n') && d == '\''))
                {
                    j = c == '\'' ? i + 1 : i + 2;
                    var b = new StringBuilder();
                    while (j < n) { if (s[j] == '\'') { if (j + 1 < n && s[j + 1] == '\'') { b.Append('\''); j += 2; continue; } break; } b.Append(s[j++]); }
                    if (j >= n) throw new SqlErr(105, "Unclosed quotation mark after the character string '" + b + "'.");
                    r.Add(new T(K.S, b.ToString())); i = j + 1; continue;
                }
                if (c == '[' || c == '"')
                {
                    char q = c == '[' ? ']' : '"';
                    var b = new StringBuilder();
                    while (j < n) { if (s[j] == q) { if (j + 1 < n && s[j + 1] == q) { b.Append(q); j += 2; continue; } break; } b.Append(s[j++]); }
                    r.Add(new T(K.Q, b.ToString())); i = j + 1; continue;
                }
                if (c == '0' && (d == 'x' || d == 'X'))
                {
                    j = i + 2; while (j < n && Uri.IsHexDigit(s[j])) j++;
                    r.Add(new T(K.X, s.Substring(i + 2, j - i - 2))); i = j; continue;
                }
                if (char.IsDigit(c) || (c == '.' && char.IsDigit(d)))
                {
                    while (j < n && (char.IsDigit(s[j]) || s[j] == '.')) j++;
                    if (j < n && (s[j] == 'e' || s[j] == 'E') && j + 1 < n && (char.IsDigit(s[j + 1]) || ((s[j + 1] == '-' || s[j + 1] == '+') && j + 2 < n && char.IsDigit(s[j + 2]))))
                    { j += 2; while (j < n && char.IsDigit(s[j])) j++; }
                    r.Add(new T(K.N, s.Substring(i, j - i))); i = j; continue;
                }
                if (c == '@' || Word(c))
                {
                    while (j < n && (Word(s[j]) || char.IsDigit(s[j]) || s[j] == '$' || s[j] == '@')) j++;
                    r.Add(new T(c == '@' ? K.V : K.W, s.Substring(i, j - i))); i = j; continue;
                }
                string two = s.Substring(i, Math.Min(2, n - i));
                if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "!<" || two == "!>" || two == "||" || (two.Length == 2 && two[1] == '=' && "+-*/".IndexOf(c) >= 0))
                { r.Add(new T(K.O, two)); i += 2; continue; }
                r.Add(new T(K.O, c.ToString())); i++;
            }
            return r;
        }

        static bool Word(char c) { return char.IsLetter(c) || c == '_' || c == '#' || c > 127; }

        static readonly HashSet<string> Hints = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "NOLOCK", "READUNCOMMITTED", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "READPAST", "TABLOCK", "TABLOCKX", "PAGLOCK", "XLOCK", "NOWAIT" };
        static readonly HashSet<string> TextTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "nvarchar", "varchar", "nchar", "char", "ntext", "text", "xml", "sysname" };

        public const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";

        // Rewrites tokens [a,b) to SQLite text; db is the database the statement runs in (SQLite's "main").
        public static string Tr(List<T> t, int a, int b, string db)
        {
            var o = new List<string>();
            var limits = new Stack<KeyValuePair<int, string>>();
            bool create = b - a > 1 && t[a].Is("CREATE") && t[a + 1].Is("TABLE");
            int depth = 0;
            string seed = null;
            for (int i = a; i < b; i++)
            {
                T k = t[i], nx = i + 1 < b ? t[i + 1] : null;
                if (k.Op("("))
                {
                    if (i + 2 < b && t[i + 1].K == K.W && Hints.Contains(t[i + 1].S) && t[i + 2].Op(")")) { i += 2; continue; }
                    depth++; o.Add("("); continue;
                }
                if (k.Op(")"))
                {
                    while (limits.Count > 0 && limits.Peek().Key == depth) o.Add("LIMIT " + limits.Pop().Value);
                    depth--; o.Add(")"); continue;
                }
                if (k.Is("WITH") && nx != null && nx.Op("(") && i + 2 < b && t[i + 2].K == K.W && Hints.Contains(t[i + 2].S))
                { i = Close(t, i + 1, b); continue; }
                if (k.Is("CLUSTERED") || k.Is("NONCLUSTERED")) continue;
                if (k.Is("TOP") && i > a && (t[i - 1].Is("SELECT") || t[i - 1].Is("DISTINCT") || t[i - 1].Is("ALL")))
                {
                    string n;
                    if (nx != null && nx.Op("(")) { int e = Close(t, i + 1, b); n = "(" + Tr(t, i + 2, e, db) + ")"; i = e; }
                    else { n = T.Emit(nx); i++; }
                    if (i + 1 < b && t[i + 1].Is("PERCENT")) throw new SqlErr(102, "Incorrect syntax near 'PERCENT'.");
                    limits.Push(new KeyValuePair<int, string>(depth, n)); continue;
                }
                if (k.Id && i + 4 < b && t[i + 1].Op(".") && t[i + 2].Id && t[i + 3].Op(".") && t[i + 4].Id && !(i > a && t[i - 1].Op(".")))
                { o.Add(DbName(k.S, db) + "." + T.Emit(t[i + 4])); i += 4; continue; }
                if (k.Id && i + 3 < b && t[i + 1].Op(".") && t[i + 2].Op(".") && t[i + 3].Id)
                { o.Add(DbName(k.S, db) + "." + T.Emit(t[i + 3])); i += 3; continue; }
                if (k.Id && string.Equals(k.S, "dbo", StringComparison.OrdinalIgnoreCase) && nx != null && nx.Op(".") && !(i > a && t[i - 1].Op(".")))
                { i++; continue; }
                if (k.K == K.W && nx != null && nx.Op("("))
                {
                    string f = k.S.ToUpperInvariant();
                    if ((f == "GETDATE" || f == "SYSDATETIME" || f == "CURRENT_TIMESTAMP") && i + 2 < b && t[i + 2].Op(")")) { o.Add(Now); i += 2; continue; }
                    if (f == "SCOPE_IDENTITY" && i + 2 < b && t[i + 2].Op(")")) { o.Add("last_insert_rowid()"); i += 2; continue; }
                    if (f == "NEWID" && i + 2 < b && t[i + 2].Op(")")) { o.Add("lower(hex(randomblob(16)))"); i += 2; continue; }
                    if (f == "ISNULL") { o.Add("ifnull"); continue; }
                    if (f == "LEN" || f == "DATALENGTH") { o.Add("length"); continue; }
                    if (f == "SUBSTRING") { o.Add("substr"); continue; }
                    if (f == "IDENT_CURRENT" && i + 3 < b && t[i + 2].K == K.S && t[i + 3].Op(")"))
                    {
                        var parts = t[i + 2].S.Replace("[", "").Replace("]", "").Split('.');
                        string s = parts.Length > 2 ? DbName(parts[0], db) : "main", tn = "'" + parts[parts.Length - 1].Replace("'", "''") + "'";
                        o.Add("ifnull((SELECT seq FROM " + s + ".sqlite_sequence WHERE name=" + tn + " COLLATE NOCASE),(SELECT 1 FROM " + s + ".sqlite_master WHERE type='table' AND name=" + tn + " COLLATE NOCASE))");
                        i += 3; continue;
                    }
                    if (f == "CONVERT") { int e = Close(t, i + 1, b); o.Add(Convert(t, i + 2, e, db)); i = e; continue; }
                }
                if (k.K == K.V && k.S.StartsWith("@@"))
                {
                    string v = k.S.ToUpperInvariant();
                    o.Add(v == "@@IDENTITY" ? "last_insert_rowid()" : v == "@@ROWCOUNT" ? "changes()" : v == "@@ERROR" || v == "@@TRANCOUNT" ? "0"
                        : v == "@@VERSION" ? "'Microsoft SQL Server stand-in'" : v == "@@SERVERNAME" ? "'127.0.0.1'" : k.S);
                    continue;
                }
                if (k.K == K.S) { o.Add(T.Emit(new T(K.S, DateLiteral(k.S)))); continue; }
                if (k.Op("+") && ((o.Count > 0 && o[o.Count - 1].EndsWith("'")) || (nx != null && nx.K == K.S))) { o.Add("||"); continue; }
                if (create && depth == 1 && k.K == K.W && i > a + 1 && t[i - 1].Id && (t[i - 2].Op("(") || t[i - 2].Op(",")))
                {
                    // column type position of CREATE TABLE; an IDENTITY column becomes SQLite's rowid
                    int end = i, dd = 0, id = -1;
                    for (; end < b && !(dd == 0 && (t[end].Op(",") || t[end].Op(")"))); end++)
                    { if (t[end].Op("(")) dd++; if (t[end].Op(")")) dd--; if (id < 0 && t[end].Is("IDENTITY")) id = end; }
                    if (id >= 0)
                    {
                        o.Add("INTEGER PRIMARY KEY AUTOINCREMENT");
                        // IDENTITY(seed, step): the first row gets seed; SQLite's rowid steps by 1
                        if (id + 2 < end && t[id + 1].Op("(") && t[id + 2].K == K.N && long.Parse(t[id + 2].S) > 1)
                            seed = ";INSERT INTO sqlite_sequence (name, seq) VALUES (" + T.Emit(new T(K.S, t[a + 2].S)) + ", " + (long.Parse(t[id + 2].S) - 1) + ")";
                        i = id + 1 < end && t[id + 1].Op("(") ? Close(t, id + 1, b) : id; continue;
                    }
                    o.Add(k.S);
                    if (nx != null && nx.Op("("))
                    {
                        int e = Close(t, i + 1, b);
                        if (!(e == i + 3 && t[i + 2].Is("MAX"))) o.Add(Tr(t, i + 1, e + 1, db));
                        i = e;
                    }
                    if (TextTypes.Contains(k.S)) o.Add("COLLATE NOCASE");
                    continue;
                }
                o.Add(T.Emit(k));
            }
            while (limits.Count > 0) o.Add("LIMIT " + limits.Pop().Value);
            if (seed != null) o.Add(seed);
            return string.Join(" ", o);
        }

        // index of the ')' that closes the '(' at p
        public static int Close(List<T> t, int p, int b)
        {
            int d = 0;
            for (int i = p; i < b; i++)
            {
                if (t[i].Op("(")) d++;
                else if (t[i].Op(")") && --d == 0) return i;
            }
            throw new SqlErr(102, "Incorrect syntax near '" + t[b - 1] + "'.");
        }

        static string DbName(string name, string db)
        {
            if (string.Equals(name, db, StringComparison.OrdinalIgnoreCase)) return "main";
            if (Server.FindDb(name) == null) throw new SqlErr(208, "Invalid object name '" + name + "'.");
            return "\"" + name.ToLowerInvariant() + "\"";
        }

        // CONVERT(type, expr [, style])
        static string Convert(List<T> t, int a, int b, string db)
        {
            int c1 = a, d = 0;
            while (c1 < b && !(d == 0 && t[c1].Op(","))) { if (t[c1].Op("(")) d++; if (t[c1].Op(")")) d--; c1++; }
            int c2 = c1 + 1; d = 0;
            while (c2 < b && !(d == 0 && t[c2].Op(","))) { if (t[c2].Op("(")) d++; if (t[c2].Op(")")) d--; c2++; }
            string ty = t[a].S.ToLowerInvariant(), e = Tr(t, c1 + 1, c2, db);
            int len = a + 2 < c1 && t[a + 2].K == K.N ? int.Parse(t[a + 2].S) : 0;
            if (ty.Contains("date")) return ty == "date" ? "strftime('%Y-%m-%d 00:00:00.000'," + e + ")" : e;
            if (ty.Contains("int") || ty == "bit") return "CAST(" + e + " AS INTEGER)";
            if (ty == "float" || ty == "real" || ty.Contains("money") || ty == "decimal" || ty == "numeric") return "CAST(" + e + " AS REAL)";
            string r = "CAST(" + e + " AS TEXT)";
            if (c2 < b)
            {
                string f;
                switch (int.Parse(t[c2 + 1].S))
                {
                    case 101: f = "%m/%d/%Y"; break;
                    case 102: f = "%Y.%m.%d"; break;
                    case 111: f = "%Y/%m/%d"; break;
                    case 112: f = "%Y%m%d"; break;
                    case 8: case 108: f = "%H:%M:%S"; break;
                    case 23: f = "%Y-%m-%d"; break;
                    case 20: case 120: f = "%Y-%m-%d %H:%M:%S"; break;
                    default: f = "%Y-%m-%d %H:%M:%f"; break;
                }
                r = "strftime('" + f + "'," + e + ")";
            }
            return len > 0 ? "substr(" + r + ",1," + len + ")" : r;
        }

        static readonly Regex Mdy = new Regex(@"^(\d{1,2})/(\d{1,2})/(\d{4})(?:\s+(\d{1,2}):(\d{2})(?::(\d{2})(?:\.(\d{1,7}))?)?\s*([AaPp][Mm])?)?$");
        static readonly Regex Ymd = new Regex(@"^(\d{4})[-/.](\d{1,2})[-/.](\d{1,2})(?:[ T](\d{1,2}):(\d{2})(?::(\d{2})(?:\.(\d{1,7}))?)?\s*([AaPp][Mm])?)?$");
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        // 'MM/dd/yyyy [h:mm:ss tt]' and 'yyyy-MM-dd [HH:mm:ss]' literals become the stored form 'yyyy-MM-dd HH:mm:ss.fff'
        public static string DateLiteral(string s)
        {
            if (s.Length < 8 || s.Length > 30 || !char.IsDigit(s[0])) return s;
            Match m = Mdy.Match(s);
            int y, mo, dd;
            if (m.Success) { mo = int.Parse(m.Groups[1].Value); dd = int.Parse(m.Groups[2].Value); y = int.Parse(m.Groups[3].Value); }
            else
            {
                m = Ymd.Match(s);
                if (!m.Success) return s;
                y = int.Parse(m.Groups[1].Value); mo = int.Parse(m.Groups[2].Value); dd = int.Parse(m.Groups[3].Value);
            }
            int h = m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : 0, mi = m.Groups[5].Success ? int.Parse(m.Groups[5].Value) : 0;
            int sec = m.Groups[6].Success ? int.Parse(m.Groups[6].Value) : 0;
            double frac = m.Groups[7].Success ? double.Parse("0." + m.Groups[7].Value, CultureInfo.InvariantCulture) : 0;
            if (m.Groups[8].Success) { bool pm = char.ToUpperInvariant(m.Groups[8].Value[0]) == 'P'; if (h == 12) h = 0; if (pm) h += 12; }
            if (mo < 1 || mo > 12 || dd < 1 || dd > DateTime.DaysInMonth(y, mo) || h > 23 || mi > 59 || sec > 59) return s;
            return new DateTime(y, mo, dd, h, mi, sec).AddMilliseconds(Math.Round(frac * 1000)).ToString(DateFormat, CultureInfo.InvariantCulture);
        }
    }
}
