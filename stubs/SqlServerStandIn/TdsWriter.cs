// Part of the SQL Server stand-in (see TdsServer.cs): writes TDS tokens and reads parameter values.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>The column types the stand-in answers with.</summary>
    internal enum ColumnType
    {
        Int,
        BigInt,
        Bit,
        Float,
        DateTime,
        NVarChar,
        VarBinary
    }

    internal class TdsWriter
    {
        /// <summary>SQL_Latin1_General_CP1_CI_AS: the client's default and that of every text column.</summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);
        private readonly MemoryStream _buffer = new MemoryStream();
        private readonly BinaryWriter _writer;

        public TdsWriter()
        {
            _writer = new BinaryWriter(_buffer, Encoding.Unicode);
        }

        public byte[] ToArray()
        {
            _writer.Flush();
            return _buffer.ToArray();
        }

        public void Byte(byte value) { _writer.Write(value); }
        public void Bytes(byte[] value) { _writer.Write(value); }
        public void UShort(int value) { _writer.Write((ushort)value); }
        public void BigEndianUShort(int value) { _writer.Write((byte)(value >> 8)); _writer.Write((byte)value); }

        public void BVarChar(string value)
        {
            _writer.Write((byte)value.Length);
            _writer.Write(Encoding.Unicode.GetBytes(value));
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            Byte(0xE3);
            UShort(3 + (newValue.Length + oldValue.Length) * 2);
            Byte(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            Byte(0xE3);
            UShort(3 + newValue.Length + oldValue.Length);
            Byte(type);
            Byte((byte)newValue.Length);
            Bytes(newValue);
            Byte((byte)oldValue.Length);
            Bytes(oldValue);
        }

        /// <summary>DONE: status 0x01 more results follow, 0x02 error, 0x10 the count is set, 0x20 attention.</summary>
        public void Done(int status, int command, long rowCount)
        {
            Byte(0xFD);
            UShort(status);
            UShort(command);
            _writer.Write(rowCount);
        }

        public void Error(string message)
        {
            const string server = "stand-in";
            Byte(0xAA);
            UShort(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4);
            _writer.Write(50000);
            Byte(1);
            Byte(16);
            UShort(message.Length);
            _writer.Write(Encoding.Unicode.GetBytes(message));
            BVarChar(server);
            Byte(0);
            _writer.Write(1);
        }

        public void ColumnMetadata(IList<string> names, IList<ColumnType> types)
        {
            Byte(0x81);
            UShort(names.Count);
            for (int i = 0; i < names.Count; i++)
            {
                _writer.Write(0);
                // User type is always zero and the flags mark each column only as nullable, while
                // SQL Server sets flags such as identity or updatable from the column's
                // definition.
                UShort(0x0001);
                switch (types[i])
                {
                    case ColumnType.Int: Byte(0x26); Byte(4); break;
                    case ColumnType.BigInt: Byte(0x26); Byte(8); break;
                    case ColumnType.Bit: Byte(0x68); Byte(1); break;
                    case ColumnType.Float: Byte(0x6D); Byte(8); break;
                    case ColumnType.DateTime: Byte(0x6F); Byte(8); break;
                    // Text and binary columns are always announced as nvarchar(max) and
                    // varbinary(max), while SQL Server sends each column's declared type and
                    // length.
                    case ColumnType.NVarChar: Byte(0xE7); UShort(0xFFFF); Bytes(Collation); break;
                    case ColumnType.VarBinary: Byte(0xA5); UShort(0xFFFF); break;
                }
                BVarChar(names[i]);
            }
        }

        public void Row(object[] values, IList<ColumnType> types)
        {
            Byte(0xD1);
            for (int i = 0; i < values.Length; i++)
            {
                object value = values[i];
                if (value == null || value is DBNull)
                {
                    if (types[i] == ColumnType.NVarChar || types[i] == ColumnType.VarBinary)
                    {
                        _writer.Write(ulong.MaxValue);
                    }
                    else
                    {
                        Byte(0);
                    }
                    continue;
                }
                switch (types[i])
                {
                    case ColumnType.Int: Byte(4); _writer.Write(Convert.ToInt32(value)); break;
                    case ColumnType.BigInt: Byte(8); _writer.Write(Convert.ToInt64(value)); break;
                    case ColumnType.Bit: Byte(1); Byte((byte)(Convert.ToBoolean(value) ? 1 : 0)); break;
                    case ColumnType.Float: Byte(8); _writer.Write(Convert.ToDouble(value)); break;
                    case ColumnType.DateTime:
                        var time = Convert.ToDateTime(value) - SqlEpoch;
                        Byte(8);
                        _writer.Write((int)Math.Floor(time.TotalDays));
                        _writer.Write((int)Math.Round((time - TimeSpan.FromDays(Math.Floor(time.TotalDays))).Ticks * 300.0 / TimeSpan.TicksPerSecond));
                        break;
                    default:
                        byte[] data = value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                        _writer.Write((ulong)data.Length);
                        if (data.Length > 0)
                        {
                            _writer.Write(data.Length);
                            _writer.Write(data);
                        }
                        _writer.Write(0);
                        break;
                }
            }
        }
    }

    /// <summary>Reads one RPC parameter: its TYPE_INFO, then its value.</summary>
    internal static class TdsValueReader
    {
        public static object Read(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            switch (type)
            {
                case 0x1F: return null;
                case 0x30: return reader.ReadByte();
                case 0x32: return reader.ReadByte() != 0;
                case 0x34: return reader.ReadInt16();
                case 0x38: return reader.ReadInt32();
                case 0x7F: return reader.ReadInt64();
                case 0x3B: return (double)reader.ReadSingle();
                case 0x3E: return reader.ReadDouble();
                case 0x3D: return ReadFixed(type, 8, reader);
                case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F:
                    reader.ReadByte();
                    return ReadFixed(type, reader.ReadByte(), reader);
                case 0x6A: case 0x6C:
                    reader.ReadByte();
                    reader.ReadByte();
                    return ReadDecimal(reader.ReadByte(), reader);
                case 0x28:
                    return ReadDateTime2(0, 0, reader);
                case 0x29: case 0x2A: case 0x2B:
                    byte scale = reader.ReadByte();
                    return ReadDateTime2(type, scale, reader);
                case 0xA5: case 0xA7: case 0xAD: case 0xAF: case 0xE7: case 0xEF:
                    int maxLength = reader.ReadUInt16();
                    bool isChar = type != 0xA5 && type != 0xAD;
                    if (isChar)
                    {
                        // The parameter's collation is skipped, and ToValue decodes every varchar
                        // or text value as code page 1252, while SQL Server uses the code page of
                        // the collation sent.
                        reader.ReadBytes(5);
                    }
                    byte[] data = maxLength == 0xFFFF ? ReadPlp(reader) : ReadShortData(reader);
                    return ToValue(type, data);
                case 0x22: case 0x23: case 0x63:
                    reader.ReadInt32();
                    if (type != 0x22)
                    {
                        reader.ReadBytes(5);
                    }
                    int length = reader.ReadInt32();
                    return length < 0 ? null : ToValue(type, reader.ReadBytes(length));
                default:
                    // Parameter types such as xml, sql_variant, table-valued or CLR types, which
                    // SQL Server accepts, are refused here.
                    throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported.");
            }
        }

        private static object ReadFixed(byte type, int length, BinaryReader reader)
        {
            if (length == 0)
            {
                return null;
            }
            switch (type)
            {
                case 0x24: return new Guid(reader.ReadBytes(16));
                case 0x68: return reader.ReadByte() != 0;
                case 0x6D: return length == 4 ? reader.ReadSingle() : reader.ReadDouble();
                case 0x6E:
                    long money = length == 4 ? reader.ReadInt32() : ((long)reader.ReadInt32() << 32) | reader.ReadUInt32();
                    return money / 10000m;
                case 0x3D: case 0x6F:
                    if (length == 4)
                    {
                        return new DateTime(1900, 1, 1).AddDays(reader.ReadUInt16()).AddMinutes(reader.ReadUInt16());
                    }
                    int days = reader.ReadInt32();
                    uint ticks = reader.ReadUInt32();
                    return new DateTime(1900, 1, 1).AddDays(days).AddTicks((long)Math.Round(ticks * (TimeSpan.TicksPerSecond / 300.0)));
                default:
                    switch (length)
                    {
                        case 1: return reader.ReadByte();
                        case 2: return reader.ReadInt16();
                        case 4: return reader.ReadInt32();
                        default: return reader.ReadInt64();
                    }
            }
        }

        private static object ReadDecimal(byte scale, BinaryReader reader)
        {
            int length = reader.ReadByte();
            if (length == 0)
            {
                return null;
            }
            bool positive = reader.ReadByte() == 1;
            var magnitude = new byte[16];
            reader.ReadBytes(length - 1).CopyTo(magnitude, 0);
            return new decimal(BitConverter.ToInt32(magnitude, 0), BitConverter.ToInt32(magnitude, 4),
                BitConverter.ToInt32(magnitude, 8), !positive, scale);
        }

        /// <summary>date (type 0), time, datetime2 and datetimeoffset: time units of 10^-scale s, then days from 0001-01-01.</summary>
        private static object ReadDateTime2(byte type, byte scale, BinaryReader reader)
        {
            int length = reader.ReadByte();
            if (length == 0)
            {
                return null;
            }
            byte[] data = reader.ReadBytes(length);
            int timeLength = type == 0 ? 0 : (scale <= 2 ? 3 : scale <= 4 ? 4 : 5);
            long units = 0;
            for (int i = timeLength - 1; i >= 0; i--)
            {
                units = (units << 8) | data[i];
            }
            var time = TimeSpan.FromTicks(units * (long)Math.Pow(10, 7 - scale));
            if (type == 0x29)
            {
                return time;
            }
            int days = data[timeLength] | (data[timeLength + 1] << 8) | (data[timeLength + 2] << 16);
            // For datetimeoffset the two trailing offset bytes are ignored and the UTC date and
            // time come back as a DateTime, so the offset SQL Server would keep is lost.
            return new DateTime(1, 1, 1).AddDays(days).Add(time);
        }

        private static byte[] ReadShortData(BinaryReader reader)
        {
            int length = reader.ReadUInt16();
            return length == 0xFFFF ? null : reader.ReadBytes(length);
        }

        private static byte[] ReadPlp(BinaryReader reader)
        {
            if (reader.ReadUInt64() == ulong.MaxValue)
            {
                return null;
            }
            var data = new MemoryStream();
            int chunk;
            while ((chunk = reader.ReadInt32()) != 0)
            {
                data.Write(reader.ReadBytes(chunk), 0, chunk);
            }
            return data.ToArray();
        }

        private static object ToValue(byte type, byte[] data)
        {
            if (data == null)
            {
                return null;
            }
            switch (type)
            {
                case 0xE7: case 0xEF: case 0x63: return Encoding.Unicode.GetString(data);
                case 0xA7: case 0xAF: case 0x23: return Encoding.GetEncoding(1252).GetString(data);
                default: return data;
            }
        }
    }
}
