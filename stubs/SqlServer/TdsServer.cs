// Stand-in of SQL Server: speaks enough TDS on 127.0.0.1 for Microsoft.Data.SqlClient and hands each statement, unchanged, to SQLite.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServer;

public sealed class TdsServer : IDisposable
{
    private const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Rpc = 0x03, Attention = 0x06, TransactionManager = 0x0E, Reply = 0x04;
    private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
    private const int PacketSize = 4096;
    // LCID 0x0409 (en-US), case and accent insensitive, sort id 52.
    private static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];

    private readonly TcpListener _listener;
    private readonly string _connectionString;

    /// <summary>Listens on 127.0.0.1 at the port (0 picks a free one) for the SQLite database file.</summary>
    public TdsServer(string databaseFile, int port)
    {
        _connectionString = new SqliteConnectionStringBuilder { DataSource = databaseFile }.ToString();
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        _ = AcceptAsync();
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    /// <summary>Creates the database file from schema.sql followed by the seed statements.</summary>
    public static void CreateDatabase(string databaseFile, string seedSql)
    {
        using var schema = new StreamReader(typeof(TdsServer).Assembly.GetManifestResourceStream("schema.sql")!);
        using var cn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = databaseFile }.ToString());
        cn.Open();
        using var cmd = cn.CreateCommand();
        cmd.CommandText = schema.ReadToEnd() + "\n" + seedSql;
        cmd.ExecuteNonQuery();
    }

    public void Dispose() => _listener.Stop();

    private async Task AcceptAsync()
    {
        while (true)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(); }
            catch (ObjectDisposedException) { return; }
            catch (SocketException) { return; }
            _ = Task.Run(() => Serve(client));
        }
    }

    private void Serve(TcpClient client)
    {
        using (client)
        using (var stream = client.GetStream())
        using (var db = new SqliteConnection(_connectionString))
        {
            db.Open();
            try
            {
                while (ReadMessage(stream) is var (type, body))
                {
                    var reply = new MemoryStream();
                    var w = new BinaryWriter(reply, Encoding.Unicode);
                    switch (type)
                    {
                        case PreLogin: WritePreLogin(w); break;
                        // Any LOGIN7 is acknowledged without reading its user, password or
                        // database, whereas SQL Server checks the credentials and can refuse the
                        // login.
                        case Login7: WriteLoginAck(w); break;
                        case SqlBatch: Execute(w, db, Encoding.Unicode.GetString(body, HeadersLength(body), body.Length - HeadersLength(body)), []); break;
                        case Rpc: ExecuteRpc(w, db, body); break;
                        // Only the cancel is acknowledged. A batch here runs to completion before
                        // the next message is read, so unlike SQL Server there is never a running
                        // batch to stop.
                        case Attention: WriteDone(w, DoneAttention, 0); break;
                        case TransactionManager: ExecuteTransaction(w, db, body); break;
                        default: return;
                    }
                    WriteMessage(stream, reply.ToArray());
                }
            }
            catch (IOException) { }
        }
    }

    // Packets: type, status (0x01 marks the last of a message), big-endian length with the 8-byte header, spid, id, window.
    private static (byte Type, byte[] Body)? ReadMessage(Stream stream)
    {
        var body = new MemoryStream();
        var header = new byte[8];
        while (true)
        {
            if (!ReadFully(stream, header))
                return null;
            var data = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            if (!ReadFully(stream, data))
                return null;
            body.Write(data);
            if ((header[1] & 0x01) != 0)
                return (header[0], body.ToArray());
        }
    }

    private static bool ReadFully(Stream stream, byte[] buffer)
    {
        try { stream.ReadExactly(buffer); return true; }
        catch (EndOfStreamException) { return false; }
    }

    private static void WriteMessage(Stream stream, byte[] body)
    {
        byte packetId = 1;
        int offset = 0;
        do
        {
            int length = Math.Min(PacketSize - 8, body.Length - offset);
            var packet = new byte[length + 8];
            packet[0] = Reply;
            packet[1] = (byte)(offset + length == body.Length ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
            packet[6] = packetId++;
            body.AsSpan(offset, length).CopyTo(packet.AsSpan(8));
            stream.Write(packet);
            offset += length;
        } while (offset < body.Length);
        stream.Flush();
    }

    // Options VERSION and ENCRYPTION (2: not supported, so nothing is encrypted), then the terminator and their data.
    private static void WritePreLogin(BinaryWriter w)
    {
        w.Write([0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF]);
        w.Write([16, 0, 0, 0, 0, 0]);
        w.Write((byte)2);
    }

    private static void WriteLoginAck(BinaryWriter w)
    {
        // ENVCHANGE: the collation for character data, then the packet size.
        w.Write((byte)0xE3);
        w.Write((ushort)8);
        w.Write((byte)7);
        w.Write((byte)5);
        w.Write(Collation);
        w.Write((byte)0);
        // The size is fixed at 4096 whatever the client asked for in LOGIN7, where SQL Server
        // grants the requested size within its limits.
        var size = PacketSize.ToString();
        w.Write((byte)0xE3);
        w.Write((ushort)(3 + 4 * size.Length));
        w.Write((byte)4);
        WriteBVarChar(w, size);
        WriteBVarChar(w, size);
        // LOGINACK: SQL interface, TDS 7.4, program name and version.
        const string program = "SQL Server stand-in";
        w.Write((byte)0xAD);
        w.Write((ushort)(1 + 4 + 1 + 2 * program.Length + 4));
        w.Write((byte)1);
        w.Write([0x74, 0x00, 0x00, 0x04]);
        WriteBVarChar(w, program);
        w.Write([16, 0, 0, 0]);
        WriteDone(w, 0, 0);
    }

    // ALL_HEADERS starts with its own total length.
    private static int HeadersLength(byte[] body) => BinaryPrimitives.ReadInt32LittleEndian(body);

    // sp_executesql: the statement, the parameter declarations, then the parameter values bound by name.
    private static void ExecuteRpc(BinaryWriter w, SqliteConnection db, byte[] body)
    {
        var r = new BinaryReader(new MemoryStream(body), Encoding.Unicode);
        r.BaseStream.Position = HeadersLength(body);
        // The procedure name or id is read and dropped, so every RPC runs as sp_executesql,
        // whereas SQL Server runs the procedure the RPC names.
        int nameLength = r.ReadUInt16();
        if (nameLength == 0xFFFF)
            r.ReadUInt16();
        else
            r.ReadBytes(nameLength * 2);
        r.ReadUInt16();
        var values = new List<(string Name, object? Value)>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
            // Each parameter's status byte is skipped, so output parameters never get values back
            // as they would from SQL Server.
            r.ReadByte();
            values.Add((name, ReadValue(r)));
        }
        // The first value is the statement; the second, the declarations, is skipped, and the rest
        // are bound by name.
        Execute(w, db, (string)values[0].Value!, values.Skip(2));
    }

    // Requests 5 (begin), 7 (commit) and 8 (rollback) of the connection's one transaction.
    private static void ExecuteTransaction(BinaryWriter w, SqliteConnection db, byte[] body)
    {
        ushort request = BinaryPrimitives.ReadUInt16LittleEndian(body.AsSpan(HeadersLength(body)));
        try
        {
            using var cmd = db.CreateCommand();
            // Any request other than 5 and 7 runs ROLLBACK, and isolation levels and transaction
            // names in the request are ignored; SQL Server handles each request type by its own
            // meaning.
            cmd.CommandText = request == 5 ? "BEGIN" : request == 7 ? "COMMIT" : "ROLLBACK";
            cmd.ExecuteNonQuery();
        }
        catch (SqliteException ex)
        {
            WriteError(w, ex.Message);
            WriteDone(w, DoneError, 0);
            return;
        }
        // ENVCHANGE 8 (begun) gives the new transaction descriptor, 9 (committed) and 10 (rolled back) the old one.
        w.Write((byte)0xE3);
        w.Write((ushort)11);
        w.Write((byte)(request == 5 ? 8 : request == 7 ? 9 : 10));
        if (request != 5)
            w.Write((byte)0);
        w.Write((byte)8);
        w.Write(1L);
        if (request == 5)
            w.Write((byte)0);
        WriteDone(w, 0, 0);
    }

    private static object? ReadValue(BinaryReader r)
    {
        byte type = r.ReadByte();
        switch (type)
        {
            case 0x26: // INTN
                r.ReadByte();
                return r.ReadByte() switch
                {
                    0 => null,
                    1 => (long)r.ReadByte(),
                    2 => (long)r.ReadInt16(),
                    4 => (long)r.ReadInt32(),
                    _ => r.ReadInt64()
                };
            case 0xE7 or 0xEF: // NVARCHAR, NCHAR
                int maxLength = r.ReadUInt16();
                r.ReadBytes(5);
                if (maxLength != 0xFFFF)
                {
                    int length = r.ReadUInt16();
                    return length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
                }
                // nvarchar(max) comes in chunks after its total length.
                if (r.ReadUInt64() == ulong.MaxValue)
                    return null;
                var text = new MemoryStream();
                for (int chunk; (chunk = r.ReadInt32()) != 0;)
                    text.Write(r.ReadBytes(chunk));
                return Encoding.Unicode.GetString(text.ToArray());
            default:
                // An exception here is not caught by Serve, so the connection ends, whereas SQL
                // Server accepts every TDS type.
                throw new NotSupportedException($"TDS type 0x{type:X2} is not supported by the stand-in.");
        }
    }

    private static void Execute(BinaryWriter w, SqliteConnection db, string sql, IEnumerable<(string Name, object? Value)> parameters)
    {
        try
        {
            using var cmd = db.CreateCommand();
            cmd.CommandText = sql;
            foreach (var (name, value) in parameters)
                cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
            using var reader = cmd.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0)
                    continue;
                var rows = new List<object?[]>();
                while (reader.Read())
                {
                    var row = new object?[reader.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                        row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    rows.Add(row);
                }
                WriteRows(w, reader, rows);
                WriteDone(w, DoneMore | DoneCount, rows.Count);
            } while (reader.NextResult());
            WriteDone(w, reader.RecordsAffected >= 0 ? DoneCount : (ushort)0, Math.Max(reader.RecordsAffected, 0));
        }
        catch (SqliteException ex)
        {
            WriteError(w, ex.Message);
            WriteDone(w, DoneError, 0);
        }
    }

    // A column whose values are all integers (or NULL) goes out as int, or bigint when one needs it; any other as nvarchar.
    private static void WriteRows(BinaryWriter w, SqliteDataReader reader, List<object?[]> rows)
    {
        int count = reader.FieldCount;
        var sizes = new byte[count];
        for (int i = 0; i < count; i++)
        {
            var values = rows.Select(row => row[i]).Where(v => v != null).ToList();
            if (values.Count > 0 && values.All(v => v is long))
                sizes[i] = values.All(v => (long)v! is >= int.MinValue and <= int.MaxValue) ? (byte)4 : (byte)8;
        }
        // Each column is sent as int, bigint or nvarchar whatever its stored type, so a REAL value
        // from SQLite reaches the client as text. SQL Server describes each column by its real
        // type.
        w.Write((byte)0x81);
        w.Write((ushort)count);
        for (int i = 0; i < count; i++)
        {
            w.Write(0);
            w.Write((ushort)0x0001);
            if (sizes[i] > 0)
            {
                w.Write((byte)0x26);
                w.Write(sizes[i]);
            }
            else
            {
                w.Write((byte)0xE7);
                w.Write((ushort)8000);
                w.Write(Collation);
            }
            WriteBVarChar(w, reader.GetName(i));
        }
        foreach (var row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < count; i++)
            {
                if (sizes[i] > 0)
                {
                    w.Write(row[i] == null ? (byte)0 : sizes[i]);
                    if (row[i] is long value)
                    {
                        if (sizes[i] == 4) w.Write((int)value);
                        else w.Write(value);
                    }
                }
                else if (row[i] == null)
                    w.Write((ushort)0xFFFF);
                else
                {
                    var text = Encoding.Unicode.GetBytes(Convert.ToString(row[i], System.Globalization.CultureInfo.InvariantCulture)!);
                    w.Write((ushort)text.Length);
                    w.Write(text);
                }
            }
        }
    }

    private static void WriteError(BinaryWriter w, string message)
    {
        const string server = "stand-in";
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * server.Length + 1 + 4));
        w.Write(50000);
        w.Write((byte)1);
        w.Write((byte)16);
        w.Write((ushort)message.Length);
        w.Write(Encoding.Unicode.GetBytes(message));
        WriteBVarChar(w, server);
        WriteBVarChar(w, "");
        w.Write(1);
    }

    private static void WriteDone(BinaryWriter w, ushort status, long count)
    {
        w.Write((byte)0xFD);
        w.Write(status);
        w.Write((ushort)0);
        w.Write(count);
    }

    private static void WriteBVarChar(BinaryWriter w, string value)
    {
        w.Write((byte)value.Length);
        w.Write(Encoding.Unicode.GetBytes(value));
    }
}
