// Stands in for SQL Server's query engine: runs T-SQL batches, stored procedures (CREATE PROCEDURE bodies:
// parameters, DECLARE/SET/SELECT @v=, IF/ELSE, WHILE, BEGIN/END, EXEC, RETURN, output parameters) and
// databases (CREATE DATABASE/USE, three-part names), with one SQLite file per database doing the work.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServerStub
{
    class SqlErr : Exception
    {
        public int Num; public byte Class;
        public SqlErr(int num, string msg, byte cls = 16) : base(msg) { Num = num; Class = cls; }
    }

    class Ret : Exception { public object V; public Ret(object v) { V = v; } }

    class St
    {
        public string K, V;              // kind; variable / name
        public List<T> X;                // sql, condition or expression
        public St A, B;                  // then / else / body
        public List<St> L;               // block items, declare items
        public List<Arg> Args;           // exec arguments
        public Proc P;
    }

    class Arg { public string Name; public List<T> X; public object Val; public bool Out; }

    class Proc { public string Db, Name; public List<Arg> Params = new List<Arg>(); public St Body; }

    class Ctx
    {
        public Dictionary<string, object> V = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public string Db, Proc;
    }

    class Col { public string Name; public char Ty; public bool Max; public int Scale; }

    // Where results go: the TDS session, or nowhere while the schema loads.
    interface IOut
    {
        void Rows(List<Col> cols, List<object[]> rows);
        void Done(bool inProc, long count, bool select);
        void Database(string db);
    }

    class Session : IDisposable
    {
        public string Db;
        public bool NoCount;
        public IOut Out;
        readonly Dictionary<string, SqliteConnection> conns = new Dictionary<string, SqliteConnection>(StringComparer.OrdinalIgnoreCase);

        static readonly HashSet<string> Starts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "SET", "DECLARE", "EXEC", "EXECUTE", "IF", "ELSE", "WHILE", "BEGIN", "END",
            "RETURN", "USE", "CREATE", "DROP", "ALTER", "PRINT", "TRUNCATE", "COMMIT", "ROLLBACK", "RAISERROR", "GO"
        };

        public Session(string db, IOut o) { Db = db; Out = o; }

        public void Dispose() { foreach (var c in conns.Values) c.Dispose(); conns.Clear(); }

        public SqliteConnection Conn(string db)
        {
            SqliteConnection c;
            if (conns.TryGetValue(db, out c)) return c;
            c = new SqliteConnection("Data Source=" + Server.DbFile(db) + ";Version=3");
            c.Open();
            var sql = "PRAGMA synchronous=OFF;";
            foreach (var d in Server.Dbs)
                if (!string.Equals(d, db, StringComparison.OrdinalIgnoreCase))
                    sql += "ATTACH DATABASE '" + Server.DbFile(d).Replace("'", "''") + "' AS \"" + d.ToLowerInvariant() + "\";PRAGMA \"" + d.ToLowerInvariant() + "\".synchronous=OFF;";
            using (var cmd = new SqliteCommand(sql, c)) cmd.ExecuteNonQuery();
            return conns[db] = c;
        }

        // ---------- parsing ----------

        class P { public List<T> t; public int i; public T this[int k] { get { return k < t.Count ? t[k] : new T(K.O, ";"); } } }

        public static St Parse(List<T> tokens)
        {
            var p = new P { t = tokens };
            var b = new St { K = "block", L = new List<St>() };
            while (p.i < p.t.Count)
            {
                if (p[p.i].Op(";")) { p.i++; continue; }
                if (p.i == 0 && p[0].K == K.W && !Starts.Contains(p[0].S) && !p[0].Is("WITH")) { b.L.Add(ParseExec(p)); continue; }
                b.L.Add(Stmt(p));
            }
            return b;
        }

        static St Stmt(P p)
        {
            T k = p[p.i];
            if (k.Is("BEGIN"))
            {
                if (p[p.i + 1].Is("TRAN") || p[p.i + 1].Is("TRANSACTION")) { p.i += 2; return Noop(p); }
                p.i++;
                var b = new St { K = "block", L = new List<St>() };
                while (!p[p.i].Is("END"))
                {
                    if (p.i >= p.t.Count) throw new SqlErr(102, "Incorrect syntax near the end of the batch.");
                    if (p[p.i].Op(";")) p.i++; else b.L.Add(Stmt(p));
                }
                p.i++;
                return b;
            }
            if (k.Is("IF") || k.Is("WHILE"))
            {
                p.i++;
                var s = new St { K = k.S.ToLowerInvariant(), X = Until(p, "EXPR") };
                s.A = Stmt(p);
                int j = p.i; while (j < p.t.Count && p[j].Op(";")) j++;
                if (s.K == "if" && p[j].Is("ELSE")) { p.i = j + 1; s.B = Stmt(p); }
                return s;
            }
            if (k.Is("RETURN")) { p.i++; return new St { K = "return", X = Until(p, "EXPR") }; }
            if (k.Is("DECLARE"))
            {
                p.i++;
                var s = new St { K = "declare", L = new List<St>() };
                do
                {
                    if (p[p.i].Op(",")) p.i++;
                    var d = new St { K = "set", V = p[p.i++].S };
                    if (p[p.i].Is("AS")) p.i++;
                    if (p[p.i].Is("TABLE")) throw new SqlErr(102, "Incorrect syntax near 'TABLE'.");
                    p.i++;
                    if (p[p.i].Op("(")) p.i = TSql.Close(p.t, p.i, p.t.Count) + 1;
                    if (p[p.i].Op("=")) { p.i++; d.X = Until(p, "ARG"); }
                    s.L.Add(d);
                } while (p[p.i].Op(","));
                return s;
            }
            if (k.Is("SET"))
            {
                if (p[p.i + 1].K == K.V)
                {
                    var s = new St { K = "set", V = p[p.i + 1].S };
                    string op = p[p.i + 2].S;
                    p.i += 3;
                    s.X = Until(p, "EXPR");
                    if (op.Length == 2) s.X.InsertRange(0, new[] { new T(K.V, s.V), new T(K.O, op.Substring(0, 1)), new T(K.O, "(") });
                    if (op.Length == 2) s.X.Add(new T(K.O, ")"));
                    return s;
                }
                p.i++;
                var opt = Until(p, "EXPR");
                if (opt.Count == 2 && opt[0].Is("NOCOUNT")) return new St { K = "nocount", V = opt[1].S.ToUpperInvariant() };
                return new St { K = "noop" };
            }
            if (k.Is("EXEC") || k.Is("EXECUTE")) { p.i++; return ParseExec(p); }
            if (k.Is("USE")) { p.i += 2; return new St { K = "use", V = p[p.i - 1].S }; }
            if ((k.Is("CREATE") || k.Is("ALTER")) && (p[p.i + 1].Is("PROCEDURE") || p[p.i + 1].Is("PROC"))) { p.i += 2; return ParseProc(p); }
            if (k.Is("CREATE") && p[p.i + 1].Is("DATABASE")) { p.i += 3; return new St { K = "db", V = p[p.i - 1].S }; }
            if (k.Is("DROP") && (p[p.i + 1].Is("PROCEDURE") || p[p.i + 1].Is("PROC")))
            {
                p.i += 2; var n = Name(p);
                return new St { K = "dropproc", V = n[n.Count - 1] };
            }
            if (k.Is("PRINT") || k.Is("COMMIT") || k.Is("ROLLBACK") || k.Is("GO")) { p.i++; return Noop(p); }
            if (k.Is("ELSE") || k.Is("END")) throw new SqlErr(156, "Incorrect syntax near the keyword '" + k.S + "'.");
            return new St { K = "sql", X = Until(p, k.S.ToUpperInvariant()) };
        }

        static St Noop(P p) { Until(p, "EXPR"); return new St { K = "noop" }; }

        static List<string> Name(P p)
        {
            var n = new List<string>();
            while (p[p.i].Id || p[p.i].Op("."))
            {
                if (p[p.i].Op(".")) { if (p[p.i - 1].Op(".")) n.Add(""); } else n.Add(p[p.i].S);
                p.i++;
            }
            return n;
        }

        static St ParseExec(P p)
        {
            var s = new St { K = "exec", Args = new List<Arg>() };
            if (p[p.i].K == K.V && p[p.i + 1].Op("=")) { s.X = new List<T> { p[p.i] }; p.i += 2; }
            var n = Name(p);
            s.V = n[n.Count - 1];
            s.A = new St { V = n.Count > 2 ? n[0] : null };   // database of a three-part procedure name
            while (p.i < p.t.Count && !p[p.i].Op(";") && !(p[p.i].K == K.W && Starts.Contains(p[p.i].S)))
            {
                if (p[p.i].Op(",")) p.i++;
                var a = new Arg();
                if (p[p.i].K == K.V && p[p.i + 1].Op("=")) { a.Name = p[p.i].S; p.i += 2; }
                a.X = Until(p, "ARG");
                if (a.X.Count == 0) throw new SqlErr(102, "Incorrect syntax near '" + p[p.i] + "'.", 15);
                if (p[p.i].Is("OUTPUT") || p[p.i].Is("OUT")) { a.Out = true; p.i++; }
                s.Args.Add(a);
            }
            return s;
        }

        static St ParseProc(P p)
        {
            var n = Name(p);
            var pr = new Proc { Name = n[n.Count - 1] };
            bool paren = p[p.i].Op("(");
            if (paren) p.i++;
            while (p[p.i].K == K.V)
            {
                var a = new Arg { Name = p[p.i++].S };
                if (p[p.i].Is("AS")) p.i++;
                p.i++;
                if (p[p.i].Op("(")) p.i = TSql.Close(p.t, p.i, p.t.Count) + 1;
                if (p[p.i].Is("VARYING")) p.i++;
                if (p[p.i].Op("=")) { p.i++; a.X = p.t.GetRange(p.i, p[p.i].Op("-") ? 2 : 1); p.i += a.X.Count; }
                while (p[p.i].Is("OUTPUT") || p[p.i].Is("OUT") || p[p.i].Is("READONLY")) { a.Out |= !p[p.i].Is("READONLY"); p.i++; }
                pr.Params.Add(a);
                if (p[p.i].Op(",")) p.i++;
            }
            if (paren && p[p.i].Op(")")) p.i++;
            while (p.i < p.t.Count && !p[p.i].Is("AS")) p.i++;
            p.i++;
            var body = new St { K = "block", L = new List<St>() };
            while (p.i < p.t.Count) { if (p[p.i].Op(";")) p.i++; else body.L.Add(Stmt(p)); }
            pr.Body = body;
            return new St { K = "proc", P = pr };
        }

        // Tokens of one statement (or expression) from p.i up to where the next statement begins.
        static List<T> Until(P p, string kind)
        {
            int d = 0, cs = 0, j = p.i, n = p.t.Count;
            bool set = false, sel = false;
            for (; j < n; j++)
            {
                T t = p.t[j];
                if (t.Op("(")) { d++; continue; }
                if (t.Op(")")) { if (d == 0) break; d--; continue; }
                if (d > 0) continue;
                if (t.Op(";")) break;
                if (t.Is("CASE")) { cs++; continue; }
                if (t.Is("END") && cs > 0) { cs--; continue; }
                if (cs > 0) continue;
                if (kind == "ARG" && (t.Op(",") || t.Is("OUTPUT") || t.Is("OUT"))) break;
                if (kind == "INSERT" && t.Is("VALUES")) sel = true;
                if ((j == p.i && kind != "EXPR" && kind != "ARG") || t.K != K.W || !Starts.Contains(t.S)) continue;
                if (kind == "UPDATE" && t.Is("SET") && !set) { set = true; continue; }
                if (t.Is("SELECT") && j > p.i && (p.t[j - 1].Is("UNION") || p.t[j - 1].Is("ALL") || p.t[j - 1].Is("EXCEPT") || p.t[j - 1].Is("INTERSECT"))) continue;
                if (kind == "INSERT" && t.Is("SELECT") && !sel) { sel = true; continue; }
                break;
            }
            var r = p.t.GetRange(p.i, j - p.i);
            p.i = j;
            return r;
        }

        // ---------- running ----------

        public void RunBatch(string text, Ctx c)
        {
            var body = Parse(TSql.Lex(text));
            try { Exec(body, c); }
            catch (Ret) { }
        }

        void Exec(St s, Ctx c)
        {
            switch (s.K)
            {
                case "block": foreach (var x in s.L) Exec(x, c); break;
                case "if": if (Truth(s.X, c)) Exec(s.A, c); else if (s.B != null) Exec(s.B, c); break;
                case "while": for (int g = 0; Truth(s.X, c); g++) { if (g > 100000) throw new SqlErr(50000, "Loop limit."); Exec(s.A, c); } break;
                case "declare": foreach (var d in s.L) c.V[d.V] = d.X == null ? null : Eval(d.X, c); break;
                case "set":
                    if (!c.V.ContainsKey(s.V)) throw new SqlErr(137, "Must declare the scalar variable \"" + s.V + "\".", 15);
                    c.V[s.V] = Eval(s.X, c); break;
                case "return": throw new Ret(s.X.Count > 0 ? Eval(s.X, c) : 0);
                case "exec": RunExec(s, c); break;
                case "use":
                    var db = Server.FindDb(s.V);
                    if (db == null) throw new SqlErr(911, "Database '" + s.V + "' does not exist. Make sure that the name is entered correctly.");
                    Db = c.Db = db; Out.Database(db); break;
                case "proc":
                    s.P.Db = c.Db;
                    lock (Server.Procs) Server.Procs[(c.Db + "." + s.P.Name).ToLowerInvariant()] = s.P;
                    Out.Done(c.Proc != null, -1, false); break;
                case "dropproc": lock (Server.Procs) Server.Procs.Remove((c.Db + "." + s.V).ToLowerInvariant()); break;
                case "db": Server.CreateDb(s.V); Dispose(); break;
                case "nocount": NoCount = s.V == "ON"; break;
                case "sql": RunSql(s.X, c); break;
            }
        }

        SqliteCommand Cmd(string sql, List<T> vars, Ctx c)
        {
            var cmd = new SqliteCommand(sql, Conn(c.Db));
            foreach (var t in vars)
            {
                if (t.K != K.V || t.S.StartsWith("@@")) continue;
                string n = t.S.ToLowerInvariant();
                if (cmd.Parameters.Contains(n)) continue;
                object v;
                if (!c.V.TryGetValue(t.S, out v)) throw new SqlErr(137, "Must declare the scalar variable \"" + t.S + "\".", 15);
                cmd.Parameters.Add(new SqliteParameter(n, Bind(v)));
            }
            return cmd;
        }

        public static object Bind(object v)
        {
            if (v == null) return DBNull.Value;
            if (v is DateTime) return ((DateTime)v).ToString(TSql.DateFormat, CultureInfo.InvariantCulture);
            if (v is bool) return (bool)v ? 1L : 0L;
            if (v is decimal) return (double)(decimal)v;
            return v;
        }

        object Eval(List<T> x, Ctx c)
        {
            return Scalar("SELECT " + TSql.Tr(x, 0, x.Count, c.Db), x, c);
        }

        bool Truth(List<T> x, Ctx c)
        {
            return Convert.ToInt64(Scalar("SELECT CASE WHEN " + TSql.Tr(x, 0, x.Count, c.Db) + " THEN 1 ELSE 0 END", x, c)) == 1;
        }

        object Scalar(string sql, List<T> x, Ctx c)
        {
            try
            {
                using (var cmd = Cmd(sql, x, c))
                using (var r = cmd.ExecuteReader())
                    return r.Read() ? Value(r, 0) : null;
            }
            catch (SqliteException e) { throw Map(e); }
        }

        static object Value(SqliteDataReader r, int i)
        {
            if (r.IsDBNull(i)) return null;
            try { return r.GetValue(i); }
            catch (Exception) { return r.GetString(i); }
        }

        void RunSql(List<T> x, Ctx c)
        {
            bool select = x[0].Is("SELECT");
            int a = 1;
            if (select)
            {
                while (a < x.Count && (x[a].Is("DISTINCT") || x[a].Is("ALL"))) a++;
                if (a < x.Count && x[a].Is("TOP")) a += x[a + 1].Op("(") ? TSql.Close(x, a + 1, x.Count) - a + 1 : 2;
            }
            bool assign = select && a + 1 < x.Count && x[a].K == K.V && !x[a].S.StartsWith("@@") && x[a + 1].Op("=");
            var vars = new List<string>();
            if (assign)
            {
                // SELECT @a = expr, @b = expr FROM ... : run without the targets, keep the last row
                var y = x.GetRange(0, a);
                int d = 0, j = a;
                for (; j < x.Count; j++)
                {
                    if (x[j].Op("(")) d++; else if (x[j].Op(")")) d--;
                    if (d != 0 || x[j].Op(")")) { y.Add(x[j]); continue; }
                    if (x[j].Is("FROM")) break;
                    if ((j == a || x[j - 1].Op(",")) && x[j].K == K.V && j + 1 < x.Count && x[j + 1].Op("=")) { vars.Add(x[j].S); j++; continue; }
                    y.Add(x[j]);
                }
                y.AddRange(x.GetRange(j, x.Count - j));
                x = y;
            }
            string sql = TSql.Tr(x, 0, x.Count, c.Db);
            try
            {
                using (var cmd = Cmd(sql, x, c))
                {
                    if (!select) { int n = cmd.ExecuteNonQuery(); Out.Done(c.Proc != null, x[0].Is("INSERT") || x[0].Is("UPDATE") || x[0].Is("DELETE") ? n : -1, false); return; }
                    using (var r = cmd.ExecuteReader())
                    {
                        var rows = new List<object[]>();
                        while (r.Read()) { var row = new object[r.FieldCount]; for (int i = 0; i < row.Length; i++) row[i] = Value(r, i); rows.Add(row); }
                        if (assign) { if (rows.Count > 0) for (int i = 0; i < vars.Count; i++) c.V[vars[i]] = rows[rows.Count - 1][i]; return; }
                        var cols = new List<Col>();
                        for (int i = 0; i < r.FieldCount; i++) cols.Add(Tds.ColFor(r.GetName(i).IndexOfAny("( '".ToCharArray()) >= 0 ? "" : r.GetName(i), r.GetDataTypeName(i), rows, i));
                        Out.Rows(cols, rows);
                        Out.Done(c.Proc != null, rows.Count, true);
                    }
                }
            }
            catch (SqliteException e) { throw Map(e); }
        }

        static SqlErr Map(SqliteException e)
        {
            string m = e.Message, s = m.Substring(m.LastIndexOf('\n') + 1);
            Func<string, string> after = k => s.Substring(s.IndexOf(k) + k.Length).Trim();
            if (s.Contains("no such table:")) return new SqlErr(208, "Invalid object name '" + after("no such table:") + "'.");
            if (s.Contains("no such column:")) return new SqlErr(207, "Invalid column name '" + after("no such column:") + "'.");
            if (s.Contains("has no column named")) return new SqlErr(207, "Invalid column name '" + after("has no column named") + "'.");
            if (s.Contains("no such function:")) return new SqlErr(195, "'" + after("no such function:") + "' is not a recognized built-in function name.", 15);
            if (s.Contains("already exists")) return new SqlErr(2714, "There is already an object named '" + s.Split(' ')[1] + "' in the database.");
            if (s.Contains("UNIQUE constraint failed")) return new SqlErr(2627, "Violation of UNIQUE KEY constraint. Cannot insert duplicate key (" + after("failed:") + ").", 14);
            if (s.Contains("NOT NULL constraint failed")) return new SqlErr(515, "Cannot insert the value NULL into column '" + after("failed:") + "'; column does not allow nulls.");
            if (s.Contains("syntax error") || s.Contains("near \"")) return new SqlErr(102, "Incorrect syntax: " + s, 15);
            return new SqlErr(50000, s);
        }

        void RunExec(St s, Ctx c)
        {
            foreach (var a in s.Args)
            {
                if (a.Out && (a.X.Count != 1 || a.X[0].K != K.V)) throw new SqlErr(179, "Cannot use the OUTPUT option when passing a constant to a stored procedure.", 15);
            }
            var p = Find(s.A.V ?? c.Db, s.V);
            foreach (var a in s.Args) a.Val = a.Out && !c.V.ContainsKey(a.X[0].S) ? null : Eval(a.X, c);
            int rc = p == null ? Columns(s.A.V ?? c.Db, s.Args) : Call(p, s.Args);
            foreach (var a in s.Args) if (a.Out) c.V[a.X[0].S] = a.Val;
            if (s.X != null) c.V[s.X[0].S] = rc;
        }

        // the procedure, or null for the built-in sp_columns
        public static Proc Find(string db, string name)
        {
            if (string.Equals(name, "sp_columns", StringComparison.OrdinalIgnoreCase)) return null;
            Proc p;
            string realDb = Server.FindDb(db);
            if (realDb == null) throw new SqlErr(911, "Database '" + db + "' does not exist. Make sure that the name is entered correctly.");
            lock (Server.Procs)
                if (!Server.Procs.TryGetValue((realDb + "." + name).ToLowerInvariant(), out p))
                    throw new SqlErr(2812, "Could not find stored procedure '" + name + "'.");
            return p;
        }

        public int Call(Proc p, List<Arg> args)
        {
            var c = new Ctx { Db = p.Db, Proc = p.Name };
            int pos = 0;
            foreach (var a in args) if (a.Name == null) { if (pos >= p.Params.Count) throw new SqlErr(8144, "Procedure or function " + p.Name + " has too many arguments specified."); c.V[p.Params[pos++].Name] = a.Val; }
            foreach (var a in args)
            {
                if (a.Name == null) continue;
                var q = p.Params.FirstOrDefault(x => string.Equals(x.Name, a.Name, StringComparison.OrdinalIgnoreCase));
                if (q == null) throw new SqlErr(8145, a.Name + " is not a parameter for procedure " + p.Name + ".", 16);
                c.V[q.Name] = a.Val;
            }
            foreach (var q in p.Params)
                if (!c.V.ContainsKey(q.Name))
                {
                    if (q.X == null) throw new SqlErr(201, "Procedure or function '" + p.Name + "' expects parameter '" + q.Name + "', which was not supplied.");
                    c.V[q.Name] = q.X.Count == 1 && q.X[0].Is("NULL") ? null : Eval(q.X, c);
                }
            int rc = 0;
            bool nc = NoCount;
            try { Exec(p.Body, c); }
            catch (Ret r) { rc = r.V == null ? 0 : Convert.ToInt32(r.V); }
            finally { NoCount = nc; }
            pos = 0;
            foreach (var a in args)
            {
                var q = a.Name == null ? p.Params[pos++] : p.Params.First(x => string.Equals(x.Name, a.Name, StringComparison.OrdinalIgnoreCase));
                if (a.Out && q.Out) a.Val = c.V[q.Name];
            }
            return rc;
        }

        // sp_columns @table_name = 't': the columns' names and types, as LoadType reads them
        public int Columns(string db, List<Arg> args)
        {
            var rows = new List<object[]>();
            using (var cmd = new SqliteCommand("PRAGMA table_info(\"" + Convert.ToString(args[0].Val).Replace("\"", "\"\"") + "\")", Conn(db)))
            using (var r = cmd.ExecuteReader())
                while (r.Read())
                {
                    string ty = Convert.ToString(r["type"]).ToLowerInvariant();
                    if (ty.IndexOf('(') > 0) ty = ty.Substring(0, ty.IndexOf('('));
                    rows.Add(new object[] { Convert.ToString(r["name"]), ty == "integer" && Convert.ToInt32(r["pk"]) == 1 ? "int identity" : ty.Trim() });
                }
            Out.Rows(new List<Col> { new Col { Name = "COLUMN_NAME", Ty = 'S' }, new Col { Name = "TYPE_NAME", Ty = 'S' } }, rows);
            Out.Done(true, rows.Count, true);
            return 0;
        }
    }
}
