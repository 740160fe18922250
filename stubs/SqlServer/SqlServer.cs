// SqlServer.exe: a plain stand-in for Microsoft SQL Server (the database engine is not rebuilt).
// It speaks enough TDS 7.4 for the System.Data.SqlClient of Mono: pre-login (encryption not supported),
// login (any user and password), SQL batches, RPCs (stored procedures, sp_executesql; each RPC of a batched request), transactions
// and bulk loads (SqlBulkCopy). Every answer comes from the data file; nothing is kept or computed.
//
// Start:  mono bin/SqlServer.exe <port> [<data.json> [<log file>]]     (port 0: a free port, printed)
// Connection string: Data Source=127.0.0.1,<port>;Initial Catalog=<db>;User ID=sa;Password=x
//
// Log: one line per request: the batch text; or the procedure name and its parameters
// (`usp_X @a=1, @b='x', @c=NULL OUTPUT`); `BULK <table>: <n> rows (v, ...) ...` (the values of each row); BEGIN/COMMIT/ROLLBACK TRANSACTION.
// Without a log file the lines go to standard output.
//
// Data file (JSON, read anew for each request; a missing section or entry answers an empty DONE):
// { "procedures": { "<name>": <answer> },        exact procedure name (case and [ ] ignored); a key of the name
//                                                followed by its parameters as the log writes them answers that
//                                                call alone and is tried first
//   "statements": { "<text>": <answer> },        the first key found in the batch text or in the
//                                                statement of sp_executesql (or sp_prepexec, procid 13, as a
//                                                prepared SqlCommand sends it) followed by its parameters
//                                                as the log writes them, e.g. "@Name='x'" (case ignored)
//   "tables": { "<name>": ["<column> <type>", ...] } }   columns of a SqlBulkCopy destination table,
//                                                named as DestinationTableName gives it ([ ] ignored; a name
//                                                ending in * stands for the names it starts, e.g. "#Tmp_*")
// <answer> = { "results": [ { "columns": ["<name> <type>", ...], "rows": [[v, ...], ...] }, ... ],
//              "output": { "@name": v }, "return": n, "rows_affected": n, "error": "message" }
// all members optional (output names with or without @); "error" answers a SQL error (number 50000) instead. A column with no name is
// written as its type alone ("int"). Types: tinyint smallint int bigint bit real float datetime
// (date, datetime2, smalldatetime are sent as datetime) uniqueidentifier decimal(p,s) numeric(p,s)
// nvarchar(n|max) nchar(n) varchar(n|max) char(n) varbinary(n|max) binary(n) (binary values in base64;
// text, ntext, xml, image are sent as varchar(max), nvarchar(max), nvarchar(max), varbinary(max)).
// A result set may add "table": "<name>", "keys": ["<column>", ...]: in browse mode (a batch with
// SET NO_BROWSETABLE ON or FOR BROWSE, as SqlClient sends for KeyInfo) its base table and key columns
// go with it (TABNAME, COLINFO), which DbCommandBuilder needs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

static class SqlServer
{
    static string dataFile, logFile;
    public static long Transactions;

    static int Main(string[] args)
    {
        if (args.Length < 1) { Console.Error.WriteLine("usage: SqlServer.exe <port> [<data.json> [<log file>]]"); return 1; }
        dataFile = args.Length > 1 ? Path.GetFullPath(args[1]) : null;
        logFile = args.Length > 2 ? Path.GetFullPath(args[2]) : null;
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("SqlServer stand-in listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Connection(client).Serve()) { IsBackground = true }.Start();
        }
    }

    public static void Log(string line)
    {
        line = Regex.Replace(line, @"\s*[\r\n]+\s*", " ").Trim();
        lock (typeof(SqlServer))
            if (logFile == null) Console.WriteLine(line); else File.AppendAllText(logFile, line + "\n");
    }

    static string Unbracket(string name) => name.Replace("[", "").Replace("]", "").Trim();

