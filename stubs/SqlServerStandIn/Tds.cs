// Stand-in for Microsoft SQL Server: the few TDS packets and tokens that the stand-in reads and
// writes. Not a full TDS implementation.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    public class TdsWriter
    {
        private readonly MemoryStream body = new MemoryStream();
        public string LastError;

        /// <summary>Reads one whole message (all its packets); null when the client has gone.</summary>
        public static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadFully(stream, header, 8))
                    return null;
                type = header[0];
                byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(stream, data, data.Length))
                    return null;
                message.Write(data, 0, data.Length);
                if ((header[1] & 1) != 0)
                    return message.ToArray();
            }
        }

        private static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) <= 0)
                    return false;
            return true;
        }

        /// <summary>Sends what was written as a reply, in packets of at most 4096 bytes.</summary>
        public void Send(Stream stream)
        {
            byte[] data = body.ToArray();
            int offset = 0;
            do
            {
                int size = Math.Min(4088, data.Length - offset);
                bool last = offset + size == data.Length;
                byte[] packet = new byte[size + 8];
                packet[0] = 4;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((size + 8) >> 8);
                packet[3] = (byte)(size + 8);
                packet[6] = 1;
                Array.Copy(data, offset, packet, 8, size);
                stream.Write(packet, 0, packet.Length);
                offset += size;
            } while (offset < data.Length);
        }

        public void Bytes(params byte[] bytes)
        {
            body.Write(bytes, 0, bytes.Length);
        }

        private void UShort(int v)
        {
            Bytes((byte)v, (byte)(v >> 8));
        }

        private void BVarChar(string s)
        {
            Bytes((byte)s.Length);
            Bytes(Encoding.Unicode.GetBytes(s));
        }

        public void EnvChange(byte type, string now, string before)
        {
            Bytes(0xE3);
            UShort(3 + 2 * (now.Length + before.Length));
            Bytes(type);
            BVarChar(now);
            BVarChar(before);
        }

        public void LoginAck()
        {
            // The login acknowledgement always carries this fixed name and fixed version bytes,
            // where SQL Server reports its own product name and version.
            const string name = "SQL Server stand-in";
            Bytes(0xAD);
            UShort(10 + 2 * name.Length);
            Bytes(1, 0x74, 0, 0, 4);
            BVarChar(name);
            Bytes(11, 0, 0x08, 0x34);
        }

        public void Done(byte token, int status, int command, long count)
        {
            Bytes(token);
            UShort(status);
            UShort(command);
            Bytes(BitConverter.GetBytes(count < 0 ? 0 : count));
        }

        public void Error(string message, int number = 50000)
        {
            LastError = message;
            // Every error goes out with this fixed server name and the same fixed state, class and
            // line, whatever went wrong, where SQL Server fills these from the actual error.
            const string server = "standin";
            Bytes(0xAA);
            UShort(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * server.Length + 1 + 4);
            Bytes(BitConverter.GetBytes(number));
            Bytes(1, 16);
            UShort(message.Length);
            Bytes(Encoding.Unicode.GetBytes(message));
            BVarChar(server);
            Bytes(0);
            Bytes(1, 0, 0, 0);
            Done(0xFD, 0x02, 0, 0);
        }

        // Column kinds: 'h' smallint, 'i' int, 'l' bigint, 'd' float, 's' nvarchar(4000).
        public void ColumnMetadata(string[] names, char[] kinds)
        {
            Bytes(0x81);
            UShort(names.Length);
            for (int i = 0; i < names.Length; i++)
            {
                Bytes(0, 0, 0, 0, 1, 0);
                switch (kinds[i])
                {
                    case 'h': Bytes(0x26, 2); break;
                    case 'i': Bytes(0x26, 4); break;
                    case 'l': Bytes(0x26, 8); break;
                    case 'd': Bytes(0x6D, 8); break;
                    default: Bytes(0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34); break;
                }
                BVarChar(names[i]);
            }
        }

        public void Row(object[] values, char[] kinds)
        {
            Bytes(0xD1);
            for (int i = 0; i < values.Length; i++)
            {
                object v = values[i];
                bool isNull = v == null || v is DBNull;
                switch (kinds[i])
                {
                    case 'h': if (isNull) Bytes(0); else { Bytes(2); Bytes(BitConverter.GetBytes(Convert.ToInt16(v))); } break;
                    case 'i': if (isNull) Bytes(0); else { Bytes(4); Bytes(BitConverter.GetBytes(Convert.ToInt32(v))); } break;
                    case 'l': if (isNull) Bytes(0); else { Bytes(8); Bytes(BitConverter.GetBytes(Convert.ToInt64(v))); } break;
                    case 'd': if (isNull) Bytes(0); else { Bytes(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(v))); } break;
                    default:
                        if (isNull)
                        {
                            UShort(0xFFFF);
                            break;
                        }
                        string s = Convert.ToString(v, CultureInfo.InvariantCulture);
                        // The column is sent as nvarchar(4000), so a longer text is cut there.
                        if (s.Length > 4000)
                            s = s.Substring(0, 4000);
                        UShort(2 * s.Length);
                        Bytes(Encoding.Unicode.GetBytes(s));
                        break;
                }
            }
        }
    }

    /// <summary>Reads an RPC request: the procedure's name or id and its parameters.</summary>
    public class RpcReader
    {
        private readonly byte[] data;
        private int pos;

        public RpcReader(byte[] message)
        {
            data = message;
            pos = BitConverter.ToInt32(message, 0);
        }

        private int U8() { return data[pos++]; }
        private int U16() { pos += 2; return BitConverter.ToUInt16(data, pos - 2); }

        private string Unicode(int chars)
        {
            pos += 2 * chars;
            return Encoding.Unicode.GetString(data, pos - 2 * chars, 2 * chars);
        }

        public string ReadProcName()
        {
            int length = U16();
            // A procedure sent by id is named sp_executesql only for id 10 and procid for every
            // other id, where SQL Server runs whichever special procedure the id selects.
            string name = length == 0xFFFF ? (U16() == 10 ? "sp_executesql" : "procid") : Unicode(length);
            U16();
            return name;
        }

        public bool ReadParam(out string name, out object value)
        {
            name = null;
            value = null;
            if (pos >= data.Length || data[pos] == 0xFF || data[pos] == 0x80)
                return false;
            name = Unicode(U8());
            U8();
            int type = U8();
            switch (type)
            {
                case 0x26: // INTN
                    U8();
                    int n = U8();
                    value = n == 0 ? null : n == 1 ? data[pos] : n == 2 ? BitConverter.ToInt16(data, pos) : n == 4 ? BitConverter.ToInt32(data, pos) : (object)BitConverter.ToInt64(data, pos);
                    pos += n;
                    break;
                case 0x68: // BITN
                    U8();
                    if (U8() != 0)
                        value = U8() != 0 ? 1 : 0;
                    break;
                case 0x6D: // FLTN
                    U8();
                    int f = U8();
                    value = f == 0 ? null : f == 4 ? BitConverter.ToSingle(data, pos) : (object)BitConverter.ToDouble(data, pos);
                    pos += f;
                    break;
                case 0xE7: // NVARCHAR
                    int max = U16();
                    pos += 5;
                    byte[] bytes = max == 0xFFFF ? Plp() : Short();
                    value = bytes == null ? null : Encoding.Unicode.GetString(bytes);
                    break;
                default:
                    // Only integer, bit, float and nvarchar parameters are read; SQL Server also
                    // accepts the other TDS types, such as datetime or varbinary.
                    throw new NotSupportedException("The SQL Server stand-in does not take parameters of TDS type 0x" + type.ToString("X2") + ".");
            }
            return true;
        }

        private byte[] Short()
        {
            int length = U16();
            if (length == 0xFFFF)
                return null;
            pos += length;
            byte[] bytes = new byte[length];
            Array.Copy(data, pos - length, bytes, 0, length);
            return bytes;
        }

        private byte[] Plp()
        {
            ulong total = BitConverter.ToUInt64(data, pos);
            pos += 8;
            if (total == ulong.MaxValue)
                return null;
            MemoryStream bytes = new MemoryStream();
            for (int chunk; (chunk = BitConverter.ToInt32(data, pos)) != 0; pos += chunk)
            {
                pos += 4;
                bytes.Write(data, pos, chunk);
            }
            pos += 4;
            return bytes.ToArray();
        }
    }
}
