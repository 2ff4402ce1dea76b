// SQL Server stand-in. SQL Server cannot be had on these machines, so this small server takes its place
// for the project's "sql" paths: it speaks the TDS protocol as Mono's System.Data.SqlClient uses it
// (pre-login without encryption, login, SQL batches, RPC calls, transaction requests) on 127.0.0.1 and
// a port it is given, and keeps the data in a SQLite file, handing it each statement after the least
// rewriting that T-SQL needs there. Stored procedures are kept in a table of that file and their bodies
// run with the call's parameters. It is not SQL Server: only what the project sends is understood.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public class TdsServer
    {
        private readonly TcpListener _listener;
        private readonly string _databaseFile;

        public TdsServer(string databaseFile, int port)
        {
            _databaseFile = databaseFile;
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn.exe <database file> <port>");
                Environment.Exit(2);
            }
            new TdsServer(args[0], int.Parse(args[1])).Start();
            Console.WriteLine("SQL Server stand-in on 127.0.0.1:{0}, data in {1}; Ctrl+C stops it.", args[1], args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Listens on a background thread, which ends with the process.</summary>
        public void Start()
        {
            SqlBatchRunner.RegisterFunctions();
            using (var runner = new SqlBatchRunner(_databaseFile))
            {
                runner.CreateProcedureTable();
            }
            _listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var runner = new SqlBatchRunner(_databaseFile))
            {
                var connection = new TdsConnection(stream, runner);
                try
                {
                    connection.Run();
                }
                catch (IOException)
                {
                    // The client closed the connection.
                }
            }
        }
    }

    /// <summary>One client connection: reads TDS messages and answers each.</summary>
    internal class TdsConnection
    {
        private const byte SqlBatch = 1, Rpc = 3, Attention = 6, TransactionManager = 14, Login7 = 16, PreLogin = 18;
        private const ushort SpExecuteSql = 10;

        private readonly Stream _stream;
        private readonly SqlBatchRunner _runner;
        private int _packetSize = 4096;
        private long _transactionId;

        public TdsConnection(Stream stream, SqlBatchRunner runner)
        {
            _stream = stream;
            _runner = runner;
        }

        public void Run()
        {
            while (true)
            {
                byte type, status;
                byte[] message = ReadMessage(out type, out status);
                // A connection taken again from the client's pool asks for a reset: an open
                // transaction ends there, as on SQL Server.
                if ((status & 0x18) != 0 && _runner.InTransaction)
                {
                    // Either reset bit leads here, 0x10 included, after which SQL Server keeps the
                    // open transaction; apart from this rollback, no session state such as SET
                    // options is reset.
                    _runner.Rollback();
                }
                var reply = new TdsWriter();
                switch (type)
                {
                    case PreLogin:
                        WritePreLoginReply(reply);
                        Send(reply, 4);
                        continue;
                    case Login7:
                        WriteLoginReply(message, reply);
                        break;
                    case SqlBatch:
                        var batch = new BinaryReader(new MemoryStream(message));
                        SkipAllHeaders(batch);
                        _runner.RunBatch(ReadUnicode(batch, (message.Length - (int)batch.BaseStream.Position) / 2), null, reply);
                        break;
                    case Rpc:
                        RunRpc(message, reply);
                        break;
                    case TransactionManager:
                        RunTransactionRequest(message, reply);
                        break;
                    case Attention:
                        reply.Done(0x20, 0, 0);
                        break;
                    default:
                        throw new IOException("Unsupported TDS message type " + type);
                }
                Send(reply, 4);
            }
        }

        private byte[] ReadMessage(out byte type, out byte status)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            do
            {
                ReadExactly(header, 8);
                type = header[0];
                status = header[1];
                int length = (header[2] << 8) | header[3];
                var body = new byte[length - 8];
                ReadExactly(body, body.Length);
                message.Write(body, 0, body.Length);
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private void ReadExactly(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = _stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
        }

        private void Send(TdsWriter reply, byte type)
        {
            byte[] data = reply.ToArray();
            int chunk = _packetSize - 8, offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(chunk, data.Length - offset);
                bool last = offset + length >= data.Length;
                var packet = new byte[length + 8];
                packet[0] = type;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                // Bytes 4 and 5 stay zero, where SQL Server puts the session's SPID.
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, length);
                _stream.Write(packet, 0, packet.Length);
                offset += length;
            } while (offset < data.Length);
            _stream.Flush();
        }

        private static void WritePreLoginReply(TdsWriter reply)
        {
            // Options: version (6 bytes), encryption (1 byte: not supported), instance (1 byte),
            // thread id (0 bytes), MARS (1 byte: off); offsets count from the start of the message.
            byte[][] options = { new byte[] { 11, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                reply.Byte((byte)i);
                reply.BigEndianUShort(offset);
                reply.BigEndianUShort(options[i].Length);
                offset += options[i].Length;
            }
            reply.Byte(0xFF);
            foreach (var option in options)
            {
                reply.Bytes(option);
            }
        }

        private void WriteLoginReply(byte[] login, TdsWriter reply)
        {
            // Any login is accepted: the user name, password and database in the LOGIN7 record are
            // never read, whereas SQL Server checks them and can refuse the connection.
            _packetSize = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(login, 8)));
            // Only packet size and collation changes are sent, while SQL Server also reports the
            // current database and language in its login reply.
            reply.EnvChange(4, _packetSize.ToString(), _packetSize.ToString());
            reply.EnvChange(7, TdsWriter.Collation, new byte[0]);
            // LOGINACK: SQL interface, TDS 7.4, program name and version.
            const string program = "SQL Server stand-in";
            reply.Byte(0xAD);
            reply.UShort(1 + 4 + 1 + program.Length * 2 + 4);
            reply.Byte(1);
            reply.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            reply.BVarChar(program);
            reply.Bytes(new byte[] { 11, 0, 0, 0 });
            reply.Done(0, 0, 0);
        }

        private static void SkipAllHeaders(BinaryReader reader)
        {
            int total = reader.ReadInt32();
            reader.BaseStream.Position += total - 4;
        }

        private void RunRpc(byte[] message, TdsWriter reply)
        {
            var reader = new BinaryReader(new MemoryStream(message));
            SkipAllHeaders(reader);
            while (reader.BaseStream.Position < message.Length)
            {
                ushort nameLength = reader.ReadUInt16();
                // Procedure ids other than sp_executesql become the name "?", while SQL Server
                // also serves the others, such as sp_prepare and sp_execute.
                string procedure = nameLength == 0xFFFF
                    ? (reader.ReadUInt16() == SpExecuteSql ? "sp_executesql" : "?")
                    : ReadUnicode(reader, nameLength);
                reader.ReadUInt16();
                var parameters = new List<KeyValuePair<string, object>>();
                while (reader.BaseStream.Position < message.Length && message[reader.BaseStream.Position] < 0x80)
                {
                    string name = ReadUnicode(reader, reader.ReadByte());
                    reader.ReadByte();
                    parameters.Add(new KeyValuePair<string, object>(name, TdsValueReader.Read(reader)));
                }
                if (reader.BaseStream.Position < message.Length)
                {
                    reader.ReadByte();
                }
                if (!_runner.RunRpc(procedure, parameters, reply))
                {
                    break;
                }
            }
        }

        private void RunTransactionRequest(byte[] message, TdsWriter reply)
        {
            var reader = new BinaryReader(new MemoryStream(message));
            SkipAllHeaders(reader);
            ushort request = reader.ReadUInt16();
            byte[] descriptor = BitConverter.GetBytes(_transactionId);
            try
            {
                switch (request)
                {
                    case 5:
                        // The isolation level and transaction name that follow a begin request are
                        // not read, and commit and rollback ignore any request to begin a new
                        // transaction, unlike SQL Server.
                        _runner.Begin();
                        descriptor = BitConverter.GetBytes(++_transactionId);
                        reply.EnvChange(8, descriptor, new byte[0]);
                        break;
                    case 7:
                        _runner.Commit();
                        reply.EnvChange(9, new byte[0], descriptor);
                        break;
                    case 8:
                        _runner.Rollback();
                        reply.EnvChange(10, new byte[0], descriptor);
                        break;
                    default:
                        // Save points and distributed transaction requests, which SQL Server
                        // supports, come back here as an error token.
                        throw new NotSupportedException("Transaction request " + request + " is not supported.");
                }
                reply.Done(0, 0, 0);
            }
            catch (Exception ex)
            {
                reply.Error(ex.Message);
                reply.Done(0x02, 0, 0);
            }
        }

        internal static string ReadUnicode(BinaryReader reader, int chars)
        {
            return Encoding.Unicode.GetString(reader.ReadBytes(chars * 2));
        }
    }
}
