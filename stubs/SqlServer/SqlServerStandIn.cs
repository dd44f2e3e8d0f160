// STAND-IN for SQL Server, which can't be had here. A TDS 7.4 listener on a loopback port that
// speaks as much of the protocol as Mono's System.Data.SqlClient uses for the web part's SQL
// provider and SQL annotation connection: PRELOGIN (encryption not supported), LOGIN7 (answered
// with ENVCHANGE, LOGINACK and DONE, whatever the login), SQL batches, RPC (sp_executesql with its
// parameters, or a stored procedure whose SQL text the database keeps in its table "procedures"
// (name, body)) and transaction manager requests (begin, commit, rollback). Every statement runs
// in a SQLite database file through Mono.Data.Sqlite, with the RPC parameters bound by name; rows
// come back as COLMETADATA/ROW/DONE, typed int, float, varbinary(max) or nvarchar(max).
// Usage: mono SqlServerStandIn.exe <port> <database file>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

public sealed class SqlServerStandIn : IDisposable
{
    const int PacketSize = 4096;
    readonly TcpListener listener;
    readonly string database;

    public static void Main(string[] args)
    {
        using (SqlServerStandIn server = new SqlServerStandIn(Int32.Parse(args[0]), args[1]))
        {
            Console.WriteLine("Listening on 127.0.0.1:{0} for {1}", server.Port, args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>Listens on the loopback port given (0: any free one) and serves the database file.</summary>
    public SqlServerStandIn(int port, string database)
    {
        this.database = database;
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(Accept) { IsBackground = true }.Start();
    }

    public int Port
    {
        get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
    }

    public void Dispose()
    {
        listener.Stop();
    }

    void Accept()
    {
        try
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }
        catch (SocketException) { }
        catch (ObjectDisposedException) { }
    }

    // One session: one SQLite connection, one message in, one reply out, until the client leaves.
    void Serve(TcpClient client)
    {
        try
        {
            Session(client);
        }
        catch (IOException) { }
    }

    void Session(TcpClient client)
    {
        using (client)
        using (NetworkStream net = client.GetStream())
        using (SqliteConnection db = new SqliteConnection("Data Source=" + database + ";Version=3;Default Timeout=30"))
        {
            db.Open();
            byte type;
            byte[] message;
            while ((message = Receive(net, out type)) != null)
            {
                MemoryStream reply = new MemoryStream();
                BinaryWriter w = new BinaryWriter(reply, Encoding.Unicode);
                try
                {
                    BinaryReader r = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
                    if (type == 18)
                        PreLogin(w);
                    else if (type == 16)
                        Login(w);
                    else if (type == 6)
                        Done(w, 0xFD, 0x20, 0);
                    else
                    {
                        r.ReadBytes(r.ReadInt32() - 4); // ALL_HEADERS
                        if (type == 1)
                            Execute(db, new string(r.ReadChars((message.Length - (int)r.BaseStream.Position) / 2)), new List<KeyValuePair<string, object>>(), w, 0xFD);
                        else if (type == 3)
                            Rpc(db, r, w);
                        else if (type == 14)
                            TransactionRequest(db, r, w);
                        else
                            throw new NotSupportedException("TDS message type " + type);
                    }
                }
                catch (Exception e)
                {
                    Error(w, e.Message);
                }
                Send(net, reply.ToArray());
            }
        }
    }

    static byte[] Receive(Stream net, out byte type)
    {
        MemoryStream message = new MemoryStream();
        byte[] header = new byte[8];
        type = 0;
        do
        {
            if (!ReadFully(net, header))
                return null;
            type = header[0];
            byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
            if (!ReadFully(net, payload))
                return null;
            message.Write(payload, 0, payload.Length);
        }
        while ((header[1] & 1) == 0);
        return message.ToArray();
    }

    static bool ReadFully(Stream net, byte[] buffer)
    {
        for (int done = 0, n; done < buffer.Length; done += n)
            if ((n = net.Read(buffer, done, buffer.Length - done)) <= 0)
                return false;
        return true;
    }

    // Tabular result packets of at most PacketSize bytes, the last one marked end of message.
    static void Send(Stream net, byte[] reply)
    {
        byte id = 1;
        for (int offset = 0; offset < reply.Length || offset == 0; id++)
        {
            int length = Math.Min(PacketSize - 8, reply.Length - offset);
            bool last = offset + length == reply.Length;
            byte[] packet = new byte[length + 8];
            packet[0] = 4;
            packet[1] = (byte)(last ? 1 : 0);
            packet[2] = (byte)(packet.Length >> 8);
            packet[3] = (byte)packet.Length;
            packet[6] = id;
            Array.Copy(reply, offset, packet, 8, length);
            net.Write(packet, 0, packet.Length);
            offset += length;
            if (last)
                break;
        }
    }

    // VERSION, ENCRYPTION (2: not supported), INSTOPT, THREADID, MARS (off).
    static void PreLogin(BinaryWriter w)
    {
        byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; offset += options[i].Length, i++)
            w.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
        w.Write((byte)0xFF);
        foreach (byte[] option in options)
            w.Write(option);
    }

    static void Login(BinaryWriter w)
    {
        EnvChange(w, 1, BVarChar("master"), BVarChar("master"));
        EnvChange(w, 7, new byte[] { 5, 0x09, 0x04, 0xD0, 0x00, 0x34 }, new byte[] { 0 });
        EnvChange(w, 4, BVarChar(PacketSize.ToString(CultureInfo.InvariantCulture)), BVarChar(PacketSize.ToString(CultureInfo.InvariantCulture)));
        byte[] name = BVarChar("SqlServerStandIn");
        w.Write((byte)0xAD);
        w.Write((ushort)(1 + 4 + name.Length + 4));
        w.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 });
        w.Write(name);
        w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
        Done(w, 0xFD, 0, 0);
    }

    // sp_executesql (procedure id 10): its @stmt runs with the other parameters; a procedure by
    // name: its body from the table "procedures" runs with the parameters.
    static void Rpc(SqliteConnection db, BinaryReader r, BinaryWriter w)
    {
        ushort nameLength = r.ReadUInt16();
        string procedure = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : new string(r.ReadChars(nameLength));
        r.ReadUInt16(); // option flags
        List<KeyValuePair<string, object>> args = new List<KeyValuePair<string, object>>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            string name = new string(r.ReadChars(r.ReadByte()));
            r.ReadByte(); // status
            args.Add(new KeyValuePair<string, object>(name, Value(r)));
        }
        string sql;
        if (procedure == "sp_executesql")
        {
            sql = (string)args[0].Value;
            args.RemoveRange(0, Math.Min(2, args.Count));
        }
        else
        {
            using (SqliteCommand find = db.CreateCommand())
            {
                find.CommandText = "SELECT body FROM procedures WHERE name = @name";
                find.Parameters.AddWithValue("@name", procedure);
                sql = find.ExecuteScalar() as string;
            }
            if (sql == null)
                throw new InvalidOperationException("Could not find stored procedure '" + procedure + "'.");
        }
        Execute(db, sql, args, w, 0xFF);
        w.Write((byte)0x79); // RETURNSTATUS
        w.Write(0);
        Done(w, 0xFE, 0, 0);
    }

    // One RPC parameter value: TYPE_INFO, then the value in that type.
    static object Value(BinaryReader r)
    {
        byte type = r.ReadByte();
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: // INTN, BITN, FLTN
                r.ReadByte();
                byte size = r.ReadByte();
                if (size == 0)
                    return null;
                if (type == 0x6D)
                    return size == 4 ? (object)r.ReadSingle() : r.ReadDouble();
                return size == 8 ? r.ReadInt64() : size == 4 ? r.ReadInt32() : size == 2 ? r.ReadInt16() : (long)r.ReadByte();
            case 0x22: case 0x23: case 0x63: // IMAGE, TEXT, NTEXT
                r.ReadInt32();
                if (type != 0x22)
                    r.ReadBytes(5);
                int length = r.ReadInt32();
                return length == -1 ? null : Typed(type, r.ReadBytes(length));
            case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF: // (VAR)BINARY, (VAR)CHAR, N(VAR)CHAR
                ushort max = r.ReadUInt16();
                if (type != 0xA5 && type != 0xAD)
                    r.ReadBytes(5);
                if (max != 0xFFFF)
                {
                    ushort count = r.ReadUInt16();
                    return count == 0xFFFF ? null : Typed(type, r.ReadBytes(count));
                }
                if (r.ReadUInt64() == UInt64.MaxValue)
                    return null;
                MemoryStream plp = new MemoryStream();
                for (int chunk; (chunk = r.ReadInt32()) != 0; )
                    plp.Write(r.ReadBytes(chunk), 0, chunk);
                return Typed(type, plp.ToArray());
            default:
                throw new NotSupportedException("TDS parameter type 0x" + type.ToString("X2"));
        }
    }

    static object Typed(byte type, byte[] data)
    {
        if (type == 0x22 || type == 0xA5 || type == 0xAD)
            return data;
        return type == 0x63 || type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(data) : Encoding.GetEncoding(1252).GetString(data);
    }

    // Runs the statements in SQLite and writes each result set and the rows affected.
    static void Execute(SqliteConnection db, string sql, List<KeyValuePair<string, object>> args, BinaryWriter w, byte doneToken)
    {
        using (SqliteCommand command = db.CreateCommand())
        {
            // SQLite takes the T-SQL type names but not their (max) length.
            command.CommandText = Regex.Replace(sql, @"\(\s*max\s*\)", String.Empty, RegexOptions.IgnoreCase);
            foreach (KeyValuePair<string, object> arg in args)
                command.Parameters.AddWithValue(arg.Key, arg.Value ?? DBNull.Value);
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount == 0)
                        continue;
                    List<object[]> rows = new List<object[]>();
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                    Rows(reader, rows, w);
                    Done(w, doneToken, 0x11, rows.Count);
                }
                while (reader.NextResult());
                Done(w, doneToken, (ushort)(reader.RecordsAffected >= 0 ? 0x10 : 0), Math.Max(0, reader.RecordsAffected));
            }
        }
    }

    // COLMETADATA, then one ROW a row. A column's type follows its first value that is not null,
    // else its declared type.
    static void Rows(SqliteDataReader reader, List<object[]> rows, BinaryWriter w)
    {
        char[] kinds = new char[reader.FieldCount];
        w.Write((byte)0x81);
        w.Write((ushort)kinds.Length);
        for (int i = 0; i < kinds.Length; i++)
        {
            object first = null;
            foreach (object[] row in rows)
                if (first == null && !(row[i] is DBNull))
                    first = row[i];
            string declared = (reader.GetDataTypeName(i) ?? String.Empty).ToUpperInvariant();
            kinds[i] = first is byte[] || (first == null && (declared.Contains("BLOB") || declared.Contains("BINARY"))) ? 'b'
                : first is long || first is int || first is bool || (first == null && declared.Contains("INT")) ? 'i'
                : first is double || first is float ? 'f' : 's';
            w.Write(0);
            w.Write((ushort)1); // nullable
            if (kinds[i] == 'i' || kinds[i] == 'f')
                w.Write(new byte[] { (byte)(kinds[i] == 'i' ? 0x26 : 0x6D), (byte)(kinds[i] == 'i' ? 4 : 8) });
            else if (kinds[i] == 'b')
                w.Write(new byte[] { 0xA5, 0xFF, 0xFF });
            else
                w.Write(new byte[] { 0xE7, 0xFF, 0xFF, 0x09, 0x04, 0xD0, 0x00, 0x34 });
            w.Write(BVarChar(reader.GetName(i)));
        }
        foreach (object[] row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < kinds.Length; i++)
            {
                bool isNull = row[i] is DBNull;
                if (kinds[i] == 'i' || kinds[i] == 'f')
                {
                    w.Write((byte)(isNull ? 0 : kinds[i] == 'i' ? 4 : 8));
                    if (!isNull && kinds[i] == 'i')
                        w.Write(Convert.ToInt32(row[i], CultureInfo.InvariantCulture));
                    else if (!isNull)
                        w.Write(Convert.ToDouble(row[i], CultureInfo.InvariantCulture));
                    continue;
                }
                if (isNull)
                {
                    w.Write(UInt64.MaxValue);
                    continue;
                }
                byte[] data = kinds[i] == 'b' && row[i] is byte[] ? (byte[])row[i] : Encoding.Unicode.GetBytes(Convert.ToString(row[i], CultureInfo.InvariantCulture));
                w.Write((ulong)data.Length);
                if (data.Length > 0)
                {
                    w.Write(data.Length);
                    w.Write(data);
                }
                w.Write(0);
            }
        }
    }

    // Begin (5), commit (7) and rollback (8) of a local transaction, run by SQLite.
    static void TransactionRequest(SqliteConnection db, BinaryReader r, BinaryWriter w)
    {
        ushort request = r.ReadUInt16();
        string[] statements = { "BEGIN", null, "COMMIT", "ROLLBACK" };
        if (request < 5 || request > 8 || request == 6)
            throw new NotSupportedException("Transaction manager request " + request);
        using (SqliteCommand command = db.CreateCommand())
        {
            command.CommandText = statements[request - 5];
            command.ExecuteNonQuery();
        }
        byte[] descriptor = { 8, 1, 0, 0, 0, 0, 0, 0, 0 };
        if (request == 5)
            EnvChange(w, 8, descriptor, new byte[] { 0 });
        else
            EnvChange(w, (byte)(request + 2), new byte[] { 0 }, descriptor);
        Done(w, 0xFD, 0, 0);
    }

    static byte[] BVarChar(string text)
    {
        byte[] chars = Encoding.Unicode.GetBytes(text);
        byte[] value = new byte[chars.Length + 1];
        value[0] = (byte)text.Length;
        chars.CopyTo(value, 1);
        return value;
    }

    static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(1 + newValue.Length + oldValue.Length));
        w.Write(type);
        w.Write(newValue);
        w.Write(oldValue);
    }

    static void Done(BinaryWriter w, byte token, ushort status, long count)
    {
        w.Write(token);
        w.Write(status);
        w.Write((ushort)0);
        w.Write(count);
    }

    // ERROR (severity 16) and a DONE that marks the error.
    static void Error(BinaryWriter w, string message)
    {
        byte[] text = Encoding.Unicode.GetBytes(message);
        byte[] server = BVarChar("SqlServerStandIn");
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + text.Length + server.Length + 1 + 4));
        w.Write(50000);
        w.Write(new byte[] { 1, 16 });
        w.Write((ushort)message.Length);
        w.Write(text);
        w.Write(server);
        w.Write((byte)0);
        w.Write(0);
        Done(w, 0xFD, 2, 0);
    }
}