    /// <summary>The entry of a data file section: by exact name, or the first key found in the text.</summary>
    public static JToken Find(string section, string key, bool exact)
    {
        if (dataFile == null || key == null) return null;
        var sec = JObject.Parse(File.ReadAllText(dataFile))[section] as JObject;
        foreach (var p in sec?.Properties() ?? Enumerable.Empty<JProperty>())
            if (exact ? string.Equals(Unbracket(p.Name), Unbracket(key), StringComparison.OrdinalIgnoreCase)
                        || p.Name.EndsWith("*") && Unbracket(key).StartsWith(p.Name.TrimEnd('*'), StringComparison.OrdinalIgnoreCase)
                      : key.IndexOf(p.Name, StringComparison.OrdinalIgnoreCase) >= 0)
                return p.Value;
        return null;
    }

    public static List<(string Name, Ty Type)> Columns(JToken columns) =>
        (columns ?? new JArray()).Select(c => ((string)c).Trim()).Select(c => c.LastIndexOf(' ') is int i && i > 0
            ? (c.Substring(0, i).Trim(), Ty.Parse(c.Substring(i + 1))) : ("", Ty.Parse(c))).ToList();

    public static string Format(object v) =>
        v == null ? "NULL" : v is string s ? "'" + s + "'" : v is bool b ? (b ? "1" : "0")
        : v is byte[] d ? "0x" + BitConverter.ToString(d).Replace("-", "")
        : v is DateTime t ? t.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)
        : Convert.ToString(v, CultureInfo.InvariantCulture);
}

/// <summary>A TDS type (TYPE_INFO): reads and writes its values.</summary>
class Ty
{
    public byte T; public int Len; public byte Prec, Scale; public byte[] Coll;
    static readonly byte[] Latin1General = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly Dictionary<byte, int> Fixed = new Dictionary<byte, int>
        { [0x1F] = 0, [0x30] = 1, [0x32] = 1, [0x34] = 2, [0x38] = 4, [0x3A] = 4, [0x3B] = 4, [0x3C] = 8, [0x3D] = 8, [0x3E] = 8, [0x7A] = 4, [0x7F] = 8 };
    static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
    bool ByteLen => T == 0x24 || T == 0x26 || T == 0x68 || T == 0x6D || T == 0x6E || T == 0x6F || T == 0x6A || T == 0x6C || (T >= 0x28 && T <= 0x2B);
    bool UShortLen => T == 0xA5 || T == 0xA7 || T == 0xAD || T == 0xAF || T == 0xE7 || T == 0xEF;
    bool Unicode => T == 0xE7 || T == 0xEF || T == 0x63 || T == 0xF1;
    bool Ansi => T == 0xA7 || T == 0xAF || T == 0x23;
    bool Plp => UShortLen && Len == 0xFFFF || T == 0xF1;
    /// <summary>Types this stand-in can write a value of.</summary>
    public bool Writable => UShortLen || new byte[] { 0x24, 0x26, 0x68, 0x6D, 0x6F, 0x6A, 0x6C }.Contains(T);

    public static Ty Parse(string name)
    {
        var m = Regex.Match(name.Trim().ToLowerInvariant(), @"^(\w+)(?:\((max|\d+)(?:,\s*(\d+))?\))?$");
        if (!m.Success) throw new FormatException("unknown column type: " + name);
        string a = m.Groups[2].Value;
        int size = a == "" ? 0 : a == "max" ? -1 : int.Parse(a);
        switch (m.Groups[1].Value)
        {
            case "tinyint": return new Ty { T = 0x26, Len = 1 };
            case "smallint": return new Ty { T = 0x26, Len = 2 };
            case "int": return new Ty { T = 0x26, Len = 4 };
            case "bigint": return new Ty { T = 0x26, Len = 8 };
            case "bit": return new Ty { T = 0x68, Len = 1 };
            case "real": return new Ty { T = 0x6D, Len = 4 };
            case "float": return new Ty { T = 0x6D, Len = 8 };
            case "datetime": case "smalldatetime": case "date": case "datetime2": return new Ty { T = 0x6F, Len = 8 };
            case "uniqueidentifier": return new Ty { T = 0x24, Len = 16 };
            case "decimal": case "numeric":
                return new Ty { T = 0x6A, Len = 17, Prec = (byte)(size > 0 ? size : 18), Scale = byte.Parse("0" + m.Groups[3].Value) };
            case "nvarchar": return Var(0xE7, size, 2);
            case "ntext": case "xml": return Var(0xE7, -1, 2);
            case "nchar": return Var(0xEF, size, 2);
            case "varchar": return Var(0xA7, size, 1);
            case "text": return Var(0xA7, -1, 1);
            case "char": return Var(0xAF, size, 1);
            case "varbinary": return Var(0xA5, size, 1);
            case "image": return Var(0xA5, -1, 1);
            case "binary": return Var(0xAD, size, 1);
        }
        throw new FormatException("unknown column type: " + name);
    }

