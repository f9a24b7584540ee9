// Stand-in for Microsoft SQL Server: the TDS data types of result columns, output values and RPC parameters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>A TDS type as written in COLMETADATA and RETURNVALUE, with its value encoding.</summary>
    internal class TdsType
    {
        public const byte IntN = 0x26, BitN = 0x68, FloatN = 0x6D, DecimalN = 0x6A, NumericN = 0x6C, MoneyN = 0x6E, DateTimeN = 0x6F,
            Date = 0x28, Time = 0x29, DateTime2 = 0x2A, Guid = 0x24, NVarChar = 0xE7, NChar = 0xEF, VarChar = 0xA7, Char = 0xAF,
            VarBinary = 0xA5, Binary = 0xAD, NText = 0x63, Text = 0x23, Image = 0x22;
        private static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);
        private static readonly Regex DatePattern = new Regex(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d{3}$");
        private static readonly Encoding Ansi = Encoding.GetEncoding(1252);

        public byte Code;
        public int Length;
        public byte Precision, Scale;

        private bool Plp => Length == 0xFFFF;

        public TdsType(byte code, int length, byte precision = 0, byte scale = 0)
        {
            Code = code;
            Length = length;
            Precision = precision;
            Scale = scale;
        }

        /// <summary>The type of a result column from its declared type and the values SQLite gave for it.</summary>
        public static TdsType ForColumn(string declared, Type declaredType, IEnumerable<object> values)
        {
            Type type = null;
            bool mixed = false, fitsInt = true, dates = true;
            int scale = 2, maxChars = 0;
            foreach (var value in values)
            {
                if (value == null || value is DBNull)
                    continue;
                var t = value.GetType();
                if (type != null && t != type)
                    mixed = true;
                type = type ?? t;
                if (value is long l && (l > int.MaxValue || l < int.MinValue))
                    fitsInt = false;
                if (value is double || value is decimal)
                    scale = Math.Max(scale, Math.Min(10, (decimal.GetBits(Convert.ToDecimal(value))[3] >> 16) & 0xFF));
                if (value is string s)
                {
                    maxChars = Math.Max(maxChars, s.Length);
                    dates &= DatePattern.IsMatch(s);
                }
            }
            bool expression = string.IsNullOrEmpty(declared);
            if (mixed)
                type = values.All(v => v == null || v is DBNull || v is long || v is double || v is decimal) ? typeof(decimal) : typeof(string);
            if (type == null)
                type = declaredType != null && declaredType != typeof(object) ? declaredType : typeof(int);
            if (type == typeof(decimal) || (type == typeof(double) && expression))
            {
                int open = declared?.IndexOf('(') ?? -1;
                if (open > 0 && !expression)
                {
                    string[] ps = declared.Substring(open + 1).TrimEnd(')', ' ').Split(',');
                    return new TdsType(DecimalN, 17, 38, ps.Length > 1 ? byte.Parse(ps[1].Trim()) : (byte)0);
                }
                return new TdsType(DecimalN, 17, 38, (byte)scale);
            }
            // Expressions over dates (MAX, DATEADD, GETDATE) give the text the stand-in stores dates in.
            if (expression && type == typeof(string) && dates)
                return new TdsType(DateTimeN, 8);
            // A column declared INT (an IDENTITY key is SQLite's INTEGER) is SQL Server's int, as an expression that fits; one declared TINYINT its tinyint (a byte).
            bool intColumn = !expression && !declared.ToUpperInvariant().Contains("BIGINT") && declared.ToUpperInvariant().Contains("INT");
            if (type == typeof(long))
                return new TdsType(IntN, intColumn && declared.ToUpperInvariant().Contains("TINYINT") ? 1 : (expression || intColumn) && fitsInt ? 4 : 8);
            if (type == typeof(int)) return new TdsType(IntN, 4);
            if (type == typeof(short)) return new TdsType(IntN, 2);
            if (type == typeof(byte)) return new TdsType(IntN, 1);
            if (type == typeof(bool)) return new TdsType(BitN, 1);
            if (type == typeof(double) || type == typeof(float)) return new TdsType(FloatN, 8);
            if (type == typeof(DateTime)) return new TdsType(DateTimeN, 8);
            if (type == typeof(System.Guid)) return new TdsType(Guid, 16);
            if (type == typeof(byte[])) return new TdsType(VarBinary, 0xFFFF);
            return new TdsType(NVarChar, maxChars > 4000 ? 0xFFFF : 8000);
        }

        public void WriteInfo(TdsWriter w)
        {
            w.Byte(Code);
            if (Code == NVarChar || Code == VarBinary)
                w.UInt16((ushort)Length);
            else
                w.Byte((byte)Length);
            if (Code == DecimalN)
            {
                w.Byte(Precision);
                w.Byte(Scale);
            }
            if (Code == NVarChar)
                w.Bytes(TdsSession.Collation);
        }

        public void WriteValue(TdsWriter w, object value)
        {
            if (value == null || value is DBNull)
            {
                if (Plp)
                    w.Int64(-1);
                else if (Code == NVarChar || Code == VarBinary)
                    w.UInt16(0xFFFF);
                else
                    w.Byte(0);
                return;
            }
            byte[] bytes;
            switch (Code)
            {
                case IntN:
                    long l = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                    bytes = Length == 8 ? BitConverter.GetBytes(l) : Length == 4 ? BitConverter.GetBytes((int)l)
                        : Length == 2 ? BitConverter.GetBytes((short)l) : new[] { (byte)l };
                    break;
                case BitN:
                    bytes = new[] { Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? (byte)1 : (byte)0 };
                    break;
                case FloatN:
                    bytes = BitConverter.GetBytes(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    break;
                case DecimalN:
                    decimal d = Math.Round(Convert.ToDecimal(value, CultureInfo.InvariantCulture), Scale);
                    int[] bits = decimal.GetBits(d);
                    var mantissa = new BigInteger(((ulong)(uint)bits[1] << 32) | (uint)bits[0]) + (new BigInteger((uint)bits[2]) << 64);
                    mantissa *= BigInteger.Pow(10, Scale - ((bits[3] >> 16) & 0xFF));
                    bytes = new byte[17];
                    bytes[0] = (byte)(d < 0 ? 0 : 1);
                    byte[] m = mantissa.ToByteArray();
                    Buffer.BlockCopy(m, 0, bytes, 1, Math.Min(16, m.Length));
                    break;
                case DateTimeN:
                    var dt = ToDateTime(value);
                    bytes = new byte[8];
                    BitConverter.GetBytes((int)(dt.Date - SqlEpoch).TotalDays).CopyTo(bytes, 0);
                    BitConverter.GetBytes((uint)Math.Min(25919999, Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond))).CopyTo(bytes, 4);
                    break;
                case Guid:
                    bytes = (value is System.Guid g ? g : new System.Guid(value.ToString())).ToByteArray();
                    break;
                case NVarChar:
                    bytes = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                    break;
                default:
                    bytes = value as byte[] ?? Encoding.Unicode.GetBytes(value.ToString());
                    break;
            }
            if (Plp)
            {
                w.Int64(bytes.Length);
                if (bytes.Length > 0)
                {
                    w.Int32(bytes.Length);
                    w.Bytes(bytes);
                }
                w.Int32(0);
                return;
            }
            if (Code == NVarChar || Code == VarBinary)
                w.UInt16((ushort)bytes.Length);
            else
                w.Byte((byte)bytes.Length);
            w.Bytes(bytes);
        }

        /// <summary>The text form the stand-in stores dates in, so that they compare in order.</summary>
        public static string DateText(DateTime value) => value.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

        public static DateTime ToDateTime(object value) =>
            value is DateTime dt ? dt : DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture);

        /// <summary>Reads a TYPE_INFO and the value after it; returns the value as SQLite stores it.</summary>
        public static object ReadValue(TdsReader r, out TdsType type)
        {
            byte code = r.Byte();
            int length;
            byte precision = 0, scale = 0;
            bool shortLength = code == NVarChar || code == NChar || code == VarChar || code == Char || code == VarBinary || code == Binary;
            if (shortLength)
                length = r.UInt16();
            else if (code == Date)
                length = 3;
            else if (code == Time || code == DateTime2)
            {
                scale = r.Byte();
                length = 0;
            }
            else if (code == IntN || code == BitN || code == FloatN || code == MoneyN || code == DateTimeN || code == Guid
                || code == DecimalN || code == NumericN)
                length = r.Byte();
            else if (code == NText || code == Text || code == Image)
            {
                // Long types: a 4-byte maximum length, the collation of the texts, then a 4-byte length and the value.
                r.UInt32();
                if (code != Image)
                    r.Skip(5);
                uint longSize = r.UInt32();
                type = new TdsType(code == Image ? VarBinary : NVarChar, 0xFFFF);
                if (longSize == uint.MaxValue)
                    return DBNull.Value;
                byte[] data = r.Bytes((int)longSize);
                return code == NText ? Encoding.Unicode.GetString(data) : code == Text ? (object)Ansi.GetString(data) : data;
            }
            else
                throw new TdsException(8016, string.Format("The SQL Server stand-in does not take parameters of TDS type 0x{0:X2}.", code));
            if (code == DecimalN || code == NumericN)
            {
                precision = r.Byte();
                scale = r.Byte();
            }
            if (code == NVarChar || code == NChar || code == VarChar || code == Char)
                r.Skip(5); // collation
            type = new TdsType(code == NumericN ? DecimalN : code, length, precision, scale);

            byte[] bytes;
            if (shortLength && length == 0xFFFF)
            {
                if (r.UInt64() == ulong.MaxValue)
                    return DBNull.Value;
                var plp = new List<byte>();
                for (uint chunk = r.UInt32(); chunk != 0; chunk = r.UInt32())
                    plp.AddRange(r.Bytes((int)chunk));
                bytes = plp.ToArray();
            }
            else
            {
                int size = shortLength ? r.UInt16() : r.Byte();
                if ((shortLength && size == 0xFFFF) || (!shortLength && size == 0))
                    return DBNull.Value;
                bytes = r.Bytes(size);
            }
            switch (code)
            {
                case IntN:
                    return size8(bytes);
                case BitN:
                    return (long)bytes[0];
                case FloatN:
                    return bytes.Length == 8 ? BitConverter.ToDouble(bytes, 0) : BitConverter.ToSingle(bytes, 0);
                case MoneyN:
                    long money = bytes.Length == 4 ? BitConverter.ToInt32(bytes, 0)
                        : ((long)BitConverter.ToInt32(bytes, 0) << 32) | BitConverter.ToUInt32(bytes, 4);
                    return (double)(money / 10000m);
                case DecimalN:
                case NumericN:
                    var ints = new int[4];
                    Buffer.BlockCopy(bytes, 1, ints, 0, Math.Min(16, bytes.Length - 1));
                    return (double)new decimal(ints[0], ints[1], ints[2], bytes[0] == 0, scale);
                case DateTimeN:
                    return DateText(bytes.Length == 4
                        ? SqlEpoch.AddDays(BitConverter.ToUInt16(bytes, 0)).AddMinutes(BitConverter.ToUInt16(bytes, 2))
                        : SqlEpoch.AddDays(BitConverter.ToInt32(bytes, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(bytes, 4) * 10 / 3.0)));
                case Date:
                    return DateText(DateTime.MinValue.AddDays(bytes[0] | bytes[1] << 8 | bytes[2] << 16));
                case Time:
                case DateTime2:
                    int timeLength = bytes.Length - (code == DateTime2 ? 3 : 0);
                    long time = 0;
                    for (int i = timeLength - 1; i >= 0; i--)
                        time = (time << 8) | bytes[i];
                    var value = new DateTime((long)(time * Math.Pow(10, 7 - scale)));
                    if (code == DateTime2)
                        value = value.AddDays(bytes[timeLength] | bytes[timeLength + 1] << 8 | bytes[timeLength + 2] << 16);
                    return DateText(value);
                case Guid:
                    return new System.Guid(bytes).ToString();
                case NVarChar:
                case NChar:
                    return Encoding.Unicode.GetString(bytes);
                case VarChar:
                case Char:
                    return Ansi.GetString(bytes);
                default:
                    return bytes;
            }
        }

        private static long size8(byte[] b) =>
            b.Length == 8 ? BitConverter.ToInt64(b, 0) : b.Length == 4 ? BitConverter.ToInt32(b, 0) : b.Length == 2 ? BitConverter.ToInt16(b, 0) : b[0];

        /// <summary>The type used to send an output value back in RETURNVALUE.</summary>
        public TdsType ForOutput()
        {
            switch (Code)
            {
                case IntN: case BitN: case Guid:
                    return this;
                case FloatN:
                    return new TdsType(FloatN, 8);
                case DecimalN: case MoneyN:
                    return new TdsType(DecimalN, 17, 38, Code == MoneyN ? (byte)4 : Scale);
                case DateTimeN: case Date: case Time: case DateTime2:
                    return new TdsType(DateTimeN, 8);
                case VarBinary: case Binary:
                    return new TdsType(VarBinary, 0xFFFF);
                default:
                    return new TdsType(NVarChar, 0xFFFF);
            }
        }
    }

    /// <summary>One parameter of an RPC request.</summary>
    internal class RpcParameter
    {
        public string Name;
        public bool Output;
        public object Value;
        public TdsType Type;
        public int Ordinal;

        public static RpcParameter Read(TdsReader r, int ordinal)
        {
            var p = new RpcParameter { Ordinal = ordinal, Name = r.BVarChar() };
            p.Output = (r.Byte() & 0x01) != 0;
            p.Value = TdsType.ReadValue(r, out p.Type);
            return p;
        }

        public void WriteReturnValue(TdsWriter w, object value)
        {
            var type = Type.ForOutput();
            w.Byte(0xAC);
            w.UInt16((ushort)Ordinal);
            w.BVarChar(Name);
            w.Byte(0x01);
            w.Int32(0);
            w.UInt16(0x0001);
            type.WriteInfo(w);
            type.WriteValue(w, value);
        }
    }
}
