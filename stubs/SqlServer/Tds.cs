// Stand-in for SQL Server (no SQL Server runs here): the TDS 7.4 side of one client connection.
// PRELOGIN (no encryption), LOGIN7, SQL batches, RPC (sp_executesql and procedures by name, with
// typed parameters), transaction-manager requests and attention; results, row counts and errors
// go back as TDS tokens. The statements themselves are run by Interpreter over the SQLite store.
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

class TdsConnection
{
    const int PacketSize = 4096;
    readonly NetworkStream net;
    readonly Session session;
    long tranId;

    public TdsConnection(TcpClient client, Store store)
    {
        net = client.GetStream();
        session = new Session(store);
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, status, data) = ReadMessage();
                if (type < 0) break;
                if ((status & 0x18) != 0 && session.InTran) session.Rollback();
                switch (type)
                {
                    // The prelogin reply offers no encryption, whereas SQL Server can negotiate
                    // TLS.
                    case 0x12: SendPreLoginAck(); break;
                    // The LOGIN7 contents are ignored and every login succeeds, while SQL Server
                    // checks the credentials and answers a failure with error 18456.
                    case 0x10: SendLoginAck(); break;
                    case 0x01: Batch(data); break;
                    case 0x03: Rpc(data); break;
                    case 0x0E: TransactionRequest(data); break;
                    case 0x06: var w = new TokenWriter(); w.Done(0x20, 0, 0); Send(w); break;
                    default: throw new InvalidDataException("TDS packet type " + type);
                }
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally
        {
            session.Dispose();
            net.Dispose();
        }
    }

    (int, int, byte[]) ReadMessage()
    {
        var body = new MemoryStream();
        int type = -1, status = 0, first = -1;
        while (true)
        {
            var header = new byte[8];
            if (!ReadFull(header)) return (-1, 0, null);
            type = header[0];
            if (first < 0) first = header[1];
            status = header[1];
            int len = (header[2] << 8) | header[3];
            var payload = new byte[len - 8];
            if (!ReadFull(payload)) return (-1, 0, null);
            body.Write(payload);
            if ((status & 1) != 0) return (type, first, body.ToArray());
        }
    }

    bool ReadFull(byte[] buf)
    {
        int off = 0;
        while (off < buf.Length)
        {
            int n = net.Read(buf, off, buf.Length - off);
            if (n <= 0) return false;
            off += n;
        }
        return true;
    }

    void Send(TokenWriter w) => SendRaw(w.ToArray());

    void SendRaw(byte[] data)
    {
        int off = 0, id = 1;
        do
        {
            int n = Math.Min(PacketSize - 8, data.Length - off);
            var packet = new byte[n + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(off + n >= data.Length ? 1 : 0);
            packet[2] = (byte)((n + 8) >> 8);
            packet[3] = (byte)(n + 8);
            packet[6] = (byte)id++;
            Array.Copy(data, off, packet, 8, n);
            net.Write(packet);
            off += n;
        } while (off < data.Length);
    }

    void SendPreLoginAck()
    {
        // VERSION 15.0.2000, ENCRYPTION NOT_SUP, INSTOPT, THREADID, MARS off.
        var opts = new (byte, byte[])[]
        {
            (0, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }),
            (3, new byte[4]), (4, new byte[] { 0 }),
        };
        var ms = new MemoryStream();
        int offset = opts.Length * 5 + 1;
        foreach (var (token, value) in opts)
        {
            ms.WriteByte(token);
            ms.WriteByte((byte)(offset >> 8)); ms.WriteByte((byte)offset);
            ms.WriteByte((byte)(value.Length >> 8)); ms.WriteByte((byte)value.Length);
            offset += value.Length;
        }
        ms.WriteByte(0xFF);
        foreach (var (_, value) in opts) ms.Write(value);
        SendRaw(ms.ToArray());
    }

    void SendLoginAck()
    {
        var w = new TokenWriter();
        // The current database is always reported as this fixed name, whatever the login asked
        // for.
        w.EnvChange(1, "KingCloudShop", "master");
        w.EnvChangeBytes(7, TokenWriter.Collation, Array.Empty<byte>());
        w.EnvChange(2, "us_english", "");
        w.EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
        w.LoginAck();
        w.Done(0, 0, 0);
        Send(w);
    }

    static int SkipAllHeaders(byte[] data) => BitConverter.ToInt32(data, 0);

    void Batch(byte[] data)
    {
        int start = SkipAllHeaders(data);
        string sql = Encoding.Unicode.GetString(data, start, data.Length - start);
        var w = new TokenWriter();
        try
        {
            session.RunBatch(sql, new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase), new ResultSink(w, false));
            w.Done(0, 0, 0);
        }
        catch (Exception e)
        {
            w.Error((e as SqlError)?.Number ?? 50000, e.Message);
            w.Done(0x02, 0, 0);
        }
        Send(w);
    }

    void Rpc(byte[] data)
    {
        var r = new TdsReader(data, SkipAllHeaders(data));
        var w = new TokenWriter();
        while (r.More)
        {
            int nameLen = r.UShort();
            // For procedures called by number, only number 10 maps to sp_executesql and every
            // other number becomes sp_unknown. SQL Server also serves sp_prepare, sp_execute,
            // sp_prepexec and the cursor procedures this way.
            string proc = nameLen == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "sp_unknown") : r.Chars(nameLen);
            r.UShort();
            var args = new List<(string name, Variable value, bool output)>();
            while (r.More && r.Peek() != 0x80 && r.Peek() != 0xFF)
            {
                string name = r.Chars(r.Byte());
                int flags = r.Byte();
                args.Add((name, r.TypedValue(), (flags & 1) != 0));
            }
            try
            {
                session.RunRpc(proc, args, new ResultSink(w, true));
                // The return status is always 0 and no RETURNVALUE tokens are written, so a
                // procedure's RETURN value and OUTPUT parameters never reach the client as they do
                // from SQL Server.
                w.ReturnStatus(0);
                w.Done(0, 0, 0, 0xFE);
            }
            catch (Exception e)
            {
                w.Error((e as SqlError)?.Number ?? 50000, e.Message);
                w.Done(0x02, 0, 0, 0xFE);
            }
            if (r.More) { r.Byte(); }
        }
        Send(w);
    }

    void TransactionRequest(byte[] data)
    {
        var r = new TdsReader(data, SkipAllHeaders(data));
        int request = r.UShort();
        var w = new TokenWriter();
        byte[] id = BitConverter.GetBytes(tranId);
        // Only begin, commit and rollback requests take effect; any other request, such as a
        // savepoint, just gets a DONE, and the isolation level and transaction name in the request
        // are not read.
        switch (request)
        {
            case 5:
                session.Begin();
                id = BitConverter.GetBytes(++tranId);
                w.EnvChangeBytes(8, id, Array.Empty<byte>());
                break;
            case 7:
                session.Commit();
                w.EnvChangeBytes(9, Array.Empty<byte>(), id);
                break;
            case 8:
                session.Rollback();
                w.EnvChangeBytes(10, Array.Empty<byte>(), id);
                break;
        }
        w.Done(0, 0, 0);
        Send(w);
    }
}