    static Ty Var(byte t, int size, int unit) => new Ty
    {
        T = t, Len = size < 0 ? 0xFFFF : (size == 0 ? 8000 / unit : size) * unit,
        Coll = t == 0xA5 || t == 0xAD ? null : Latin1General,
    };

    public static Ty Read(Reader r)
    {
        var t = new Ty { T = r.U8() };
        if (Fixed.TryGetValue(t.T, out var n)) t.Len = n;
        else if (t.T == 0x6A || t.T == 0x6C) { t.Len = r.U8(); t.Prec = r.U8(); t.Scale = r.U8(); }
        else if (t.T == 0x28) t.Len = 3;
        else if (t.T >= 0x29 && t.T <= 0x2B) t.Scale = r.U8();
        else if (t.ByteLen) t.Len = r.U8();
        else if (t.UShortLen) { t.Len = r.U16(); if (!(t.T == 0xA5 || t.T == 0xAD)) t.Coll = r.Bytes(5); }
        else if (t.T == 0x22 || t.T == 0x23 || t.T == 0x63 || t.T == 0x62) { t.Len = r.I32(); if (t.T == 0x23 || t.T == 0x63) t.Coll = r.Bytes(5); }
        else if (t.T == 0xF1) { if (r.U8() == 1) { r.BVar(); r.BVar(); r.UsVar(); } }
        else throw new NotSupportedException("TDS type 0x" + t.T.ToString("X2"));
        return t;
    }

    public object ReadValue(Reader r)
    {
        byte[] d;
        if (Fixed.ContainsKey(T)) d = r.Bytes(Len);
        else if (ByteLen) { int n = r.U8(); if (n == 0) return null; d = r.Bytes(n); }
        else if (Plp)
        {
            if (r.U64() == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            for (int n; (n = r.I32()) != 0;) ms.Write(r.Bytes(n), 0, n);
            d = ms.ToArray();
        }
        else if (UShortLen) { int n = r.U16(); if (n == 0xFFFF) return null; d = r.Bytes(n); }
        else { int n = r.I32(); if (n < 0) return null; d = r.Bytes(n); }
        return T == 0x1F ? null : Decode(d);
    }

    object Decode(byte[] d)
    {
        var day0 = new DateTime(1900, 1, 1);
        switch (T)
        {
            case 0x30: case 0x34: case 0x38: case 0x7F: case 0x26:
                return d.Length == 1 ? d[0] : d.Length == 2 ? BitConverter.ToInt16(d, 0) : d.Length == 4 ? BitConverter.ToInt32(d, 0) : BitConverter.ToInt64(d, 0);
            case 0x32: case 0x68: return d[0] != 0;
            case 0x3B: case 0x3E: case 0x6D: return d.Length == 4 ? BitConverter.ToSingle(d, 0) : BitConverter.ToDouble(d, 0);
            case 0x3A: case 0x3D: case 0x6F:
                return d.Length == 4 ? day0.AddDays(BitConverter.ToUInt16(d, 0)).AddMinutes(BitConverter.ToUInt16(d, 2))
                    : day0.AddDays(BitConverter.ToInt32(d, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(d, 4) / 0.3));
            case 0x3C: case 0x7A: case 0x6E:
                return (d.Length == 4 ? BitConverter.ToInt32(d, 0) : (long)BitConverter.ToInt32(d, 0) << 32 | BitConverter.ToUInt32(d, 4)) / 10000m;
            case 0x24: return new Guid(d);
            case 0x6A: case 0x6C:
                var m = new byte[12];
                Array.Copy(d, 1, m, 0, Math.Min(12, d.Length - 1));
                return new decimal(BitConverter.ToInt32(m, 0), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), d[0] == 0, Scale);
            case 0x28: return new DateTime(1, 1, 1).AddDays(d[0] | d[1] << 8 | d[2] << 16);
            case 0x2A:
                long units = 0;
                for (int i = d.Length - 4; i >= 0; i--) units = units << 8 | d[i];
                int x = d.Length - 3;
                return new DateTime(1, 1, 1).AddDays(d[x] | d[x + 1] << 8 | d[x + 2] << 16).AddTicks(units * (long)Math.Pow(10, 7 - Scale));
        }
        return Unicode ? Encoding.Unicode.GetString(d).TrimStart('\uFEFF') : Ansi ? Latin1.GetString(d) : (object)d;
    }

