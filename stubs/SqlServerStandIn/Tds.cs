// Part of the SQL Server STAND-IN (see Program.cs): TDS packets, the TLS wrapping inside PRELOGIN
// packets, and the encoding of the tokens and data types the project uses.
using System.Buffers.Binary;
using System.Globalization;
using System.Text;

namespace SqlServerStandIn;

public static class PacketType
{
    public const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, TransactionManager = 0x0E, Login7 = 0x10, PreLogin = 0x12;
}

/// <summary>
/// Reads and writes whole TDS messages (one or more packets) on a stream.
/// </summary>
public sealed class TdsStream
{
    public Stream Inner;
    public int PacketSize = 4096;

    public TdsStream(Stream inner) => Inner = inner;

    /// <summary>Reads one message; returns null at end of stream. reset is set by RESETCONNECTION.</summary>
    public byte[] ReadMessage(out byte type, out bool reset)
    {
        type = 0;
        reset = false;
        var data = new MemoryStream();
        var header = new byte[8];
        while (true)
        {
            if (!ReadExactly(header, 8))
                return null;
            type = header[0];
            reset |= (header[1] & 0x08) != 0;
            int length = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2));
            var payload = new byte[length - 8];
            if (!ReadExactly(payload, payload.Length))
                return null;
            data.Write(payload);
            if ((header[1] & 0x01) != 0)
                return data.ToArray();
        }
    }

    private bool ReadExactly(byte[] buffer, int count)
    {
        int read = 0;
        while (read < count)
        {
            int n = Inner.Read(buffer, read, count - read);
            if (n == 0)
                return false;
            read += n;
        }
        return true;
    }

    public void WriteMessage(byte type, ReadOnlySpan<byte> data)
    {
        int max = PacketSize - 8;
        byte packetId = 1;
        int offset = 0;
        do
        {
            int len = Math.Min(max, data.Length - offset);
            var packet = new byte[len + 8];
            packet[0] = type;
            packet[1] = (byte)(offset + len >= data.Length ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)(len + 8));
            // The SPID bytes 4 and 5 stay zero in this stub, while SQL Server puts the session's
            // process id in the header of each packet it sends.
            packet[6] = packetId++;
            data.Slice(offset, len).CopyTo(packet.AsSpan(8));
            Inner.Write(packet);
            offset += len;
        } while (offset < data.Length);
        Inner.Flush();
    }
}

/// <summary>
/// Carries the TLS handshake inside PRELOGIN packets, as the client expects; after the handshake
/// the TLS records pass through unwrapped.
/// </summary>
public sealed class PreLoginTlsStream : Stream
{
    private readonly Stream _socket;
    private byte[] _pending = Array.Empty<byte>();
    private int _pendingPos;
    public bool HandshakeDone;

    public PreLoginTlsStream(Stream socket) => _socket = socket;

    public override int Read(byte[] buffer, int offset, int count)
    {
        if (HandshakeDone)
            return _socket.Read(buffer, offset, count);
        if (_pendingPos >= _pending.Length)
        {
            var header = new byte[8];
            if (!Fill(header))
                return 0;
            _pending = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            _pendingPos = 0;
            if (!Fill(_pending))
                return 0;
        }
        int n = Math.Min(count, _pending.Length - _pendingPos);
        Array.Copy(_pending, _pendingPos, buffer, offset, n);
        _pendingPos += n;
        return n;
    }

    private bool Fill(byte[] buffer)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            int n = _socket.Read(buffer, read, buffer.Length - read);
            if (n == 0)
                return false;
            read += n;
        }
        return true;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        if (HandshakeDone)
        {
            _socket.Write(buffer, offset, count);
            return;
        }
        new TdsStream(_socket).WriteMessage(PacketType.PreLogin, buffer.AsSpan(offset, count));
    }

    public override void Flush() => _socket.Flush();
    public override bool CanRead => true;
    public override bool CanSeek => false;
    public override bool CanWrite => true;
    public override long Length => throw new NotSupportedException();
    public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
}