/// <summary>Reads the typed values of RPC parameters.</summary>
class TdsReader
{
    readonly byte[] d;
    int p;
    public TdsReader(byte[] data, int start) { d = data; p = start; }
    public bool More => p < d.Length;
    public int Peek() => d[p];
    public int Byte() => d[p++];
    public int UShort() { int v = BitConverter.ToUInt16(d, p); p += 2; return v; }
    public int Int() { int v = BitConverter.ToInt32(d, p); p += 4; return v; }
    public byte[] Bytes(int n) { var b = new byte[n]; Array.Copy(d, p, b, 0, n); p += n; return b; }
    public string Chars(int n) => Encoding.Unicode.GetString(Bytes(n * 2));

    byte[] Plp()
    {
        ulong total = BitConverter.ToUInt64(d, p); p += 8;
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (int n = Int(); n != 0; n = Int()) ms.Write(Bytes(n));
        return ms.ToArray();
    }

    static Encoding CodePage(byte[] collation)
    {
        int lcid = (collation[0] | (collation[1] << 8) | ((collation[2] & 0x0F) << 16));
        try { return Encoding.GetEncoding(new System.Globalization.CultureInfo(lcid).TextInfo.ANSICodePage); }
        catch { return Encoding.GetEncoding(936); }
    }