    public void WriteInfo(BinaryWriter w)
    {
        w.Write(T);
        if (T == 0x6A || T == 0x6C) { w.Write((byte)Len); w.Write(Prec); w.Write(Scale); }
        else if (UShortLen) { w.Write((ushort)Len); if (Coll != null) w.Write(Coll); }
        else w.Write((byte)Len);
    }

    public void WriteValue(BinaryWriter w, JToken v)
    {
        bool isNull = v == null || v.Type == JTokenType.Null;
        if (Plp || UShortLen)
        {
            var s = isNull ? null : Unicode ? Encoding.Unicode.GetBytes((string)v) : Ansi ? Latin1.GetBytes((string)v) : Convert.FromBase64String((string)v);
            if (!Plp) { w.Write((ushort)(s?.Length ?? 0xFFFF)); if (s != null) w.Write(s); return; }
            w.Write(s == null ? ulong.MaxValue : (ulong)s.Length);
            if (s == null) return;
            if (s.Length > 0) { w.Write(s.Length); w.Write(s); }
            w.Write(0);
            return;
        }
        if (isNull) { w.Write((byte)0); return; }
        byte[] b;
        switch (T)
        {
            case 0x26: b = BitConverter.GetBytes((long)v).Take(Len).ToArray(); break;
            case 0x68: b = new[] { (byte)(Convert.ToBoolean(((JValue)v).Value) ? 1 : 0) }; break;
            case 0x6D: b = Len == 4 ? BitConverter.GetBytes((float)v) : BitConverter.GetBytes((double)v); break;
            case 0x6F:
                var t = (DateTime)v;
                var days = (t.Date - new DateTime(1900, 1, 1)).Days;
                b = Len == 4 ? BitConverter.GetBytes((ushort)days).Concat(BitConverter.GetBytes((ushort)t.TimeOfDay.TotalMinutes)).ToArray()
                    : BitConverter.GetBytes(days).Concat(BitConverter.GetBytes((int)Math.Round(t.TimeOfDay.TotalMilliseconds * 0.3))).ToArray();
                break;
            case 0x24: b = Guid.Parse((string)v).ToByteArray(); break;
            default: // decimal, numeric
                decimal m = (decimal)v, scaled = Math.Abs(m);
                for (int i = 0; i < Scale; i++) scaled *= 10;
                var bits = decimal.GetBits(decimal.Truncate(scaled));
                b = new byte[Len];
                b[0] = (byte)(m >= 0 ? 1 : 0);
                Array.Copy(bits.Take(3).SelectMany(BitConverter.GetBytes).ToArray(), 0, b, 1, Math.Min(12, Len - 1));
                break;
        }
        w.Write((byte)b.Length);
        w.Write(b);
    }
}

