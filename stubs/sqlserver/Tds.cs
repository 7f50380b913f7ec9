// Stands in for SQL Server's network side: TDS 7.4 over TCP on 127.0.0.1 as Mono's System.Data.SqlClient
// speaks it (PRELOGIN without encryption, LOGIN7, SQL batches, RPC incl. sp_executesql, result sets,
// output parameters, return status, row counts, errors with SQL Server's numbers, attention).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStub
{
    static class Server
    {
        public static string DataDir, User, Password;
        public static readonly List<string> Dbs = new List<string>();
        public static readonly Dictionary<string, Proc> Procs = new Dictionary<string, Proc>();
        public static readonly object Gate = new object();

        public static string FindDb(string name) { return Dbs.FirstOrDefault(d => string.Equals(d, name, StringComparison.OrdinalIgnoreCase)); }
        public static string DbFile(string db) { return Path.Combine(DataDir, db + ".db"); }

        public static void CreateDb(string name)
        {
            if (FindDb(name) != null) throw new SqlErr(1801, "Database '" + name + "' already exists. Choose a different database name.");
            File.WriteAllBytes(DbFile(name), new byte[0]);
            Dbs.Add(name);
        }

        class NoOut : IOut
        {
            public void Rows(List<Col> cols, List<object[]> rows) { }
            public void Done(bool inProc, long count, bool select) { }
            public void Database(string db) { }
        }

        // SqlServerStub.exe port schema.sql datafolder [user password]
        static int Main(string[] args)
        {
            if (args.Length < 3) { Console.Error.WriteLine("usage: SqlServerStub.exe port schema.sql datafolder [user password]"); return 2; }
            int port = int.Parse(args[0]);
            DataDir = Path.GetFullPath(args[2]);
            if (args.Length > 4) { User = args[3]; Password = args[4]; }
            Directory.CreateDirectory(DataDir);
            foreach (var f in Directory.GetFiles(DataDir, "*.db")) File.Delete(f);
            CreateDb("master");
            using (var s = new Session("master", new NoOut()))
            {
                var batch = new StringBuilder();
                int line = 0, start = 1;
                foreach (var l in File.ReadAllLines(args[1]).Concat(new[] { "GO" }))
                {
                    line++;
                    if (!l.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase)) { batch.AppendLine(l); continue; }
                    try { s.RunBatch(batch.ToString(), new Ctx { Db = s.Db }); }
                    catch (SqlErr e) { Console.Error.WriteLine("{0}({1}): Msg {2}: {3}", args[1], start, e.Num, e.Message); return 1; }
                    batch.Clear(); start = line + 1;
                }
            }
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in on 127.0.0.1," + port + ", databases: " + string.Join(", ", Dbs));
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(() => { using (client) new Tds(client.GetStream()).Run(); }) { IsBackground = true }.Start();
            }
        }
    }

    class Tds : IOut
    {
        readonly Stream net;
        Session session;
        string loginDb;
        int packetSize = 4096, newSize;
        MemoryStream o = new MemoryStream();
        static readonly byte[] Collation = { 0x04, 0x08, 0xD0, 0x00, 0x00 };   // Chinese_PRC_CI_AS, code page 936
        static readonly Encoding Ansi = Encoding.GetEncoding(936);

        public Tds(Stream s) { net = s; }

        // ---------- packets ----------

        bool Read(byte[] b, int n)
        {
            for (int k = 0; k < n;) { int r = net.Read(b, k, n - k); if (r <= 0) return false; k += r; }
            return true;
        }

        byte[] ReadMessage(out byte type, out byte status)
        {
            var m = new MemoryStream();
            var h = new byte[8];
            type = status = 0;
            do
            {
                if (!Read(h, 8)) return null;
                if (m.Length == 0) { type = h[0]; status = h[1]; }
                var body = new byte[(h[2] << 8 | h[3]) - 8];
                if (!Read(body, body.Length)) return null;
                m.Write(body, 0, body.Length);
            } while ((h[1] & 1) == 0);
            return m.ToArray();
        }

        void Send(byte type)
        {
            var data = o.ToArray();
            o = new MemoryStream();
            int max = packetSize - 8, pos = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(max, data.Length - pos);
                var p = new byte[n + 8];
                p[0] = type; p[1] = (byte)(pos + n >= data.Length ? 1 : 0); p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[6] = id++;
                Buffer.BlockCopy(data, pos, p, 8, n);
                net.Write(p, 0, p.Length);
                pos += n;
            } while (pos < data.Length);
            net.Flush();
        }

        public void Run()
        {
            try
            {
                byte type, status;
                byte[] m;
                while ((m = ReadMessage(out type, out status)) != null)
                {
                    if ((status & 0x08) != 0 && session != null && session.Db != loginDb) { session.Db = loginDb; }
                    if ((status & 0x08) != 0 && session != null) session.NoCount = false;
                    if (type == 18) PreLogin();
                    else if (type == 16) { if (!Login(m)) { Send(4); return; } }
                    else if (type == 6) Done(0xFD, 0x20, 0, 0);
                    else if (session == null) return;
                    else lock (Server.Gate)
                        {
                            try
                            {
                                if (type == 1) Batch(m);
                                else if (type == 3) Rpc(m);
                                else throw new SqlErr(50000, "Request type " + type + " is not supported.");
                            }
                            catch (Exception e)
                            {
                                Error(e as SqlErr ?? new SqlErr(50000, e.GetType().Name + ": " + e.Message));
                                Done(type == 3 ? (byte)0xFE : (byte)0xFD, 0x02, 0, 0);
                            }
                        }
                    Send(4);
                    if (newSize > 0) { packetSize = newSize; newSize = 0; }
                }
            }
            catch (IOException) { }
            finally { if (session != null) session.Dispose(); }
        }

        // ---------- login ----------

        void PreLogin()
        {
            // VERSION, ENCRYPTION (2 = not supported), INSTOPT, THREADID, MARS
            var opts = new[] { new byte[] { 13, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            int off = opts.Length * 5 + 1;
            for (int k = 0; k < opts.Length; k++) { B((byte)k); B((byte)(off >> 8)); B((byte)off); B(0); B((byte)opts[k].Length); off += opts[k].Length; }
            B(0xFF);
            foreach (var x in opts) o.Write(x, 0, x.Length);
        }

        bool Login(byte[] m)
        {
            Func<int, string> str = at => Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2);
            int ps = BitConverter.ToInt32(m, 8);
            string user = str(40), db = str(68);
            var pw = new byte[BitConverter.ToUInt16(m, 46) * 2];
            for (int k = 0; k < pw.Length; k++) { int b = m[BitConverter.ToUInt16(m, 44) + k] ^ 0xA5; pw[k] = (byte)((b << 4 | b >> 4) & 0xFF); }
            if (Server.User != null && (user != Server.User || Encoding.Unicode.GetString(pw) != Server.Password))
            {
                Error(new SqlErr(18456, "Login failed for user '" + user + "'.", 14));
                Done(0xFD, 0x02, 0, 0);
                return false;
            }
            loginDb = Server.FindDb(db.Length == 0 ? "master" : db);
            if (loginDb == null)
            {
                Error(new SqlErr(4060, "Cannot open database \"" + db + "\" requested by the login. The login failed.", 11));
                Error(new SqlErr(18456, "Login failed for user '" + user + "'.", 14));
                Done(0xFD, 0x02, 0, 0);
                return false;
            }
            session = new Session(loginDb, this);
            Database(loginDb);
            EnvChange(7, Collation, new byte[0]);
            const string prog = "Microsoft SQL Server";
            B(0xAD); U16(1 + 4 + 1 + prog.Length * 2 + 4); B(1);
            o.Write(new byte[] { 0x74, 0, 0, 4 }, 0, 4);
            BStr(prog);
            o.Write(new byte[] { 13, 0, 0x07, 0xD0 }, 0, 4);
            if (ps >= 512 && ps <= 32767) { EnvChange(4, Encoding.Unicode.GetBytes(ps.ToString()), Encoding.Unicode.GetBytes(packetSize.ToString())); }
            Done(0xFD, 0, 0, 0);
            if (ps >= 512 && ps <= 32767) newSize = ps;
            return true;
        }

        void EnvChange(byte type, byte[] nv, byte[] old)
        {
            bool bin = type == 7;
            B(0xE3); U16(3 + nv.Length + old.Length); B(type);
            B((byte)(bin ? nv.Length : nv.Length / 2)); o.Write(nv, 0, nv.Length);
            B((byte)(bin ? old.Length : old.Length / 2)); o.Write(old, 0, old.Length);
        }

        public void Database(string db) { EnvChange(1, Encoding.Unicode.GetBytes(db), new byte[0]); }

        // ---------- requests ----------

        static int SkipHeaders(byte[] m) { return BitConverter.ToInt32(m, 0); }

        void Batch(byte[] m)
        {
            int h = SkipHeaders(m);
            var text = Encoding.Unicode.GetString(m, h, m.Length - h);
            session.RunBatch(text, new Ctx { Db = session.Db });
            Done(0xFD, 0, 0, 0);
        }

        void Rpc(byte[] m)
        {
            var r = new Reader { B = m, P = SkipHeaders(m) };
            int len = r.U16();
            string name = len == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Str(len);
            r.U16();
            var args = new List<Arg>();
            var types = new List<TypeInfo>();
            while (r.P < m.Length && m[r.P] != 0x80 && m[r.P] != 0xFF && m[r.P] != 0xFE)
            {
                var a = new Arg { Name = r.Str(r.U8()) };
                if (a.Name.Length == 0) a.Name = null;
                a.Out = (r.U8() & 1) != 0;
                var ti = r.Type();
                a.Val = r.Value(ti);
                args.Add(a); types.Add(ti);
            }
            var parts = name.Replace("[", "").Replace("]", "").Split('.');
            name = parts[parts.Length - 1];
            int rc = 0;
            if (string.Equals(name, "sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                var c = new Ctx { Db = session.Db, Proc = name };
                for (int k = 2; k < args.Count; k++) c.V[args[k].Name] = args[k].Val;
                session.RunBatch(Convert.ToString(args[0].Val), c);
                for (int k = 2; k < args.Count; k++) if (args[k].Out) args[k].Val = c.V[args[k].Name];
            }
            else
            {
                var p = Session.Find(parts.Length > 2 ? parts[0] : session.Db, name);
                rc = p == null ? session.Columns(parts.Length > 2 ? parts[0] : session.Db, args) : session.Call(p, args);
            }
            B(0x79); I32(rc);
            for (int k = 0; k < args.Count; k++)
            {
                if (!args[k].Out) continue;
                var col = ColFor(types[k], args[k].Val);
                B(0xAC); U16(k); BStr(args[k].Name ?? ""); B(1); I32(0); U16(1);
                TypeOf(col); Val(col, args[k].Val);
            }
            Done(0xFE, 0, 0, 0);
        }

        // ---------- tokens ----------

        void B(byte b) { o.WriteByte(b); }
        void U16(int v) { B((byte)v); B((byte)(v >> 8)); }
        void I32(int v) { o.Write(BitConverter.GetBytes(v), 0, 4); }
        void I64(long v) { o.Write(BitConverter.GetBytes(v), 0, 8); }
        void BStr(string s) { B((byte)s.Length); var b = Encoding.Unicode.GetBytes(s); o.Write(b, 0, b.Length); }

        void Done(byte tok, int status, int cmd, long count) { B(tok); U16(status); U16(cmd); I64(count); }

        public void Done(bool inProc, long count, bool select)
        {
            bool cnt = count >= 0 && !session.NoCount;
            Done(inProc ? (byte)0xFF : (byte)0xFD, 0x01 | (cnt ? 0x10 : 0), select ? 0xC1 : 0xC3, cnt ? count : 0);
        }

        void Error(SqlErr e)
        {
            string msg = e.Message.Length > 2000 ? e.Message.Substring(0, 2000) : e.Message, srv = "127.0.0.1";
            B(0xAA); U16(4 + 1 + 1 + 2 + msg.Length * 2 + 1 + srv.Length * 2 + 1 + 4);
            I32(e.Num); B(1); B(e.Class);
            U16(msg.Length); var b = Encoding.Unicode.GetBytes(msg); o.Write(b, 0, b.Length);
            BStr(srv); B(0); I32(1);
        }

        public void Rows(List<Col> cols, List<object[]> rows)
        {
            B(0x81); U16(cols.Count);
            foreach (var c in cols) { I32(0); U16(0x0009); TypeOf(c); BStr(c.Name.Length > 128 ? c.Name.Substring(0, 128) : c.Name); }
            foreach (var row in rows)
            {
                B(0xD1);
                for (int k = 0; k < cols.Count; k++) Val(cols[k], row[k]);
            }
        }

        // Column types: 1/2/4/8 ints, b bit, f float, m money, d decimal, t datetime, S string, X binary
        static int IntSize(char ty) { return ty == '1' ? 1 : ty == '2' ? 2 : ty == '4' ? 4 : 8; }

        void TypeOf(Col c)
        {
            switch (c.Ty)
            {
                case '1': case '2': case '4': case '8': B(0x26); B((byte)IntSize(c.Ty)); break;
                case 'b': B(0x68); B(1); break;
                case 'f': B(0x6D); B(8); break;
                case 'm': B(0x6E); B(8); break;
                case 'd': B(0x6A); B(17); B(38); B((byte)c.Scale); break;
                case 't': B(0x6F); B(8); break;
                case 'X': B(0xA5); U16(c.Max ? 0xFFFF : 8000); break;
                default: B(0xE7); U16(c.Max ? 0xFFFF : 8000); o.Write(Collation, 0, 5); break;
            }
        }

        void Val(Col c, object v)
        {
            if (v is DBNull) v = null;
            byte[] raw = null;
            try
            {
                switch (c.Ty)
                {
                    case '1': raw = v == null ? null : new[] { Convert.ToByte(v) }; break;
                    case '2': raw = v == null ? null : BitConverter.GetBytes(Convert.ToInt16(v)); break;
                    case '4': raw = v == null ? null : BitConverter.GetBytes(Convert.ToInt32(v)); break;
                    case '8': raw = v == null ? null : BitConverter.GetBytes(Convert.ToInt64(v)); break;
                    case 'b': raw = v == null ? null : new[] { (byte)(Convert.ToBoolean(v is string ? (v.Equals("1") || ((string)v).Equals("true", StringComparison.OrdinalIgnoreCase)) : v) ? 1 : 0) }; break;
                    case 'f': raw = v == null ? null : BitConverter.GetBytes(Convert.ToDouble(v, CultureInfo.InvariantCulture)); break;
                    case 'm':
                        if (v == null) break;
                        long cents = (long)Math.Round(Convert.ToDecimal(v, CultureInfo.InvariantCulture) * 10000m);
                        raw = BitConverter.GetBytes((int)(cents >> 32)).Concat(BitConverter.GetBytes((uint)cents)).ToArray(); break;
                    case 'd':
                        if (v == null) break;
                        decimal dv = Math.Round(Convert.ToDecimal(v, CultureInfo.InvariantCulture), c.Scale);
                        for (int k = 0; k < c.Scale; k++) dv *= 10;
                        var bits = decimal.GetBits(Math.Truncate(dv));
                        raw = new[] { (byte)(dv < 0 ? 0 : 1) }.Concat(BitConverter.GetBytes(bits[0])).Concat(BitConverter.GetBytes(bits[1])).Concat(BitConverter.GetBytes(bits[2])).Concat(new byte[4]).ToArray(); break;
                    case 't':
                        var dt = ToDate(v);
                        if (dt == null) break;
                        var dd = dt.Value;
                        int days = (dd.Date - new DateTime(1900, 1, 1)).Days, ticks = (int)Math.Round(dd.TimeOfDay.TotalMilliseconds * 0.3);
                        raw = BitConverter.GetBytes(days).Concat(BitConverter.GetBytes(ticks)).ToArray(); break;
                    case 'X': raw = v == null ? null : v as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture)); break;
                    default: raw = v == null ? null : Encoding.Unicode.GetBytes(Text(v)); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) { raw = null; }
            if (c.Ty == 'S' || c.Ty == 'X')
            {
                if (!c.Max) { U16(raw == null ? 0xFFFF : raw.Length); if (raw != null) o.Write(raw, 0, raw.Length); return; }
                if (raw == null) { I64(-1); return; }
                I64(raw.Length);
                if (raw.Length > 0) { I32(raw.Length); o.Write(raw, 0, raw.Length); }
                I32(0);
                return;
            }
            if (raw == null) { B(0); return; }
            B((byte)raw.Length); o.Write(raw, 0, raw.Length);
        }

        static string Text(object v)
        {
            if (v is DateTime) return ((DateTime)v).ToString(TSql.DateFormat, CultureInfo.InvariantCulture);
            if (v is byte[]) return Encoding.UTF8.GetString((byte[])v);
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        static readonly string[] DateFormats = { "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF" };

        static DateTime? ToDate(object v)
        {
            if (v == null) return null;
            if (v is DateTime) return (DateTime)v;
            DateTime d;
            var s = TSql.DateLiteral(Convert.ToString(v, CultureInfo.InvariantCulture));
            if (DateTime.TryParseExact(s, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d;
            return null;
        }

        // The type a result column is sent as: its declared type, or what its values are.
        public static Col ColFor(string name, string decl, List<object[]> rows, int i)
        {
            var c = new Col { Name = name ?? "" };
            string d = (decl ?? "").ToLowerInvariant();
            int p = d.IndexOf('(');
            string b = (p >= 0 ? d.Substring(0, p) : d).Trim();
            if (p >= 0 && (b == "decimal" || b == "numeric")) { var a = d.Substring(p + 1).TrimEnd(')').Split(','); c.Scale = a.Length > 1 ? int.Parse(a[1].Trim()) : 0; }
            switch (b)
            {
                case "int": case "integer": c.Ty = '4'; break;
                case "bigint": c.Ty = '8'; break;
                case "smallint": c.Ty = '2'; break;
                case "tinyint": c.Ty = '1'; break;
                case "bit": c.Ty = 'b'; break;
                case "float": case "real": c.Ty = 'f'; break;
                case "money": case "smallmoney": c.Ty = 'm'; break;
                case "decimal": case "numeric": c.Ty = 'd'; break;
                case "datetime": case "smalldatetime": case "date": case "datetime2": c.Ty = 't'; break;
                case "image": case "varbinary": case "binary": case "timestamp": c.Ty = 'X'; break;
                case "": c.Ty = Infer(rows, i); break;
                default: c.Ty = 'S'; break;
            }
            if (c.Ty == 'S') c.Max = rows.Any(r => r[i] != null && Text(r[i]).Length > 4000);
            if (c.Ty == 'X') c.Max = rows.Any(r => r[i] != null && (r[i] as byte[] ?? new byte[0]).Length > 8000);
            return c;
        }

        static char Infer(List<object[]> rows, int i)
        {
            var vs = rows.Select(r => r[i]).Where(v => v != null).ToList();
            if (vs.Count == 0) return 'S';
            if (vs.All(v => v is long || v is int)) return vs.All(v => Convert.ToInt64(v) >= int.MinValue && Convert.ToInt64(v) <= int.MaxValue) ? '4' : '8';
            if (vs.All(v => v is double || v is long || v is int)) return 'f';
            if (vs.All(v => v is byte[])) return 'X';
            if (vs.All(v => v is DateTime || (v is string && ((string)v).Length == 23 && TSql.DateLiteral((string)v) == (string)v && ToDate(v) != null))) return 't';
            return 'S';
        }

        // an output parameter goes back as the type the client sent it as
        static Col ColFor(TypeInfo t, object v)
        {
            var c = new Col { Name = "", Scale = t.Scale };
            switch (t.Ty)
            {
                case 0x30: c.Ty = '1'; break;
                case 0x34: c.Ty = '2'; break;
                case 0x38: c.Ty = '4'; break;
                case 0x7F: c.Ty = '8'; break;
                case 0x26: c.Ty = t.Len == 1 ? '1' : t.Len == 2 ? '2' : t.Len == 4 ? '4' : '8'; break;
                case 0x32: case 0x68: c.Ty = 'b'; break;
                case 0x3B: case 0x3E: case 0x6D: c.Ty = 'f'; break;
                case 0x3C: case 0x7A: case 0x6E: c.Ty = 'm'; break;
                case 0x6A: case 0x6C: c.Ty = 'd'; break;
                case 0x3A: case 0x3D: case 0x6F: case 0x28: case 0x2A: case 0x2B: c.Ty = 't'; break;
                case 0xA5: case 0xAD: case 0x22: c.Ty = 'X'; break;
                default: c.Ty = 'S'; break;
            }
            c.Max = c.Ty == 'S' ? v != null && Text(v).Length > 4000 : c.Ty == 'X' && (v as byte[] ?? new byte[0]).Length > 8000;
            return c;
        }

        class TypeInfo { public byte Ty, Prec, Scale; public int Len; public bool Plp; }

        class Reader
        {
            public byte[] B; public int P;
            public byte U8() { return B[P++]; }
            public int U16() { P += 2; return BitConverter.ToUInt16(B, P - 2); }
            public int I32() { P += 4; return BitConverter.ToInt32(B, P - 4); }
            public string Str(int chars) { P += chars * 2; return Encoding.Unicode.GetString(B, P - chars * 2, chars * 2); }
            public byte[] Bytes(int n) { var d = new byte[n]; Buffer.BlockCopy(B, P, d, 0, n); P += n; return d; }

            public TypeInfo Type()
            {
                var t = new TypeInfo { Ty = U8() };
                switch (t.Ty)
                {
                    case 0x30: case 0x32: t.Len = 1; break;
                    case 0x34: t.Len = 2; break;
                    case 0x38: case 0x3A: case 0x3B: case 0x7A: t.Len = 4; break;
                    case 0x3C: case 0x3D: case 0x3E: case 0x7F: t.Len = 8; break;
                    case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: t.Len = U8(); break;
                    case 0x6A: case 0x6C: t.Len = U8(); t.Prec = U8(); t.Scale = U8(); break;
                    case 0x28: break;
                    case 0x29: case 0x2A: case 0x2B: t.Scale = U8(); break;
                    case 0xA5: case 0xAD: t.Len = U16(); t.Plp = t.Len == 0xFFFF; break;
                    case 0xA7: case 0xAF: case 0xE7: case 0xEF: t.Len = U16(); t.Plp = t.Len == 0xFFFF; P += 5; break;
                    case 0x22: t.Len = I32(); break;
                    case 0x23: case 0x63: t.Len = I32(); P += 5; break;
                    case 0xF1: t.Plp = true; if (U8() != 0) { Str(U8()); Str(U8()); Str(U16()); } break;
                    default: throw new SqlErr(8016, "The parameter type 0x" + t.Ty.ToString("X2") + " is not supported.");
                }
                return t;
            }

            public object Value(TypeInfo t)
            {
                byte[] d;
                if (t.Plp)
                {
                    long total = BitConverter.ToInt64(B, P); P += 8;
                    if (total == -1) return null;
                    var m = new MemoryStream();
                    for (int n; (n = I32()) != 0;) { m.Write(B, P, n); P += n; }
                    d = m.ToArray();
                }
                else
                {
                    int n;
                    switch (t.Ty)
                    {
                        case 0x30: case 0x32: case 0x34: case 0x38: case 0x3A: case 0x3B: case 0x7A: case 0x3C: case 0x3D: case 0x3E: case 0x7F: n = t.Len; break;
                        case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF: n = U16(); if (n == 0xFFFF) return null; break;
                        case 0x22: case 0x23: case 0x63: n = I32(); if (n == -1) return null; break;
                        default: n = U8(); if (n == 0) return null; break;
                    }
                    d = Bytes(n);
                }
                switch (t.Ty)
                {
                    case 0x30: case 0x34: case 0x38: case 0x7F: case 0x26:
                        return d.Length == 1 ? d[0] : d.Length == 2 ? BitConverter.ToInt16(d, 0) : d.Length == 4 ? BitConverter.ToInt32(d, 0) : (object)BitConverter.ToInt64(d, 0);
                    case 0x32: case 0x68: return d[0] != 0;
                    case 0x3B: case 0x3E: case 0x6D: return d.Length == 4 ? BitConverter.ToSingle(d, 0) : BitConverter.ToDouble(d, 0);
                    case 0x3C: case 0x7A: case 0x6E:
                        return d.Length == 4 ? BitConverter.ToInt32(d, 0) / 10000m : ((long)BitConverter.ToInt32(d, 0) << 32 | BitConverter.ToUInt32(d, 4)) / 10000m;
                    case 0x6A: case 0x6C:
                        return new decimal(BitConverter.ToInt32(d, 1), d.Length > 5 ? BitConverter.ToInt32(d, 5) : 0, d.Length > 9 ? BitConverter.ToInt32(d, 9) : 0, d[0] == 0, t.Scale);
                    case 0x3A: case 0x3D: case 0x6F:
                        if (d.Length == 4) return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(d, 0)).AddMinutes(BitConverter.ToUInt16(d, 2));
                        return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(d, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(d, 4) / 0.3));
                    case 0x28: case 0x2A: case 0x2B:
                        int tl = t.Ty == 0x28 ? 0 : d.Length - 3 - (t.Ty == 0x2B ? 2 : 0);
                        long units = 0;
                        for (int k = tl - 1; k >= 0; k--) units = units << 8 | d[k];
                        var date = new DateTime(1, 1, 1).AddDays(d[tl] | d[tl + 1] << 8 | d[tl + 2] << 16);
                        return date.AddTicks(units * (long)Math.Pow(10, 7 - t.Scale));
                    case 0x24: return new Guid(d).ToString();
                    case 0xA5: case 0xAD: case 0x22: return d;
                    case 0xA7: case 0xAF: case 0x23: return Ansi.GetString(d);
                    default:
                        var s = Encoding.Unicode.GetString(d);
                        return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
                }
            }
        }
    }
}