/// <summary>
/// TDS data types this stand-in reads and writes; Type is the TDS type byte, Length the fixed or
/// maximum length as the TYPE_INFO carries it.
/// </summary>
public sealed class TdsType
{
    public const byte IntN = 0x26, BitN = 0x68, FltN = 0x6D, NVarChar = 0xE7, BigVarChar = 0xA7, DateTime2N = 0x2A, DateTimeN = 0x6F,
        Guid = 0x24, DecimalN = 0x6A, NumericN = 0x6C, BigVarBinary = 0xA5, Int1 = 0x30, Int2 = 0x34, Int4 = 0x38, Int8 = 0x7F, Bit = 0x32,
        Float8 = 0x3E, DateN = 0x28, MoneyN = 0x6E;

    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public byte Type;
    public int Length;
    public byte Precision, Scale;

    public static TdsType Int(int length) => new() { Type = IntN, Length = length };
    public static readonly TdsType Bool = new() { Type = BitN, Length = 1 };
    public static readonly TdsType Float = new() { Type = FltN, Length = 8 };
    public static readonly TdsType Text = new() { Type = NVarChar, Length = 0xFFFF };
    public static readonly TdsType DateTime2 = new() { Type = DateTime2N, Scale = 7 };
    public static readonly TdsType UniqueIdentifier = new() { Type = Guid, Length = 16 };

    private bool IsPlp => (Type == NVarChar || Type == BigVarChar || Type == BigVarBinary) && Length == 0xFFFF;

    public static TdsType Read(TdsReader r)
    {
        var t = new TdsType { Type = r.Byte() };
        switch (t.Type)
        {
            case IntN: case BitN: case FltN: case Guid: case DateTimeN: case MoneyN:
                t.Length = r.Byte();
                break;
            case NVarChar: case BigVarChar:
                t.Length = r.UShort();
                // The five collation bytes are skipped unread in this stub, so a varchar value is
                // later decoded as Latin-1 whatever collation the client sent, while SQL Server
                // decodes it by that collation's code page.
                r.Skip(5);
                break;
            case BigVarBinary:
                t.Length = r.UShort();
                break;
            case DateTime2N:
                t.Scale = r.Byte();
                break;
            case DecimalN: case NumericN:
                t.Length = r.Byte();
                t.Precision = r.Byte();
                t.Scale = r.Byte();
                break;
            case Int1: t.Length = 1; break;
            case Int2: t.Length = 2; break;
            case Int4: t.Length = 4; break;
            case Int8: t.Length = 8; break;
            case Bit: t.Length = 1; break;
            case Float8: t.Length = 8; break;
            case DateN: break;
            // Types outside these cases, such as nchar, char or xml, fail with error 8016 in this
            // stub, while SQL Server accepts them as parameters.
            default:
                throw new TSqlError(8016, $"Stand-in: TDS type 0x{t.Type:X2} is not supported.");
        }
        return t;
    }

    public void Write(TdsWriter w)
    {
        w.Byte(Type);
        switch (Type)
        {
            case IntN: case BitN: case FltN: case Guid: case DateTimeN: case MoneyN:
                w.Byte((byte)Length);
                break;
            case NVarChar: case BigVarChar:
                w.UShort((ushort)Length);
                w.Bytes(Collation);
                break;
            case BigVarBinary:
                w.UShort((ushort)Length);
                break;
            case DateTime2N:
                w.Byte(Scale);
                break;
            case DecimalN: case NumericN:
                w.Byte((byte)Length); w.Byte(Precision); w.Byte(Scale);
                break;
        }
    }