    public Variable TypedValue()
    {
        int type = Byte();
        switch (type)
        {
            case 0x30: return new Variable("tinyint", (long)Byte());
            case 0x32: return new Variable("bit", (long)Byte());
            case 0x34: return new Variable("smallint", (long)(short)UShort());
            case 0x38: return new Variable("int", (long)Int());
            case 0x7F: { long v = BitConverter.ToInt64(d, p); p += 8; return new Variable("bigint", v); }
            case 0x3E: { double v = BitConverter.ToDouble(d, p); p += 8; return new Variable("float", v); }
            case 0x3B: { double v = BitConverter.ToSingle(d, p); p += 4; return new Variable("real", v); }
            case 0x3D: return new Variable("datetime", DateTime1900(Bytes(8)));
            case 0x3C: return new Variable("money", Money(Bytes(8)));
            case 0x7A: return new Variable("money", Money(Bytes(4)));
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
            {
                Byte();
                int n = Byte();
                string name = type switch { 0x26 => n == 8 ? "bigint" : "int", 0x68 => "bit", 0x6D => "float", 0x6E => "money", 0x6F => "datetime", _ => "uniqueidentifier" };
                if (n == 0) return new Variable(name, null);
                var b = Bytes(n);
                object v = type switch
                {
                    0x26 => n switch { 1 => (long)b[0], 2 => (long)BitConverter.ToInt16(b), 4 => (long)BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) },
                    0x68 => (long)b[0],
                    0x6D => n == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b),
                    0x6E => Money(b),
                    0x6F => DateTime1900(b),
                    _ => new Guid(b).ToString(),
                };
                return new Variable(name, v);
            }
            case 0x6A: case 0x6C:
            {
                Byte();
                Byte();
                int scale = Byte();
                int n = Byte();
                if (n == 0) return new Variable("decimal", null);
                int sign = Byte();
                var mag = new System.Numerics.BigInteger(Bytes(n - 1), isUnsigned: true);
                decimal v = (decimal)mag / (decimal)Math.Pow(10, scale);
                // Decimal parameters become double, so values with more than about 15 significant
                // digits lose precision, while SQL Server keeps up to 38.
                return new Variable("decimal", (double)(sign == 0 ? -v : v));
            }
            case 0x28:
            {
                int n = Byte();
                if (n == 0) return new Variable("date", null);
                var b = Bytes(3);
                return new Variable("date", new DateTime(1, 1, 1).AddDays(b[0] | (b[1] << 8) | (b[2] << 16)).ToString("yyyy-MM-dd"));
            }
            case 0x2A:
            {
                int scale = Byte();
                int n = Byte();
                if (n == 0) return new Variable("datetime2", null);
                var b = Bytes(n);
                long time = 0;
                for (int i = n - 4; i >= 0; i--) time = (time << 8) | b[i];
                int days = b[n - 3] | (b[n - 2] << 8) | (b[n - 1] << 16);
                var dt = new DateTime(1, 1, 1).AddDays(days).AddTicks(time * (long)Math.Pow(10, 7 - scale));
                // The value is kept to milliseconds as text, whereas SQL Server keeps datetime2 to
                // 100 nanoseconds.
                return new Variable("datetime2", dt.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            }
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD:
            {
                int max = UShort();
                bool chars = type != 0xA5 && type != 0xAD;
                byte[] collation = chars ? Bytes(5) : null;
                byte[] b;
                if (max == 0xFFFF) b = Plp();
                else { int n = UShort(); b = n == 0xFFFF ? null : Bytes(n); }
                string name = type switch { 0xA7 => "varchar", 0xAF => "char", 0xE7 => "nvarchar", 0xEF => "nchar", _ => "varbinary" };
                if (b == null) return new Variable(name, null);
                if (!chars) return new Variable(name, b);
                return new Variable(name, type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(b) : CodePage(collation).GetString(b));
            }
            case 0x23: case 0x63: case 0x22:
            {
                Int();
                byte[] collation = type == 0x22 ? null : Bytes(5);
                int n = Int();
                string name = type == 0x23 ? "text" : type == 0x63 ? "ntext" : "image";
                if (n == -1) return new Variable(name, null);
                var b = Bytes(n);
                if (type == 0x22) return new Variable(name, b);
                return new Variable(name, type == 0x63 ? Encoding.Unicode.GetString(b) : CodePage(collation).GetString(b));
            }
            // Types not handled above, such as time, datetimeoffset, xml and table-valued
            // parameters, are refused, though SQL Server accepts them.
            default: throw new SqlError(8016, "The stand-in does not read parameters of TDS type 0x" + type.ToString("X2"));
        }
    }

    static string DateTime1900(byte[] b)
    {
        int days = BitConverter.ToInt32(b, 0);
        uint ticks = BitConverter.ToUInt32(b, 4);
        return new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(ticks * 10 / 3.0).ToString("yyyy-MM-dd HH:mm:ss.fff");
    }

    static double Money(byte[] b)
    {
        long v = b.Length == 4 ? BitConverter.ToInt32(b) : ((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4);
        return v / 10000.0;
    }
}

/// <summary>Builds the token stream of one response.</summary>
class TokenWriter
{
    // Chinese_PRC_CI_AS: LCID 0x0804 (code page 936), case-insensitive.
    public static readonly byte[] Collation = { 0x04, 0x08, 0xD0, 0x00, 0x00 };
    readonly MemoryStream ms = new MemoryStream();

    public byte[] ToArray() => ms.ToArray();
    void B(int v) => ms.WriteByte((byte)v);
    void U16(int v) { B(v); B(v >> 8); }
    void I32(int v) => ms.Write(BitConverter.GetBytes(v));
    void I64(long v) => ms.Write(BitConverter.GetBytes(v));
    void BVarChar(string s) { B(s.Length); ms.Write(Encoding.Unicode.GetBytes(s)); }

