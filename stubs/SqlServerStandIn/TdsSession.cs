// Stand-in for Microsoft SQL Server: one client connection speaking TDS 7.4 (messages and tokens the
// System.Data.SqlClient client sends and reads).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>An error that is sent to the client as an ERROR token.</summary>
    public class TdsException : Exception
    {
        public TdsException(int number, string message, byte severity = 16) : base(message)
        {
            Number = number;
            Severity = severity;
        }

        public int Number { get; }
        public byte Severity { get; }
    }

    internal class TdsSession
    {
        private const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, TransactionManager = 0x0E, Login7 = 0x10, PreLogin = 0x12;
        internal const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        internal const byte TokenDone = 0xFD, TokenDoneProc = 0xFE, TokenDoneInProc = 0xFF;
        // Latin1_General_CI_AS (LCID 1033, code page 1252).
        internal static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly TdsServer server;
        private readonly TcpClient client;
        private readonly int spid;
        private NetworkStream stream;
        private int packetSize = 4096;
        private byte packetId;
        private SqlEngine engine;
        private string loginDatabase;

        public TdsSession(TdsServer server, TcpClient client)
        {
            this.server = server;
            this.client = client;
            spid = server.NextSpid();
        }

        public void Run()
        {
            try
            {
                using (client)
                {
                    stream = client.GetStream();
                    while (true)
                    {
                        byte type, status;
                        byte[] message = ReadMessage(out type, out status);
                        if (message == null || !Handle(type, status, message))
                            break;
                    }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (Exception e)
            {
                Console.Error.WriteLine("Session {0} ended: {1}", spid, e);
            }
            finally
            {
                engine?.Dispose();
            }
        }

        private byte[] ReadMessage(out byte type, out byte status)
        {
            type = status = 0;
            var body = new MemoryStream();
            for (bool first = true; ; first = false)
            {
                byte[] header = ReadExact(8);
                if (header == null)
                    return null;
                if (first)
                {
                    type = header[0];
                    status = header[1];
                }
                byte[] data = ReadExact(((header[2] << 8) | header[3]) - 8);
                if (data == null)
                    return null;
                body.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0)
                    return body.ToArray();
            }
        }

        private byte[] ReadExact(int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                    return null;
                read += n;
            }
            return buffer;
        }

        private void Send(TdsWriter w)
        {
            byte[] data = w.ToArray();
            int chunk = packetSize - 8, offset = 0;
            do
            {
                int len = Math.Min(chunk, data.Length - offset);
                bool last = offset + len >= data.Length;
                var packet = new byte[len + 8];
                packet[0] = Reply;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((len + 8) >> 8);
                packet[3] = (byte)(len + 8);
                packet[4] = (byte)(spid >> 8);
                packet[5] = (byte)spid;
                packet[6] = ++packetId;
                Buffer.BlockCopy(data, offset, packet, 8, len);
                stream.Write(packet, 0, packet.Length);
                offset += len;
            } while (offset < data.Length);
        }

        private bool Handle(byte type, byte status, byte[] message)
        {
            var w = new TdsWriter();
            switch (type)
            {
                case PreLogin:
                    WritePreLogin(w);
                    break;
                case Login7:
                    bool ok = Login(message, w);
                    Send(w);
                    return ok;
                case Attention:
                    w.Done(TokenDone, DoneAttention, 0);
                    break;
                case SqlBatch:
                case Rpc:
                case TransactionManager:
                    if (engine == null)
                        return false;
                    // 0x08 resets the pooled connection, 0x10 does so keeping the transaction.
                    if ((status & 0x18) != 0)
                        ResetConnection((status & 0x10) == 0, w);
                    var reader = new TdsReader(message);
                    reader.Skip((int)reader.UInt32() - 4); // ALL_HEADERS
                    try
                    {
                        if (type == SqlBatch)
                            new BatchRunner(engine, w).Run(reader.Chars(reader.Remaining / 2), null, TokenDone);
                        else if (type == Rpc)
                            RunRpc(reader, w);
                        else
                            RunTransactionRequest(reader, w);
                    }
                    catch (Exception x)
                    {
                        var e = x as TdsException ?? new TdsException(50000, x.Message);
                        w.Error(e.Number, e.Severity, e.Message);
                        w.Done(type == Rpc ? TokenDoneProc : TokenDone, DoneError, 0);
                    }
                    break;
                default:
                    return false;
            }
            Send(w);
            return true;
        }

        private static void WritePreLogin(TdsWriter w)
        {
            // VERSION (6 bytes), ENCRYPTION = not supported, INSTOPT, MARS off.
            byte[][] options = { new byte[] { 11, 0, 0x0B, 0xB8, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
            byte[] tokens = { 0, 1, 2, 4 };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Byte(tokens[i]);
                w.Byte((byte)(offset >> 8));
                w.Byte((byte)offset);
                w.Byte(0);
                w.Byte((byte)options[i].Length);
                offset += options[i].Length;
            }
            w.Byte(0xFF);
            foreach (var option in options)
                w.Bytes(option);
        }

        private bool Login(byte[] message, TdsWriter w)
        {
            var r = new TdsReader(message);
            int requestedSize = BitConverter.ToInt32(message, 8);
            bool integrated = (message[25] & 0x80) != 0;
            string user = r.At(40), database = r.At(68);
            if (string.IsNullOrEmpty(database))
                database = SqlEngine.Master;
            try
            {
                if (integrated)
                    throw new TdsException(18452, "Login failed. The SQL Server stand-in accepts SQL Server logins only.", 14);
                engine = new SqlEngine(server, database);
            }
            catch (TdsException e)
            {
                w.Error(e.Number, e.Severity, e.Message);
                w.Error(18456, 14, string.Format("Login failed for user '{0}'.", user));
                w.Done(TokenDone, DoneError, 0);
                return false;
            }
            loginDatabase = engine.Database;
            if (requestedSize >= 512 && requestedSize <= 32767)
                packetSize = requestedSize;
            w.EnvChange(1, engine.Database, SqlEngine.Master);
            w.EnvChangeBytes(7, Collation, new byte[0]);
            w.EnvChange(4, packetSize.ToString(), "4096");
            var ack = new TdsWriter();
            ack.Byte(1);
            ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            ack.BVarChar("SQL Server stand-in");
            ack.Bytes(new byte[] { 11, 0, 0x0B, 0xB8 });
            w.Byte(0xAD);
            w.UInt16((ushort)ack.Length);
            w.Bytes(ack.ToArray());
            w.Done(TokenDone, 0, 0);
            return true;
        }

        private void ResetConnection(bool endTransaction, TdsWriter w)
        {
            w.EnvChangeBytes(18, new byte[0], new byte[0]);
            engine.NoCount = false;
            if (endTransaction && engine.TransactionId != 0)
                w.EnvChangeBytes(10, new byte[0], BitConverter.GetBytes(engine.Rollback(null)));
            if (!string.Equals(engine.Database, loginDatabase, StringComparison.OrdinalIgnoreCase))
                w.EnvChange(1, engine.Use(loginDatabase), loginDatabase);
        }

        /// <summary>Transaction manager request: begin (5), commit (7), rollback (8), save (9).</summary>
        private void RunTransactionRequest(TdsReader r, TdsWriter w)
        {
            ushort request = r.UInt16();
            if (request == 5)
            {
                r.Byte(); // isolation level: SQLite transactions are serializable
                BeginTransaction(engine, TransactionName(r), w);
            }
            else if (request == 7 || request == 8)
            {
                string name = TransactionName(r);
                bool beginNext = r.Remaining > 0 && (r.Byte() & 1) != 0;
                if (request == 7)
                    CommitTransaction(engine, w);
                else
                    RollbackTransaction(engine, name, w);
                if (beginNext)
                {
                    r.Byte();
                    BeginTransaction(engine, TransactionName(r), w);
                }
            }
            else if (request == 9)
                engine.Save(TransactionName(r));
            else
                throw new TdsException(8524, "The SQL Server stand-in supports local transactions only.");
            w.Done(TokenDone, 0, 0);
        }

        // Names in transaction manager requests are counted in bytes.
        private static string TransactionName(TdsReader r) => r.Chars(r.Byte() / 2);

        // ENVCHANGE 8/9/10 tell the client the descriptor of a transaction that began, committed or rolled back.
        internal static void BeginTransaction(SqlEngine engine, string name, TdsWriter w)
        {
            if (engine.Begin(name))
                w.EnvChangeBytes(8, BitConverter.GetBytes(engine.TransactionId), new byte[0]);
        }

        internal static void CommitTransaction(SqlEngine engine, TdsWriter w)
        {
            long id = engine.Commit();
            if (id != 0)
                w.EnvChangeBytes(9, new byte[0], BitConverter.GetBytes(id));
        }

        internal static void RollbackTransaction(SqlEngine engine, string name, TdsWriter w)
        {
            long id = engine.Rollback(name);
            if (id != 0)
                w.EnvChangeBytes(10, new byte[0], BitConverter.GetBytes(id));
        }

        /// <summary>RPC: sp_executesql (statement, declarations, parameters) or a procedure by name.</summary>
        private void RunRpc(TdsReader r, TdsWriter w)
        {
            while (r.Remaining > 0)
            {
                ushort nameLength = r.UInt16();
                ushort id = nameLength == 0xFFFF ? r.UInt16() : (ushort)0;
                string procedure = nameLength == 0xFFFF ? (id == 10 ? "sp_executesql" : "procedure id " + id) : r.Chars(nameLength);
                r.UInt16(); // option flags
                var parameters = new List<RpcParameter>();
                while (r.Remaining > 0 && r.Peek() != 0x80 && r.Peek() != 0xFF)
                    parameters.Add(RpcParameter.Read(r, parameters.Count));
                if (!string.Equals(procedure, "sp_executesql", StringComparison.OrdinalIgnoreCase))
                    throw new TdsException(2812, string.Format("Could not find stored procedure '{0}'.", procedure));
                if (parameters.Count == 0 || !(parameters[0].Value is string))
                    throw new TdsException(214, "Procedure expects parameter '@statement' of type 'ntext/nchar/nvarchar'.");
                var variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (int i = 2; i < parameters.Count; i++)
                    variables[parameters[i].Name] = parameters[i].Value;
                new BatchRunner(engine, w).Run((string)parameters[0].Value, variables, TokenDoneInProc);
                w.Byte(0x79); // RETURNSTATUS
                w.Int32(0);
                for (int i = 2; i < parameters.Count; i++)
                    if (parameters[i].Output)
                        parameters[i].WriteReturnValue(w, variables[parameters[i].Name]);
                bool more = r.Remaining > 0;
                w.Done(TokenDoneProc, more ? DoneMore : (ushort)0, 0);
                if (more)
                    r.Byte(); // batch separator
            }
        }
    }

    /// <summary>Reads the little-endian fields of a client message.</summary>
    internal class TdsReader
    {
        private readonly byte[] data;
        private int pos;

        public TdsReader(byte[] data)
        {
            this.data = data;
        }

        public int Remaining => data.Length - pos;
        public byte Peek() => data[pos];
        public byte Byte() => data[pos++];
        public void Skip(int count) => pos += count;

        public byte[] Bytes(int count)
        {
            var result = new byte[count];
            Buffer.BlockCopy(data, pos, result, 0, count);
            pos += count;
            return result;
        }

        public ushort UInt16() { pos += 2; return BitConverter.ToUInt16(data, pos - 2); }
        public uint UInt32() { pos += 4; return BitConverter.ToUInt32(data, pos - 4); }
        public ulong UInt64() { pos += 8; return BitConverter.ToUInt64(data, pos - 8); }
        public string Chars(int count) => Encoding.Unicode.GetString(Bytes(count * 2));
        public string BVarChar() => Chars(Byte());

        /// <summary>A login string given by its offset/length pair at the position.</summary>
        public string At(int position)
        {
            int offset = BitConverter.ToUInt16(data, position), length = BitConverter.ToUInt16(data, position + 2);
            return Encoding.Unicode.GetString(data, offset, length * 2);
        }
    }

    /// <summary>Builds the token stream of a reply.</summary>
    internal class TdsWriter
    {
        private readonly MemoryStream buffer = new MemoryStream();

        public int Length => (int)buffer.Length;
        public byte[] ToArray() => buffer.ToArray();
        public void Byte(byte value) => buffer.WriteByte(value);
        public void Bytes(byte[] value) => buffer.Write(value, 0, value.Length);
        public void UInt16(ushort value) => Bytes(BitConverter.GetBytes(value));
        public void Int32(int value) => Bytes(BitConverter.GetBytes(value));
        public void Int64(long value) => Bytes(BitConverter.GetBytes(value));

        public void BVarChar(string value)
        {
            value = value ?? "";
            Byte((byte)value.Length);
            Bytes(Encoding.Unicode.GetBytes(value));
        }

        public void UsVarChar(string value)
        {
            UInt16((ushort)value.Length);
            Bytes(Encoding.Unicode.GetBytes(value));
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            Byte(0xE3);
            UInt16((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
            Byte(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue)
        {
            Byte(0xE3);
            UInt16((ushort)(3 + newValue.Length + oldValue.Length));
            Byte(type);
            Byte((byte)newValue.Length);
            Bytes(newValue);
            Byte((byte)oldValue.Length);
            Bytes(oldValue);
        }

        public void Error(int number, byte severity, string message)
        {
            var body = new TdsWriter();
            body.Int32(number);
            body.Byte(1);
            body.Byte(severity);
            body.UsVarChar(message);
            body.BVarChar("SQL Server stand-in");
            body.BVarChar("");
            body.Int32(1);
            Byte(0xAA);
            UInt16((ushort)body.Length);
            Bytes(body.ToArray());
        }

        public void Done(byte token, ushort status, long rowCount)
        {
            Byte(token);
            UInt16(status);
            UInt16(0);
            Int64(rowCount);
        }
    }
}