class Reader
{
    readonly byte[] b; public int P;
    public Reader(byte[] b) { this.b = b; }
    public bool End => P >= b.Length;
    public byte Peek => b[P];
    public byte U8() => b[P++];
    public int U16() { P += 2; return BitConverter.ToUInt16(b, P - 2); }
    public int I32() { P += 4; return BitConverter.ToInt32(b, P - 4); }
    public ulong U64() { P += 8; return BitConverter.ToUInt64(b, P - 8); }
    public byte[] Bytes(int n) { var d = new byte[n]; Buffer.BlockCopy(b, P, d, 0, n); P += n; return d; }
    public string Str(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
    public string BVar() => Str(U8());
    public string UsVar() => Str(U16());
    public string Rest() => Str((b.Length - P) / 2);
    public void SkipAllHeaders() => P += BitConverter.ToInt32(b, P);
}

/// <summary>One client connection: reads its messages and answers each.</summary>
class Connection
{
    readonly TcpClient client; Stream s;
    int packetSize = 4096; byte packetId; string bulkTable; bool browse;
    const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF, More = 1, Error = 2, Count = 0x10;
    public Connection(TcpClient c) { client = c; }

    public void Serve()
    {
        using (client)
            try
            {
                s = client.GetStream();
                while (true)
                {
                    var msg = ReadMessage(out var type);
                    if (msg == null) return;
                    Send(w => Answer(type, msg, w));
                }
            }
            catch (Exception e) { Console.Error.WriteLine("connection ended: " + e.Message); }
    }

    byte[] ReadMessage(out byte type)
    {
        var ms = new MemoryStream(); type = 0;
        for (var h = new byte[8]; ;)
        {
            if (!Fill(h)) return null;
            type = h[0];
            var body = new byte[(h[2] << 8 | h[3]) - 8];
            if (!Fill(body)) return null;
            ms.Write(body, 0, body.Length);
            if ((h[1] & 1) != 0) return ms.ToArray();
        }
    }

    bool Fill(byte[] buf)
    {
        for (int got = 0, n; got < buf.Length; got += n)
            if ((n = s.Read(buf, got, buf.Length - got)) == 0) return false;
        return true;
    }