    public void EnvChange(int type, string newValue, string oldValue)
    {
        B(0xE3);
        U16(3 + 2 * (newValue.Length + oldValue.Length));
        B(type); BVarChar(newValue); BVarChar(oldValue);
    }

    public void EnvChangeBytes(int type, byte[] newValue, byte[] oldValue)
    {
        B(0xE3);
        U16(3 + newValue.Length + oldValue.Length);
        B(type); B(newValue.Length); ms.Write(newValue); B(oldValue.Length); ms.Write(oldValue);
    }

    public void LoginAck()
    {
        const string prog = "Microsoft SQL Server";
        B(0xAD);
        U16(1 + 4 + 1 + 2 * prog.Length + 4);
        B(1);
        B(0x74); B(0x00); B(0x00); B(0x04);
        BVarChar(prog);
        B(15); B(0); B(0x07); B(0xD0);
    }

    public void Done(int status, int curCmd, long count, int token = 0xFD)
    {
        B(token); U16(status); U16(curCmd); I64(count);
    }

    public void ReturnStatus(int value) { B(0x79); I32(value); }

    public void Error(int number, string message)
    {
        const string server = "standin";
        B(0xAA);
        U16(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * server.Length + 1 + 4);
        I32(number); B(1); B(16);
        U16(message.Length); ms.Write(Encoding.Unicode.GetBytes(message));
        BVarChar(server);
        B(0);
        I32(1);
    }

    public void ColMetadata(List<Column> cols)
    {
        B(0x81);
        U16(cols.Count);
        foreach (var c in cols)
        {
            I32(0);
            U16(0x0009);
            switch (c.Type)
            {
                case ColType.Int: B(0x26); B(4); break;
                case ColType.BigInt: B(0x26); B(8); break;
                case ColType.Bit: B(0x68); B(1); break;
                case ColType.Float: B(0x6D); B(8); break;
                // Decimal columns are always described as decimal(38, scale), whatever precision
                // they were declared with.
                case ColType.Decimal: B(0x6A); B(17); B(38); B(c.Scale); break;
                case ColType.DateTime: B(0x6F); B(8); break;
                case ColType.Binary: B(0xA5); U16(0xFFFF); break;
                // Columns of any other ColType are described as nvarchar(max) rather than as the
                // type SQL Server would report for them.
                default: B(0xE7); U16(0xFFFF); ms.Write(Collation); break;
            }
            string name = c.Name.Length > 128 ? c.Name.Substring(0, 128) : c.Name;
            BVarChar(name);
        }
    }

    public void Row(List<Column> cols, object[] values)
    {
        B(0xD1);
        for (int i = 0; i < cols.Count; i++)
        {
            object v = values[i];
            var c = cols[i];
            if (v == null)
            {
                if (c.Type == ColType.NVarChar || c.Type == ColType.Binary) I64(-1);
                else B(0);
                continue;
            }
            switch (c.Type)
            {
                case ColType.Int: B(4); I32((int)(long)v); break;
                case ColType.BigInt: B(8); I64((long)v); break;
                case ColType.Bit: B(1); B((long)v != 0 ? 1 : 0); break;
                case ColType.Float: B(8); ms.Write(BitConverter.GetBytes((double)v)); break;
                case ColType.Decimal:
                {
                    decimal m = (decimal)v;
                    var scaled = new System.Numerics.BigInteger(Math.Round(Math.Abs(m) * (decimal)Math.Pow(10, c.Scale)));
                    var bytes = new byte[16];
                    scaled.TryWriteBytes(bytes, out _, isUnsigned: true);
                    B(17); B(m < 0 ? 0 : 1); ms.Write(bytes);
                    break;
                }
                case ColType.DateTime:
                {
                    var dt = (DateTime)v;
                    B(8);
                    I32((dt.Date - new DateTime(1900, 1, 1)).Days);
                    I32((int)Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3));
                    break;
                }
                default:
                {
                    byte[] b = v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
                    I64(b.Length);
                    if (b.Length > 0) { I32(b.Length); ms.Write(b); }
                    I32(0);
                    break;
                }
            }
        }
    }
}

/// <summary>Writes what the interpreter produces: result sets, row counts.</summary>
class ResultSink
{
    readonly TokenWriter w;
    readonly bool inProc;
    public ResultSink(TokenWriter writer, bool rpc) { w = writer; inProc = rpc; }

    public void ResultSet(List<Column> cols, List<object[]> rows)
    {
        w.ColMetadata(cols);
        foreach (var row in rows) w.Row(cols, row);
        w.Done(0x11, 0xC1, rows.Count, inProc ? 0xFF : 0xFD);
    }

    public void RowCount(long count) => w.Done(0x11, 0xC3, count, inProc ? 0xFF : 0xFD);
}
