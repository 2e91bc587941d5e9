// Stand-in for SQL Server (not the real thing): the TDS tokens it writes and the parameter values it reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

/// <summary>Builds a TDS token stream (little-endian) for one response.</summary>
sealed class TokenWriter
{
    // SQL_Latin1_General_CP1_CI_AS: LCID 0x0409 with the case/kana/width-insensitive flags, sort id 52.
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
    public const ushort CmdSelect = 0xC1, CmdInsert = 0xC3, CmdDelete = 0xC4, CmdUpdate = 0xC5, CmdExecute = 0xE0;

    readonly MemoryStream ms = new MemoryStream();
    public readonly BinaryWriter W;
    public TokenWriter() { W = new BinaryWriter(ms, Encoding.Unicode); }
    public byte[] ToArray() { W.Flush(); return ms.ToArray(); }

    public void BVarChar(string s) { W.Write((byte)s.Length); W.Write(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { W.Write((ushort)s.Length); W.Write(Encoding.Unicode.GetBytes(s)); }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        W.Write((byte)0xE3);
        W.Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
        W.Write(type); BVarChar(newValue); BVarChar(oldValue);
    }

    public void EnvCollation()
    {
        W.Write((byte)0xE3); W.Write((ushort)(3 + Collation.Length));
        W.Write((byte)7); W.Write((byte)Collation.Length); W.Write(Collation); W.Write((byte)0);
    }

    public void LoginAck()
    {
        const string prog = "SqlServer stand-in";
        // Every login reports TDS 7.4 and server version 11.0.1 whatever the client sent, where
        // SQL Server acknowledges with its own version and the TDS level agreed with the client.
        W.Write((byte)0xAD); W.Write((ushort)(1 + 4 + 1 + 2 * prog.Length + 4));
        W.Write((byte)1);                              // interface: SQL
        W.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4, high byte first
        BVarChar(prog);
        W.Write(new byte[] { 11, 0, 0, 1 });           // server version 11.0.1
    }

    public void Done(byte token, ushort status, ushort curCmd, long count)
    {
        W.Write(token); W.Write(status); W.Write(curCmd); W.Write(count);
    }

    public void Error(int number, string message)
    {
        W.Write((byte)0xAA);
        W.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 1 + 4));
        W.Write(number); W.Write((byte)1); W.Write((byte)16);
        UsVarChar(message); BVarChar(""); BVarChar(""); W.Write(1);
    }

    /// <summary>COLMETADATA; kinds: i int, I bigint, b bit, d datetime, f float, s nvarchar(max), x varbinary(max).</summary>
    public void ColMetadata(string[] names, char[] kinds)
    {
        W.Write((byte)0x81); W.Write((ushort)names.Length);
        for (int i = 0; i < names.Length; i++)
        {
            // Every column is marked nullable, and text of any declared length goes out as
            // nvarchar(max), unlike SQL Server, which describes each column as declared.
            W.Write(0); W.Write((ushort)0x0001);        // user type, flags: nullable
            switch (kinds[i])
            {
                case 'i': W.Write((byte)0x26); W.Write((byte)4); break;
                case 'I': W.Write((byte)0x26); W.Write((byte)8); break;
                case 'b': W.Write((byte)0x68); W.Write((byte)1); break;
                case 'd': W.Write((byte)0x6F); W.Write((byte)8); break;
                case 'f': W.Write((byte)0x6D); W.Write((byte)8); break;
                case 's': W.Write((byte)0xE7); W.Write((ushort)0xFFFF); W.Write(Collation); break;
                default: W.Write((byte)0xA5); W.Write((ushort)0xFFFF); break;
            }
            BVarChar(names[i]);
        }
    }

    public void Row(object[] values, char[] kinds)
    {
        W.Write((byte)0xD1);
        for (int i = 0; i < values.Length; i++)
        {
            object v = values[i];
            bool isNull = v == null || v is DBNull;
            switch (kinds[i])
            {
                case 'i': if (isNull) W.Write((byte)0); else { W.Write((byte)4); W.Write(Convert.ToInt32(v)); } break;
                case 'I': if (isNull) W.Write((byte)0); else { W.Write((byte)8); W.Write(Convert.ToInt64(v)); } break;
                case 'b': if (isNull) W.Write((byte)0); else { W.Write((byte)1); W.Write((byte)(Convert.ToInt64(v) != 0 ? 1 : 0)); } break;
                case 'f': if (isNull) W.Write((byte)0); else { W.Write((byte)8); W.Write(Convert.ToDouble(v)); } break;
                case 'd':
                    if (isNull) { W.Write((byte)0); break; }
                    var (days, ticks) = Dates.ToSql(Dates.Parse(v));
                    W.Write((byte)8); W.Write(days); W.Write(ticks);
                    break;
                case 's': Plp(isNull ? null : Encoding.Unicode.GetBytes(v as string ?? Convert.ToString(v, CultureInfo.InvariantCulture))); break;
                default: Plp(isNull ? null : v as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture))); break;
            }
        }
    }

    void Plp(byte[] data)
    {
        if (data == null) { W.Write(ulong.MaxValue); return; }
        W.Write((ulong)data.Length);
        if (data.Length > 0) { W.Write(data.Length); W.Write(data); }
        W.Write(0);                                      // terminator chunk
    }
}