    /// <summary>Reads a value as this stand-in keeps values: long, double, string, byte[] or null.</summary>
    public object ReadValue(TdsReader r)
    {
        switch (Type)
        {
            case Int1: return (long)r.Byte();
            case Int2: return (long)r.Short();
            case Int4: return (long)r.Int();
            case Int8: return r.Long();
            case Bit: return (long)r.Byte();
            case Float8: return r.Double();
            case IntN: case BitN:
            {
                int len = r.Byte();
                return len switch { 0 => null, 1 => (long)r.Byte(), 2 => (long)r.Short(), 4 => (long)r.Int(), _ => r.Long() };
            }
            case FltN:
            {
                int len = r.Byte();
                return len switch { 0 => null, 4 => (double)r.Float(), _ => r.Double() };
            }
            // Money here, and decimal and numeric below, come back as double in this stub, so
            // digits past double precision are lost, while SQL Server keeps such values exact.
            case MoneyN:
            {
                int len = r.Byte();
                if (len == 0) return null;
                long v = len == 4 ? r.Int() : ((long)r.Int() << 32) | (uint)r.Int();
                return v / 10000.0;
            }
            case Guid:
                return r.Byte() == 0 ? null : new System.Guid(r.Bytes(16)).ToString("D");
            case DateTime2N:
            {
                int len = r.Byte();
                if (len == 0) return null;
                var bytes = r.Bytes(len);
                long time = 0;
                for (int i = len - 4; i >= 0; i--) time = (time << 8) | bytes[i];
                int days = bytes[len - 3] | bytes[len - 2] << 8 | bytes[len - 1] << 16;
                for (int s = Scale; s < 7; s++) time *= 10;
                return Values.FormatDateTime(new DateTime(days * TimeSpan.TicksPerDay + time));
            }
            case DateN:
            {
                if (r.Byte() == 0) return null;
                var b = r.Bytes(3);
                return Values.FormatDateTime(new DateTime((b[0] | b[1] << 8 | b[2] << 16) * TimeSpan.TicksPerDay));
            }
            case DateTimeN:
            {
                int len = r.Byte();
                if (len == 0) return null;
                var dt = len == 8
                    ? new DateTime(1900, 1, 1).AddDays(r.Int()).AddTicks((long)Math.Round(r.UInt() * (TimeSpan.TicksPerSecond / 300.0)))
                    : new DateTime(1900, 1, 1).AddDays(r.UShort()).AddMinutes(r.UShort());
                return Values.FormatDateTime(dt);
            }
            case DecimalN: case NumericN:
            {
                int len = r.Byte();
                if (len == 0) return null;
                bool positive = r.Byte() == 1;
                var mag = r.Bytes(len - 1);
                var value = (decimal)new System.Numerics.BigInteger(mag, isUnsigned: true) / (decimal)Math.Pow(10, Scale);
                return (double)(positive ? value : -value);
            }
            case NVarChar: case BigVarChar: case BigVarBinary:
            {
                byte[] raw;
                if (IsPlp)
                {
                    raw = r.Plp();
                }
                else
                {
                    int len = r.UShort();
                    raw = len == 0xFFFF ? null : r.Bytes(len);
                }
                if (raw == null) return null;
                if (Type == BigVarBinary) return raw;
                return Type == NVarChar ? Encoding.Unicode.GetString(raw) : Encoding.Latin1.GetString(raw);
            }
        }
        throw new TSqlError(8016, $"Stand-in: TDS type 0x{Type:X2} is not supported.");
    }