    void Send(Action<BinaryWriter> write)
    {
        var ms = new MemoryStream();
        write(new BinaryWriter(ms, Encoding.Unicode));
        var data = ms.ToArray();
        for (int at = 0, n; at < data.Length; at += n)
        {
            n = Math.Min(packetSize - 8, data.Length - at);
            var h = new byte[] { 4, (byte)(at + n >= data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 51, ++packetId, 0 };
            s.Write(h, 0, 8); s.Write(data, at, n);
        }
        s.Flush();
    }

    void Answer(byte type, byte[] msg, BinaryWriter w)
    {
        var r = new Reader(msg);
        switch (type)
        {
            case 18: // PRELOGIN: version 15.0, encryption not supported, no instance, no MARS
                w.Write(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 15, 0, 7, 0xD0, 0, 0, 2, 0, 0 });
                break;
            case 16: // LOGIN7
                packetSize = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(msg, 8)));
                string Field(int at) => Encoding.Unicode.GetString(msg, BitConverter.ToUInt16(msg, at), BitConverter.ToUInt16(msg, at + 2) * 2);
                var db = Field(68);
                SqlServer.Log("login " + Field(40) + " database=" + db);
                Token(w, 0xAD, b => { b.Write((byte)1); b.Write(new byte[] { 0x74, 0, 0, 4 }); BVar(b, "SqlServer stand-in"); b.Write(new byte[] { 15, 0, 7, 0xD0 }); });
                Env(w, 1, db == "" ? "master" : db, "");
                Env(w, 4, packetSize.ToString(), "");
                Token(w, 0xE3, b => { b.Write((byte)7); b.Write((byte)5); b.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); b.Write((byte)0); });
                DoneToken(w, Done, 0, 0);
                break;
            case 1: // SQL batch
                r.SkipAllHeaders();
                var text = r.Rest();
                SqlServer.Log(text);
                browse = Regex.IsMatch(text, @"NO_BROWSETABLE ON|FOR BROWSE", RegexOptions.IgnoreCase);
                var meta = Regex.Match(text, @"SET FMTONLY ON select \* from (.+?) SET FMTONLY OFF", RegexOptions.IgnoreCase);
                var insert = Regex.Match(text, @"^\s*insert bulk (.+?) \(", RegexOptions.IgnoreCase);
                if (meta.Success) BulkMetadata(w, meta.Groups[1].Value.Replace("[", "").Replace("]", ""));
                else if (insert.Success) { bulkTable = insert.Groups[1].Value; DoneToken(w, Done, 0, 0); }
                else Reply(w, SqlServer.Find("statements", text, false), null);
                break;
            case 3: // RPC: one or more, each after a batch separator (0x80, 0xFF) or no-exec flag (0xFE)
                browse = false; r.SkipAllHeaders();
                for (Rpc(r, w); !r.End; Rpc(r, w)) r.U8();
                break;
            case 7: // BULK_LOAD: COLMETADATA, ROWs, DONE
                var cols = new List<Ty>(); int rows = 0; var values = new List<string>();
                for (byte tok; (tok = r.U8()) != Done;)
                    if (tok == 0x81)
                        for (int n = r.U16(), i = 0; i < n && n != 0xFFFF; i++) { r.I32(); r.U16(); cols.Add(Ty.Read(r)); r.BVar(); }
                    else if (tok == 0xD1) { values.Add(" (" + string.Join(", ", cols.Select(c => SqlServer.Format(c.ReadValue(r)))) + ")"); rows++; }
                    else throw new NotSupportedException("bulk token 0x" + tok.ToString("X2"));
                SqlServer.Log("BULK " + bulkTable + ": " + rows + " rows" + string.Concat(values));
                DoneToken(w, Done, Count, rows);
                break;
            case 14: // transaction manager request
                r.SkipAllHeaders();
                int req = r.U16();
                byte env = (byte)(req == 5 ? 8 : req == 7 ? 9 : req == 8 ? 10 : 0);
                SqlServer.Log(env == 8 ? "BEGIN TRANSACTION" : env == 9 ? "COMMIT TRANSACTION" : env == 10 ? "ROLLBACK TRANSACTION" : "transaction request " + req);
                var id = BitConverter.GetBytes(env == 8 ? Interlocked.Increment(ref SqlServer.Transactions) : SqlServer.Transactions);
                if (env != 0)
                    Token(w, 0xE3, b => { b.Write(env); if (env == 8) { b.Write((byte)8); b.Write(id); b.Write((byte)0); } else { b.Write((byte)0); b.Write((byte)8); b.Write(id); } });
                DoneToken(w, Done, 0, 0);
                break;
            case 6: DoneToken(w, Done, 0x20, 0); break; // attention
            default: throw new NotSupportedException("TDS message type " + type);
        }
    }

    void Rpc(Reader r, BinaryWriter w)
    {
        int len = r.U16();
        int procId = len == 0xFFFF ? r.U16() : 0;
        string name = len != 0xFFFF ? r.Str(len) : procId == 10 ? "sp_executesql" : "procid " + procId;
        r.U16(); // option flags
        var ps = new List<(string Name, byte Status, Ty Type, object Value)>();
        while (!r.End && r.Peek != 0x80 && r.Peek != 0xFF && r.Peek != 0xFE)
        {
            var pn = r.BVar(); var st = r.U8(); var t = Ty.Read(r);
            ps.Add((pn, st, t, t.ReadValue(r)));
        }
        string args = string.Join(", ", ps.Select(p => (p.Name == "" ? "" : p.Name + "=") + SqlServer.Format(p.Value) + ((p.Status & 1) != 0 ? " OUTPUT" : "")));
        SqlServer.Log(name + " " + args);
        Reply(w, name == "sp_executesql" || procId == 13 ? SqlServer.Find("statements", ps.Count == 0 ? null : ps[0].Value + " " + args, false)
            : SqlServer.Find("procedures", name + " " + args, true) ?? SqlServer.Find("procedures", name, true), ps);
    }

    /// <summary>Answers a batch (ps null) or an RPC with what the data file lists for it.</summary>
    void Reply(BinaryWriter w, JToken e, List<(string Name, byte Status, Ty Type, object Value)> ps)
    {
        if (e == null) { DoneToken(w, Done, 0, 0); return; }
        if (e["error"] != null)
        {
            Token(w, 0xAA, b => { b.Write(50000); b.Write((byte)1); b.Write((byte)16); UsVar(b, (string)e["error"]); BVar(b, ""); BVar(b, ""); b.Write(1); });
            DoneToken(w, Done, Error, 0);
            return;
        }
        foreach (var rs in e["results"] ?? new JArray())
            Result(w, SqlServer.Columns(rs["columns"]), rs["rows"] ?? new JArray(), ps != null ? DoneInProc : Done, More, browse ? rs : null);
        if (ps != null)
        {
            w.Write((byte)0x79); w.Write((int?)e["return"] ?? 0);
            var outputs = e["output"] as JObject;
            for (int i = 0; i < ps.Count; i++)
            {
                var v = outputs?.Properties().FirstOrDefault(o => string.Equals(o.Name.TrimStart('@'), ps[i].Name.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
                if ((ps[i].Status & 1) == 0 || v == null) continue;
                var t = ps[i].Type.Writable ? ps[i].Type : Ty.Parse("nvarchar");
                w.Write((byte)0xAC); w.Write((ushort)i); BVar(w, ps[i].Name); w.Write((byte)1); w.Write(0); w.Write((ushort)0);
                t.WriteInfo(w); t.WriteValue(w, v.Value);
            }
        }
        var affected = (long?)e["rows_affected"];
        DoneToken(w, ps != null ? DoneProc : Done, affected != null ? Count : (ushort)0, affected ?? 0);
    }

    void Result(BinaryWriter w, List<(string Name, Ty Type)> cols, JToken rows, byte done, ushort status, JToken browseInfo = null)
    {
        w.Write((byte)0x81); w.Write((ushort)cols.Count);
        foreach (var c in cols) { w.Write(0); w.Write((ushort)0x09); c.Type.WriteInfo(w); BVar(w, c.Name); }
        if (browseInfo?["table"] != null) // browse mode: TABNAME (one one-part name), COLINFO (table 1, KEY flag 0x08)
        {
            Token(w, 0xA4, b => { b.Write((byte)1); UsVar(b, (string)browseInfo["table"]); });
            var keys = (browseInfo["keys"] ?? new JArray()).Select(k => (string)k).ToList();
            Token(w, 0xA5, b => { for (int i = 0; i < cols.Count; i++) b.Write(new byte[] { (byte)(i + 1), 1, (byte)(keys.Contains(cols[i].Name) ? 8 : 0) }); });
        }
        foreach (var row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < cols.Count; i++) cols[i].Type.WriteValue(w, row[i]);
        }
        DoneToken(w, done, (ushort)(status | Count), rows.Count(), 0xC1);
    }

    /// <summary>SqlBulkCopy's metadata query: @@trancount, the table's columns, their collations (none given).</summary>
    void BulkMetadata(BinaryWriter w, string table)
    {
        var cols = SqlServer.Find("tables", table, true);
        if (cols == null) { Reply(w, new JObject { ["error"] = "Invalid object name '" + table + "'." }, null); return; }
        var columns = SqlServer.Columns(cols);
        Result(w, SqlServer.Columns(new JArray("int")), new JArray((object)new JArray(0)), Done, More);
        Result(w, columns, new JArray(), Done, More);
        Result(w, SqlServer.Columns(new JArray("colid int", "name nvarchar(128)", "tds_collation varbinary(5)", "collation nvarchar(128)")),
            new JArray(columns.Select((c, i) => new JArray(i + 1, c.Name, null, null))), Done, 0);
    }

    static void DoneToken(BinaryWriter w, byte token, ushort status, long count, ushort cmd = 0)
    {
        w.Write(token); w.Write(status); w.Write(cmd); w.Write(count);
    }

    static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
    {
        var ms = new MemoryStream();
        body(new BinaryWriter(ms));
        w.Write(token); w.Write((ushort)ms.Length); w.Write(ms.ToArray());
    }

    static void Env(BinaryWriter w, byte type, string now, string old) => Token(w, 0xE3, b => { b.Write(type); BVar(b, now); BVar(b, old); });
    static void BVar(BinaryWriter w, string v) { w.Write((byte)v.Length); w.Write(Encoding.Unicode.GetBytes(v)); }
    static void UsVar(BinaryWriter w, string v) { w.Write((ushort)v.Length); w.Write(Encoding.Unicode.GetBytes(v)); }
}