/// <summary>datetime values: SQL Server's (days since 1900, 1/300 s) pair and the sortable text kept in SQLite.</summary>
static class Dates
{
    static readonly DateTime Base = new DateTime(1900, 1, 1);
    public const string Format = "yyyy-MM-dd HH:mm:ss.fff";

    public static DateTime FromSql(int days, uint ticks) => Base.AddDays(days).AddMilliseconds((int)(ticks / 0.3 + 0.5));

    public static (int, uint) ToSql(DateTime dt)
    {
        int days = (dt.Date - Base).Days;
        uint ticks = (uint)(dt.TimeOfDay.TotalMilliseconds * 0.3 + 0.5);
        if (ticks >= 300u * 86400) { days++; ticks = 0; }
        return (days, ticks);
    }

    public static DateTime Parse(object v) =>
        v is string s ? DateTime.Parse(s, CultureInfo.InvariantCulture) : throw new FormatException("not a datetime: " + v);

    public static string Text(DateTime dt) => dt.ToString(Format, CultureInfo.InvariantCulture);
}

/// <summary>Reads the RPC parameters of a sp_executesql call.</summary>
static class RpcReader
{
    public static List<(string Name, object Value)> Parameters(byte[] p, out string proc)
    {
        int pos = BitConverter.ToInt32(p, 0);            // skip ALL_HEADERS
        ushort nameLen = BitConverter.ToUInt16(p, pos); pos += 2;
        if (nameLen == 0xFFFF) { int id = BitConverter.ToUInt16(p, pos); pos += 2; proc = id == 10 ? "sp_executesql" : "proc #" + id; }
        else { proc = Encoding.Unicode.GetString(p, pos, 2 * nameLen); pos += 2 * nameLen; }
        pos += 2;                                        // option flags
        var list = new List<(string, object)>();
        while (pos < p.Length && p[pos] != 0x80 && p[pos] != 0xFF)
        {
            int len = p[pos++];
            string name = Encoding.Unicode.GetString(p, pos, 2 * len); pos += 2 * len;
            pos++;                                       // status flags
            list.Add((name, Value(p, ref pos)));
        }
        return list;
    }

    static object Value(byte[] p, ref int pos)
    {
        byte type = p[pos++];
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F:  // INTN, BITN, FLTN, DATETIMN
            {
                pos++;                                   // max length
                int n = p[pos++]; int at = pos; pos += n;
                if (n == 0) return DBNull.Value;
                if (type == 0x68) return p[at] != 0 ? 1L : 0L;
                if (type == 0x6D) return n == 4 ? BitConverter.ToSingle(p, at) : BitConverter.ToDouble(p, at);
                if (type == 0x6F) return Dates.Text(n == 8
                    ? Dates.FromSql(BitConverter.ToInt32(p, at), BitConverter.ToUInt32(p, at + 4))
                    : new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(p, at)).AddMinutes(BitConverter.ToUInt16(p, at + 2)));
                return n == 1 ? p[at] : n == 2 ? BitConverter.ToInt16(p, at) : n == 4 ? BitConverter.ToInt32(p, at) : BitConverter.ToInt64(p, at);
            }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF:  // NVARCHAR, NCHAR, VARCHAR, CHAR
            case 0xA5: case 0xAD:                        // VARBINARY, BINARY
            {
                ushort max = BitConverter.ToUInt16(p, pos); pos += 2;
                bool chars = type != 0xA5 && type != 0xAD;
                if (chars) pos += 5;                     // collation
                byte[] data = max == 0xFFFF ? Plp(p, ref pos) : Short(p, ref pos);
                if (data == null) return DBNull.Value;
                if (!chars) return data;
                return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
            }
            case 0x63:                                   // NTEXT
            {
                pos += 4 + 5;                            // max length, collation
                int n = BitConverter.ToInt32(p, pos); pos += 4;
                if (n < 0) return DBNull.Value;
                pos += n; return Encoding.Unicode.GetString(p, pos - n, n);
            }
            default: throw new NotSupportedException($"parameter type 0x{type:X2} is not supported by this stand-in");
        }
    }

    static byte[] Short(byte[] p, ref int pos)
    {
        ushort n = BitConverter.ToUInt16(p, pos); pos += 2;
        if (n == 0xFFFF) return null;
        pos += n; return p.AsSpan(pos - n, n).ToArray();
    }

    static byte[] Plp(byte[] p, ref int pos)
    {
        ulong total = BitConverter.ToUInt64(p, pos); pos += 8;
        if (total == ulong.MaxValue) return null;
        var data = new MemoryStream();
        for (int n; (n = BitConverter.ToInt32(p, pos)) != 0; pos += n) { pos += 4; data.Write(p, pos, n); }
        pos += 4;
        return data.ToArray();
    }
}