    public void WriteValue(TdsWriter w, object value)
    {
        switch (Type)
        {
            case IntN:
                if (value == null) { w.Byte(0); return; }
                long l = Values.ToLong(value);
                w.Byte((byte)Length);
                if (Length == 1) w.Byte((byte)l); else if (Length == 2) w.Short((short)l); else if (Length == 4) w.Int((int)l); else w.Long(l);
                return;
            case BitN:
                if (value == null) { w.Byte(0); return; }
                w.Byte(1); w.Byte((byte)(Values.ToLong(value) != 0 ? 1 : 0));
                return;
            case FltN:
                if (value == null) { w.Byte(0); return; }
                if (Length == 4) { w.Byte(4); w.Float((float)Values.ToDouble(value)); } else { w.Byte(8); w.Double(Values.ToDouble(value)); }
                return;
            case Guid:
                if (value == null) { w.Byte(0); return; }
                w.Byte(16); w.Bytes(System.Guid.Parse(value.ToString()).ToByteArray());
                return;
            case DateTime2N:
            {
                if (value == null) { w.Byte(0); return; }
                var dt = Values.ParseDateTime(value);
                long time = dt.TimeOfDay.Ticks;
                for (int s = Scale; s < 7; s++) time /= 10;
                int timeLen = Scale <= 2 ? 3 : Scale <= 4 ? 4 : 5;
                w.Byte((byte)(timeLen + 3));
                for (int i = 0; i < timeLen; i++) w.Byte((byte)(time >> (8 * i)));
                int days = (int)(dt.Ticks / TimeSpan.TicksPerDay);
                w.Byte((byte)days); w.Byte((byte)(days >> 8)); w.Byte((byte)(days >> 16));
                return;
            }
            case DateTimeN:
            {
                if (value == null) { w.Byte(0); return; }
                var dt = Values.ParseDateTime(value);
                w.Byte(8);
                w.Int((int)(dt.Date - new DateTime(1900, 1, 1)).TotalDays);
                w.Int((int)Math.Round(dt.TimeOfDay.Ticks / (TimeSpan.TicksPerSecond / 300.0)));
                return;
            }
            case DecimalN: case NumericN:
            {
                if (value == null) { w.Byte(0); return; }
                // Decimal output passes through double in this stub, so values with more
                // significant digits than a double holds lose some, unlike SQL Server's exact
                // decimal.
                var d = Math.Round((decimal)Values.ToDouble(value), Scale);
                var mag = new System.Numerics.BigInteger(Math.Abs(d) * (decimal)Math.Pow(10, Scale)).ToByteArray(isUnsigned: true);
                int len = Length - 1;
                w.Byte((byte)Length); w.Byte((byte)(d >= 0 ? 1 : 0));
                for (int i = 0; i < len; i++) w.Byte(i < mag.Length ? mag[i] : (byte)0);
                return;
            }
            case NVarChar: case BigVarChar: case BigVarBinary:
            {
                byte[] raw = value == null ? null
                    : Type == BigVarBinary ? (value as byte[] ?? Encoding.Unicode.GetBytes(value.ToString()))
                    : Type == NVarChar ? Encoding.Unicode.GetBytes(Values.ToText(value)) : Encoding.Latin1.GetBytes(Values.ToText(value));
                if (IsPlp)
                {
                    if (raw == null) { w.Long(-1); return; }
                    w.Long(raw.Length);
                    if (raw.Length > 0) { w.Int(raw.Length); w.Bytes(raw); }
                    w.Int(0);
                }
                else
                {
                    if (raw == null) { w.UShort(0xFFFF); return; }
                    w.UShort((ushort)raw.Length); w.Bytes(raw);
                }
                return;
            }
        }
        throw new TSqlError(8016, $"Stand-in: TDS type 0x{Type:X2} is not supported.");
    }
}

public sealed class TdsReader
{
    private readonly byte[] _data;
    public int Pos;

    public TdsReader(byte[] data, int pos = 0) { _data = data; Pos = pos; }

    public bool End => Pos >= _data.Length;
    public byte Byte() => _data[Pos++];
    public short Short() { var v = BinaryPrimitives.ReadInt16LittleEndian(_data.AsSpan(Pos)); Pos += 2; return v; }
    public ushort UShort() { var v = BinaryPrimitives.ReadUInt16LittleEndian(_data.AsSpan(Pos)); Pos += 2; return v; }
    public int Int() { var v = BinaryPrimitives.ReadInt32LittleEndian(_data.AsSpan(Pos)); Pos += 4; return v; }
    public uint UInt() { var v = BinaryPrimitives.ReadUInt32LittleEndian(_data.AsSpan(Pos)); Pos += 4; return v; }
    public long Long() { var v = BinaryPrimitives.ReadInt64LittleEndian(_data.AsSpan(Pos)); Pos += 8; return v; }
    public float Float() { var v = BinaryPrimitives.ReadSingleLittleEndian(_data.AsSpan(Pos)); Pos += 4; return v; }
    public double Double() { var v = BinaryPrimitives.ReadDoubleLittleEndian(_data.AsSpan(Pos)); Pos += 8; return v; }
    public byte[] Bytes(int n) { var v = _data.AsSpan(Pos, n).ToArray(); Pos += n; return v; }
    public void Skip(int n) => Pos += n;
    public string BVarChar() => Encoding.Unicode.GetString(Bytes(Byte() * 2));
    public string UsVarChar() => Encoding.Unicode.GetString(Bytes(UShort() * 2));

    public byte[] Plp()
    {
        long total = Long();
        if (total == -1) return null;
        var ms = new MemoryStream();
        while (true)
        {
            int len = Int();
            if (len == 0) return ms.ToArray();
            ms.Write(_data, Pos, len);
            Pos += len;
        }
    }
}

public sealed class TdsWriter
{
    private readonly MemoryStream _ms = new();

