// Stand-in for SQL Server (DorneDex): the TDS 7.4 side. Packets, tokens and data types as the
// public MS-TDS specification describes them, enough for System.Data.SqlClient; the work itself
// is handed to MariaDB (see Session.cs).
using System.Buffers.Binary;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>Reads the payload of one TDS message (all packets joined).</summary>
sealed class TdsReader(byte[] data)
{
    public readonly byte[] Data = data;
    public int Pos;
    public bool More => Pos < Data.Length;
    public byte U8() => Data[Pos++];
    public byte Peek() => Data[Pos];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(Data.AsSpan(Pos)); Pos += 2; return v; }
    public uint U32() { var v = BinaryPrimitives.ReadUInt32LittleEndian(Data.AsSpan(Pos)); Pos += 4; return v; }
    public ulong U64() { var v = BinaryPrimitives.ReadUInt64LittleEndian(Data.AsSpan(Pos)); Pos += 8; return v; }
    public byte[] Bytes(int n) { var b = Data.AsSpan(Pos, n).ToArray(); Pos += n; return b; }
    public string Str(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
    public string BVarChar() => Str(U8());
    public string UsVarChar() => Str(U16());

    /// <summary>PLP: 8-byte total length (all ones = NULL), then chunks, a zero-length chunk ends it.</summary>
    public byte[] Plp()
    {
        if (U64() == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (uint n; (n = U32()) != 0;) ms.Write(Data, (Pos += (int)n) - (int)n, (int)n);
        return ms.ToArray();
    }
}

/// <summary>Builds a response message and sends it as type-4 packets of the negotiated size.</summary>
sealed class TdsWriter(Stream net)
{
    readonly MemoryStream ms = new();
    public int PacketSize = 4096;
    byte packetId = 1;
    public long Length => ms.Length;

    public void U8(byte v) => ms.WriteByte(v);
    public void U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); ms.Write(b); }
    public void U32(uint v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(b, v); ms.Write(b); }
    public void I32(int v) => U32((uint)v);
    public void U64(ulong v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteUInt64LittleEndian(b, v); ms.Write(b); }
    public void Bytes(ReadOnlySpan<byte> b) => ms.Write(b);
    public void BVarChar(string s) { s ??= ""; if (s.Length > 255) s = s[..255]; U8((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { s ??= ""; if (s.Length > 32000) s = s[..32000]; U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    /// <summary>Sends whole packets; with final, also the rest, the last packet marked end-of-message.</summary>
    public async Task FlushAsync(bool final)
    {
        int max = PacketSize - 8, len = (int)ms.Length, off = 0;
        var buf = ms.GetBuffer();
        while (len - off > max || (final && (off < len || len == 0)))
        {
            int n = Math.Min(max, len - off);
            bool last = final && off + n == len;
            var pkt = new byte[n + 8];
            pkt[0] = 4; pkt[1] = (byte)(last ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(pkt.AsSpan(2), (ushort)(n + 8));
            // The SPID bytes 4 and 5 and the window byte stay zero; SQL Server puts the session's
            // id in the SPID field of the packets it sends.
            pkt[6] = packetId++;
            Array.Copy(buf, off, pkt, 8, n);
            await net.WriteAsync(pkt);
            off += n;
            if (last) break;
        }
        var rest = buf.AsSpan(off, len - off).ToArray();
        ms.SetLength(0); ms.Write(rest);
        if (final) packetId = 1;
    }

    // ---- tokens ----
    public const ushort DoneMore = 1, DoneError = 2, DoneCount = 0x10, DoneAttn = 0x20;
    public const byte TokDone = 0xFD, TokDoneProc = 0xFE, TokDoneInProc = 0xFF;

    public void Done(byte token, ushort status, ushort curCmd, long rows)
    { U8(token); U16(status); U16(curCmd); U64((ulong)Math.Max(rows, 0)); }

    public void Error(int number, byte state, byte cls, string msg, string proc, int line, bool info = false)
    {
        var body = new TdsWriter(Stream.Null);
        body.I32(number); body.U8(state); body.U8(cls); body.UsVarChar(msg);
        body.BVarChar(Session.ServerName); body.BVarChar(proc); body.I32(line);
        U8(info ? (byte)0xAB : (byte)0xAA); U16((int)body.Length); Bytes(body.ms.ToArray());
    }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        var n = Encoding.Unicode.GetBytes(newValue); var o = Encoding.Unicode.GetBytes(oldValue);
        U8(0xE3); U16(3 + n.Length + o.Length); U8(type);
        U8((byte)newValue.Length); Bytes(n); U8((byte)oldValue.Length); Bytes(o);
    }

    public void ColMetadata(IReadOnlyList<(string Name, TdsType Type)> cols)
    {
        U8(0x81); U16(cols.Count);
        foreach (var (name, type) in cols)
        {
            // Every column goes with user type 0 and the nullable flag alone, whatever MariaDB
            // reports, while SQL Server sends each column's real nullability and other flags.
            U32(0); U16(0x0001 /* nullable */); type.WriteInfo(this);
            BVarChar(name.Length > 128 ? name[..128] : name);
        }
    }

    public void ReturnValue(int ordinal, string name, TdsType type, object value)
    {
        U8(0xAC); U16(ordinal); BVarChar(name); U8(1 /* output parameter */);
        U32(0); U16(0x0001); type.WriteInfo(this); type.WriteValue(this, value);
    }
}

/// <summary>A TDS TYPE_INFO: reads parameter values, writes column/return values.</summary>
sealed class TdsType
{
    public const byte Null = 0x1F, Int1 = 0x30, Bit = 0x32, Int2 = 0x34, Int4 = 0x38, DateTim4 = 0x3A, Flt4 = 0x3B,
        Money = 0x3C, DateTime = 0x3D, Flt8 = 0x3E, Money4 = 0x7A, Int8 = 0x7F,
        Guid = 0x24, IntN = 0x26, Decimal = 0x37, Numeric = 0x3F, BitN = 0x68, DecimalN = 0x6A, NumericN = 0x6C,
        FltN = 0x6D, MoneyN = 0x6E, DateTimN = 0x6F, DateN = 0x28, TimeN = 0x29, DateTime2N = 0x2A, DateTimeOffsetN = 0x2B,
        Char = 0x2F, VarChar = 0x27, Binary = 0x2D, VarBinary = 0x25,
        BigVarBin = 0xA5, BigVarChr = 0xA7, BigBinary = 0xAD, BigChar = 0xAF, NVarChar = 0xE7, NChar = 0xEF,
        Xml = 0xF1, Text = 0x23, Image = 0x22, NText = 0x63, Variant = 0x62;

    /// <summary>SQL_Latin1_General_CP1_CI_AS.</summary>
    public static readonly byte[] DefaultCollation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    static readonly System.DateTime Base1900 = new(1900, 1, 1), MinDateTime = new(1753, 1, 1);

    public byte Id;
    public int Len;           // max length in bytes (0xFFFF = max, PLP) or the fixed size
    public byte Prec, Scale;
    public byte[] Collation;

    public static TdsType Of(byte id, int len = 0, byte prec = 0, byte scale = 0) =>
        new() { Id = id, Len = len, Prec = prec, Scale = scale, Collation = DefaultCollation };
    public static TdsType NVarCharOf(long chars) => Of(NVarChar, chars > 0 && chars <= 4000 ? (int)chars * 2 : 0xFFFF);
    public static TdsType DecimalOf(int prec, int scale)
    {
        prec = Math.Clamp(prec, 1, 38); scale = Math.Clamp(scale, 0, prec);
        return Of(DecimalN, prec <= 9 ? 5 : prec <= 19 ? 9 : prec <= 28 ? 13 : 17, (byte)prec, (byte)scale);
    }

    static int FixedLen(byte id) => id switch
    {
        Null => 0, Int1 or Bit => 1, Int2 => 2, Int4 or DateTim4 or Flt4 or Money4 => 4,
        Money or DateTime or Flt8 or Int8 => 8, _ => -1,
    };
    bool ShortLen => Id is BigVarBin or BigVarChr or BigBinary or BigChar or NVarChar or NChar;
    bool LongLen => Id is Text or NText or Image or Variant;
    bool IsPlp => Id == Xml || (ShortLen && Len == 0xFFFF);
    static int TimeLen(int scale) => scale <= 2 ? 3 : scale <= 4 ? 4 : 5;

    public static TdsType Read(TdsReader r)
    {
        var t = new TdsType { Id = r.U8() };
        int fixedLen = FixedLen(t.Id);
        if (fixedLen >= 0) { t.Len = fixedLen; return t; }
        switch (t.Id)
        {
            case Guid or IntN or BitN or FltN or MoneyN or DateTimN or Char or VarChar or Binary or VarBinary:
                t.Len = r.U8(); break;
            case Decimal or Numeric or DecimalN or NumericN:
                t.Len = r.U8(); t.Prec = r.U8(); t.Scale = r.U8(); break;
            case DateN: t.Len = 3; break;
            case TimeN or DateTime2N or DateTimeOffsetN: t.Scale = r.U8(); break;
            case BigVarBin or BigBinary: t.Len = r.U16(); break;
            case BigVarChr or BigChar or NVarChar or NChar: t.Len = r.U16(); t.Collation = r.Bytes(5); break;
            case Text or NText: t.Len = (int)r.U32(); t.Collation = r.Bytes(5); break;
            case Image or Variant: t.Len = (int)r.U32(); break;
            case Xml: if (r.U8() != 0) { r.BVarChar(); r.BVarChar(); r.UsVarChar(); } break;
            // TDS types outside this list, such as table-valued or CLR user-defined parameters,
            // make the whole request fail here, though SQL Server accepts them.
            default: throw new NotSupportedException($"TDS data type 0x{t.Id:X2} is not supported by the stand-in");
        }
        return t;
    }

    /// <summary>Reads one value of this type (RPC parameter data) as a .NET value, null for NULL.</summary>
    public object ReadValue(TdsReader r)
    {
        byte[] raw;
        int fixedLen = FixedLen(Id);
        if (fixedLen >= 0) raw = fixedLen == 0 ? null : r.Bytes(fixedLen);
        else if (IsPlp) raw = r.Plp();
        else if (ShortLen) { int n = r.U16(); raw = n == 0xFFFF ? null : r.Bytes(n); }
        else if (LongLen) { uint n = r.U32(); raw = n == uint.MaxValue || (Id == Variant && n == 0) ? null : r.Bytes((int)n); }
        else { int n = r.U8(); raw = n == 0 ? null : r.Bytes(n); }
        return raw == null ? null : Decode(raw);
    }

    object Decode(byte[] b)
    {
        var s = b.AsSpan();
        switch (Id)
        {
            case Int1 or Int2 or Int4 or Int8 or IntN:
                return b.Length switch { 1 => (int)b[0], 2 => (int)BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) };
            case Bit or BitN: return b[0] != 0;
            case Flt4 or Flt8 or FltN: return b.Length == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
            case Money or Money4 or MoneyN:
                return (b.Length == 4 ? BitConverter.ToInt32(b) : ((long)BitConverter.ToInt32(b) << 32) | BitConverter.ToUInt32(b, 4)) / 10000m;
            case DateTime or DateTim4 or DateTimN:
                return b.Length == 4
                    ? Base1900.AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2))
                    : Base1900.AddDays(BitConverter.ToInt32(b)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) * 10 / 3.0));
            case Decimal or Numeric or DecimalN or NumericN:
                {
                    var mag = new BigInteger(s[1..], isUnsigned: true);
                    decimal d = Scale <= 28 && mag < (BigInteger.One << 96)
                        ? new decimal((int)(uint)(mag & uint.MaxValue), (int)(uint)((mag >> 32) & uint.MaxValue), (int)(uint)(mag >> 64), false, Scale)
                        : (decimal)((double)mag / Math.Pow(10, Scale));
                    return b[0] == 1 ? d : -d;
                }
            case DateN: return DateOnly.FromDayNumber(Days(s));
            case TimeN: return Time(s);
            case DateTime2N: return new System.DateTime(0).AddDays(Days(s[^3..])) + Time(s[..^3]);
            case DateTimeOffsetN:
                {
                    var utc = new System.DateTime(0).AddDays(Days(s[^5..^2])) + Time(s[..^5]);
                    // A datetimeoffset parameter becomes a DateTime at its own offset with the
                    // offset dropped, where SQL Server keeps both the time and the offset.
                    return new DateTimeOffset(utc, TimeSpan.Zero).ToOffset(TimeSpan.FromMinutes(BitConverter.ToInt16(s[^2..]))).DateTime;
                }
            case Guid: return new System.Guid(b);
            // Single-byte character parameters are decoded as Latin-1 whatever collation they
            // carry; SQL Server uses the code page of that collation.
            case BigVarChr or BigChar or Text or Char or VarChar: return Encoding.Latin1.GetString(b);
            case NVarChar or NChar or NText or Xml: return Encoding.Unicode.GetString(b).TrimStart('\uFEFF');
            case Variant:
                {   // base type, property bytes, properties, data
                    var sub = new TdsType { Id = b[0] };
                    var p = s[2..(2 + b[1])];
                    if (sub.Id is Decimal or Numeric or DecimalN or NumericN) { sub.Prec = p[0]; sub.Scale = p[1]; }
                    else if (sub.Id is TimeN or DateTime2N or DateTimeOffsetN) sub.Scale = p[0];
                    return sub.Decode(b[(2 + b[1])..]);
                }
            default: return b; // binary types
        }
    }

    static int Days(ReadOnlySpan<byte> s) => s[0] | s[1] << 8 | s[2] << 16;
    TimeSpan Time(ReadOnlySpan<byte> s)
    {
        long v = 0;
        for (int i = s.Length - 1; i >= 0; i--) v = v << 8 | s[i];
        for (int i = Scale; i < 7; i++) v *= 10;
        return new TimeSpan(v);
    }

    /// <summary>The type to answer with for a parameter declared with this type (always a nullable kind).</summary>
    public TdsType ForOutput() => Id switch
    {
        Int1 => Of(IntN, 1), Int2 => Of(IntN, 2), Int4 => Of(IntN, 4), Int8 => Of(IntN, 8),
        Bit => Of(BitN, 1), Flt4 => Of(FltN, 4), Flt8 => Of(FltN, 8), Money => Of(MoneyN, 8), Money4 => Of(MoneyN, 4),
        DateTime => Of(DateTimN, 8), DateTim4 => Of(DateTimN, 4),
        Decimal or Numeric or DecimalN or NumericN => DecimalOf(Prec, Scale),
        Text or VarChar or Char => Of(BigVarChr, 0xFFFF), Image or Binary or VarBinary => Of(BigVarBin, 0xFFFF),
        NText or Xml or Variant or Null => Of(NVarChar, 0xFFFF),
        _ => this,
    };

    public void WriteInfo(TdsWriter w)
    {
        w.U8(Id);
        switch (Id)
        {
            case IntN or BitN or FltN or MoneyN or DateTimN or Guid: w.U8((byte)Len); break;
            case DecimalN or NumericN: w.U8((byte)Len); w.U8(Prec); w.U8(Scale); break;
            case TimeN or DateTime2N or DateTimeOffsetN: w.U8(Scale); break;
            case BigVarBin or BigBinary: w.U16(Len); break;
            case BigVarChr or BigChar or NVarChar or NChar: w.U16(Len); w.Bytes(Collation ?? DefaultCollation); break;
        }
    }

    /// <summary>Writes a value of this type; a value that cannot be made into it goes as NULL.</summary>
    public void WriteValue(TdsWriter w, object value)
    {
        object v = Coerce(value);
        if (v == null)
        {
            if (IsPlp) w.U64(ulong.MaxValue);
            else if (ShortLen) w.U16(0xFFFF);
            else w.U8(0);
            return;
        }
        switch (Id)
        {
            case IntN:
                long n = (long)v; w.U8((byte)Len);
                if (Len == 1) w.U8((byte)n); else if (Len == 2) w.U16((int)n); else if (Len == 4) w.I32((int)n); else w.U64((ulong)n);
                break;
            case BitN: w.U8(1); w.U8((bool)v ? (byte)1 : (byte)0); break;
            case FltN:
                w.U8((byte)Len);
                if (Len == 4) w.Bytes(BitConverter.GetBytes((float)(double)v)); else w.Bytes(BitConverter.GetBytes((double)v));
                break;
            case MoneyN:
                long m = (long)Math.Round((decimal)v * 10000m); w.U8((byte)Len);
                if (Len == 4) w.I32((int)m); else { w.I32((int)(m >> 32)); w.U32((uint)m); }
                break;
            case DecimalN or NumericN:
                var (mag, negative) = ((BigInteger, bool))v;
                w.U8((byte)Len); w.U8(negative ? (byte)0 : (byte)1);
                var magBytes = mag.ToByteArray(isUnsigned: true);
                w.Bytes(magBytes); w.Bytes(new byte[Len - 1 - magBytes.Length]);
                break;
            case DateTimN:
                var dt = (System.DateTime)v; w.U8((byte)Len);
                if (Len == 4)
                {
                    int mins = (int)Math.Round(dt.TimeOfDay.TotalMinutes);
                    w.U16((dt.Date - Base1900).Days + mins / 1440); w.U16(mins % 1440);
                }
                else
                {
                    long ticks = (long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    int days = (dt.Date - Base1900).Days;
                    if (ticks >= 300L * 86400) { days++; ticks = 0; }
                    w.I32(days); w.U32((uint)ticks);
                }
                break;
            case DateN: w.U8(3); WriteDays(w, (System.DateTime)v); break;
            case TimeN: w.U8((byte)TimeLen(Scale)); WriteTime(w, (TimeSpan)v); break;
            case DateTime2N:
                var d2 = (System.DateTime)v; w.U8((byte)(TimeLen(Scale) + 3)); WriteTime(w, d2.TimeOfDay); WriteDays(w, d2);
                break;
            case DateTimeOffsetN:
                // A datetimeoffset value goes out with offset 0 and its time written as it stands,
                // so it reads as UTC; SQL Server sends the stored UTC time and the value's own
                // offset.
                var d3 = (System.DateTime)v; w.U8((byte)(TimeLen(Scale) + 5)); WriteTime(w, d3.TimeOfDay); WriteDays(w, d3); w.U16(0);
                break;
            case Guid: w.U8(16); w.Bytes(((System.Guid)v).ToByteArray()); break;
            default: // character and binary types
                byte[] b = v as byte[] ?? (Id is NVarChar or NChar ? Encoding.Unicode : Encoding.Latin1).GetBytes((string)v);
                if (IsPlp)
                {
                    w.U64((ulong)b.Length);
                    if (b.Length > 0) { w.U32((uint)b.Length); w.Bytes(b); }
                    w.U32(0);
                }
                else
                {
                    int len = Math.Min(b.Length, Len & ~(Id is NVarChar or NChar ? 1 : 0));
                    w.U16(len); w.Bytes(b.AsSpan(0, len));
                }
                break;
        }
    }

    static void WriteDays(TdsWriter w, System.DateTime d)
    {
        int days = DateOnly.FromDateTime(d).DayNumber;
        w.U8((byte)days); w.U8((byte)(days >> 8)); w.U8((byte)(days >> 16));
    }
    void WriteTime(TdsWriter w, TimeSpan t)
    {
        long v = t.Ticks;
        for (int i = Scale; i < 7; i++) v /= 10;
        for (int i = 0; i < TimeLen(Scale); i++, v >>= 8) w.U8((byte)v);
    }

    /// <summary>Makes a MariaDB value into what WriteValue needs for this type (DecimalN: magnitude and sign), or null.</summary>
    object Coerce(object v)
    {
        if (v is null or DBNull) return null;
        var ci = CultureInfo.InvariantCulture;
        string text = (v as string)?.Trim();
        try
        {
            switch (Id)
            {
                case IntN:
                    long n = v is bool bo ? (bo ? 1 : 0) : text != null ? (long)decimal.Parse(text, NumberStyles.Float, ci) : Convert.ToInt64(v, ci);
                    return Len switch { 1 => n is >= 0 and <= 255, 2 => n is >= short.MinValue and <= short.MaxValue, 4 => n is >= int.MinValue and <= int.MaxValue, _ => true } ? n : null;
                case BitN:
                    return v switch { bool b => b, string => text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase), _ => Convert.ToDecimal(v, ci) != 0 };
                case FltN: return Convert.ToDouble(v, ci);
                case MoneyN: return Convert.ToDecimal(v, ci);
                case DecimalN or NumericN:
                    {
                        decimal d = Math.Round(Convert.ToDecimal(v, ci), Math.Min((int)Scale, 28), MidpointRounding.AwayFromZero);
                        int[] bits = decimal.GetBits(d);
                        var mag = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
                        mag *= BigInteger.Pow(10, Scale - ((bits[3] >> 16) & 0xFF));
                        return mag < BigInteger.Pow(10, Prec) ? (mag, d < 0) : null;
                    }
                case DateTimN or DateN or DateTime2N or DateTimeOffsetN:
                    {
                        var d = v switch
                        {
                            System.DateTime x => x, DateOnly x => x.ToDateTime(TimeOnly.MinValue), DateTimeOffset x => x.DateTime,
                            string => System.DateTime.Parse(text, ci), _ => Convert.ToDateTime(v, ci),
                        };
                        if (Id == DateTimN && (d < (Len == 4 ? Base1900 : MinDateTime) || (Len == 4 && d.Year > 2079))) return null;
                        return d == System.DateTime.MinValue && Id == DateTimN ? null : d;
                    }
                case TimeN:
                    var t = v switch { TimeSpan x => x, System.DateTime x => x.TimeOfDay, TimeOnly x => x.ToTimeSpan(), string => TimeSpan.Parse(text, ci), _ => (TimeSpan?)null };
                    return t is { Ticks: >= 0 } ? t : null;
                case Guid:
                    return v switch { System.Guid g => g, string => System.Guid.Parse(text), byte[] b when b.Length == 16 => new System.Guid(b), _ => null };
                case BigVarBin or BigBinary:
                    return v switch { byte[] b => b, string => Encoding.UTF8.GetBytes((string)v), System.Guid g => g.ToByteArray(), _ => null };
                default:
                    return v switch
                    {
                        string => (string)v, byte[] b => Encoding.UTF8.GetString(b), bool b => b ? "1" : "0",
                        System.DateTime d => d.ToString(d.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss.FFFFFFF", ci),
                        IFormattable f => f.ToString(null, ci), _ => v.ToString(),
                    };
            }
        }
        catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException or ArgumentException)
        {
            return null;
        }
    }
}