    public int Length => (int)_ms.Length;
    public byte[] ToArray() => _ms.ToArray();
    public void Byte(byte v) => _ms.WriteByte(v);
    public void Bytes(byte[] v) => _ms.Write(v);
    public void Short(short v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteInt16LittleEndian(b, v); _ms.Write(b); }
    public void UShort(ushort v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, v); _ms.Write(b); }
    public void Int(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); _ms.Write(b); }
    public void Long(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); _ms.Write(b); }
    public void Float(float v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteSingleLittleEndian(b, v); _ms.Write(b); }
    public void Double(double v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteDoubleLittleEndian(b, v); _ms.Write(b); }
    public void BVarChar(string s) { s ??= ""; Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { s ??= ""; UShort((ushort)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    // --- tokens ---
    /// <summary>curCmd 0xC1 marks a SELECT, whose count the client does not take as rows affected.</summary>
    public void Done(byte token, ushort status, long? count, ushort curCmd = 0)
    {
        Byte(token);
        UShort((ushort)(status | (count.HasValue ? 0x10 : 0)));
        UShort(curCmd);
        Long(count ?? 0);
    }

    public void Error(TSqlError e, bool info = false)
    {
        var body = new TdsWriter();
        // State and line number are always 1 and the server name is fixed in this stub, whereas
        // SQL Server reports its own name and the line of the batch that failed.
        body.Int(e.Number); body.Byte(1); body.Byte(info ? (byte)0 : e.Severity);
        body.UsVarChar(e.Message); body.BVarChar("standin"); body.BVarChar(""); body.Int(1);
        Byte(info ? (byte)0xAB : (byte)0xAA);
        UShort((ushort)body.Length);
        Bytes(body.ToArray());
    }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        var body = new TdsWriter();
        body.Byte(type); body.BVarChar(newValue); body.BVarChar(oldValue);
        Byte(0xE3); UShort((ushort)body.Length); Bytes(body.ToArray());
    }

    public void ColMetadata(IReadOnlyList<(string Name, TdsType Type)> columns)
    {
        Byte(0x81);
        UShort((ushort)columns.Count);
        foreach (var (name, type) in columns)
        {
            Int(0); UShort(0x0009); // nullable, updatable unknown
            type.Write(this);
            // An expression without an alias has no name in SQL Server; SQLite names it by its text.
            BVarChar(name.Length > 128 ? "" : name);
        }
    }
}

/// <summary>
/// How values are kept inside the stand-in: long, double, string (dates as
/// "yyyy-MM-dd HH:mm:ss.fffffff", GUIDs in "D" form), byte[] or null.
/// </summary>
public static class Values
{
    public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fffffff";

    public static string FormatDateTime(DateTime dt) => dt.ToString(DateFormat, CultureInfo.InvariantCulture);

    public static DateTime ParseDateTime(object v) => v is DateTime dt ? dt
        : DateTime.Parse(v.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

    public static bool LooksLikeDateTime(string s) => s.Length == 27 && s[4] == '-' && s[10] == ' ' && s[19] == '.'
        && DateTime.TryParseExact(s, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out _);

    public static long ToLong(object v) => v switch
    {
        long l => l, int i => i, bool b => b ? 1 : 0, double d => (long)d, string s => long.Parse(s, CultureInfo.InvariantCulture),
        _ => Convert.ToInt64(v, CultureInfo.InvariantCulture)
    };

    public static double ToDouble(object v) => v is string s ? double.Parse(s, CultureInfo.InvariantCulture) : Convert.ToDouble(v, CultureInfo.InvariantCulture);

    public static string ToText(object v) => v switch
    {
        double d => d.ToString("R", CultureInfo.InvariantCulture),
        byte[] b => Convert.ToHexString(b),
        _ => Convert.ToString(v, CultureInfo.InvariantCulture)
    };

    /// <summary>Normalizes a value read from SQLite or a .NET value for storage.</summary>
    public static object Normalize(object v) => v switch
    {
        null or DBNull => null,
        int i => (long)i,
        bool b => b ? 1L : 0L,
        float f => (double)f,
        decimal m => (double)m,
        DateTime dt => FormatDateTime(dt),
        Guid g => g.ToString("D"),
        _ => v
    };
}
