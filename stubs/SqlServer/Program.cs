// Stand-in for SQL Server (not the real thing): listens for TDS on loopback and keeps the data in a SQLite file.
// Usage: SqlServer <database file> <schema.sql> <port>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

static class Program
{
    static string dbPath;

    static int Main(string[] args)
    {
        if (args.Length != 3) { Console.Error.WriteLine("usage: SqlServer <database file> <schema.sql> <port>"); return 2; }
        dbPath = Path.GetFullPath(args[0]);
        if (!File.Exists(dbPath))
        {
            try { using var db = Open(); using var cmd = db.CreateCommand(); cmd.CommandText = Sql.Schema(File.ReadAllText(args[1])); cmd.ExecuteNonQuery(); }
            catch { SqliteConnection.ClearAllPools(); File.Delete(dbPath); throw; }
        }
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[2]));
        listener.Start();
        Console.WriteLine("SqlServer stand-in listening on 127.0.0.1:" + args[2]);
        // Session ids count up from 51 and are never reused, unlike SQL Server, which reuses the
        // ids of closed sessions.
        for (int spid = 51; ; spid++)
        {
            var client = listener.AcceptTcpClient();
            var session = new Session(client, (ushort)spid);
            new Thread(session.Run) { IsBackground = true }.Start();
        }
    }

    public static SqliteConnection Open()
    {
        var db = new SqliteConnection("Data Source=" + dbPath);
        db.Open();
        return db;
    }
}

/// <summary>One client connection: reads TDS messages, answers each one.</summary>
sealed class Session
{
    readonly TcpClient client;
    readonly ushort spid;
    NetworkStream net;
    int packetSize = 4096;
    byte packetId;

    public Session(TcpClient client, ushort spid) { this.client = client; this.spid = spid; }

    public void Run()
    {
        try
        {
            using (client)
            using (var db = Program.Open())
            {
                net = client.GetStream();
                while (ReadMessage(out byte type, out byte[] payload)) Handle(db, type, payload);
            }
        }
        catch (IOException) { }                          // client went away
        catch (Exception e) { Console.Error.WriteLine("session " + spid + ": " + e); }
    }

    /// <summary>Reads packets up to the one marked end-of-message. The reset-connection status bits need no work here.</summary>
    bool ReadMessage(out byte type, out byte[] payload)
    {
        var header = new byte[8];
        var body = new MemoryStream();
        type = 0; payload = null;
        do
        {
            if (net.ReadAtLeast(header, 8, throwOnEndOfStream: false) < 8) return false;
            type = header[0];
            var chunk = new byte[(header[2] << 8 | header[3]) - 8];
            net.ReadExactly(chunk);
            body.Write(chunk);
        } while ((header[1] & 0x01) == 0);
        payload = body.ToArray();
        return true;
    }

    void Handle(SqliteConnection db, byte type, byte[] p)
    {
        var tw = new TokenWriter();
        switch (type)
        {
            case 0x12: Send(PreLogin()); return;
            case 0x10:                                   // LOGIN7: any user and password are accepted
            {
                packetSize = Math.Clamp(BitConverter.ToInt32(p, 8), 512, 32767);
                string database = Encoding.Unicode.GetString(p, BitConverter.ToUInt16(p, 68), 2 * BitConverter.ToUInt16(p, 70));
                // The requested database name is only echoed back and every session uses the one
                // SQLite file; a database that does not exist is not refused, as SQL Server
                // refuses it at login.
                tw.EnvChange(1, database.Length > 0 ? database : "master", "master");
                tw.EnvCollation();
                tw.EnvChange(2, "us_english", "");
                tw.LoginAck();
                tw.EnvChange(4, packetSize.ToString(), "4096");
                tw.Done(0xFD, 0, 0, 0);
                break;
            }
            case 0x01:                                   // SQL batch: ALL_HEADERS, then the text
            {
                int skip = BitConverter.ToInt32(p, 0);
                Sql.Run(db, Encoding.Unicode.GetString(p, skip, p.Length - skip), new(), false, tw);
                break;
            }
            case 0x03:                                   // RPC: only sp_executesql
            {
                List<(string Name, object Value)> args;
                string proc;
                try { args = RpcReader.Parameters(p, out proc); }
                catch (Exception e) { tw.Error(50000, e.Message); tw.Done(0xFE, TokenWriter.DoneError, 0, 0); break; }
                if (!proc.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase) || args.Count == 0 || !(args[0].Value is string stmt))
                {
                    tw.Error(2812, "Could not find stored procedure '" + proc + "'.");
                    tw.Done(0xFE, TokenWriter.DoneError, 0, 0);
                    break;
                }
                Sql.Run(db, stmt, args.GetRange(Math.Min(2, args.Count), args.Count - Math.Min(2, args.Count)), true, tw);
                break;
            }
            case 0x06: tw.Done(0xFD, TokenWriter.DoneAttn, 0, 0); break;   // ATTENTION: the answer was already sent whole
            default:
                tw.Error(50000, $"TDS message type 0x{type:X2} is not supported by this stand-in");
                tw.Done(0xFD, TokenWriter.DoneError, 0, 0);
                break;
        }
        Send(tw.ToArray());
    }

    /// <summary>PRELOGIN answer: version, encryption NOT_SUP (clear text), no instance, no MARS.</summary>
    static byte[] PreLogin()
    {
        byte[] data = { 11, 0, 0, 1, 0, 0, /* encryption */ 2, /* instance */ 0, /* MARS */ 0 };
        var ms = new MemoryStream();
        (byte token, int offset, int length)[] options = { (0, 0, 6), (1, 6, 1), (2, 7, 1), (4, 8, 1) };
        int start = options.Length * 5 + 1;
        foreach (var (token, offset, length) in options)
            ms.Write(new[] { token, (byte)((start + offset) >> 8), (byte)(start + offset), (byte)(length >> 8), (byte)length });
        ms.WriteByte(0xFF);
        ms.Write(data);
        return ms.ToArray();
    }

    /// <summary>Sends a response as packets of type 4 (tabular result) no larger than the agreed packet size.</summary>
    void Send(byte[] data)
    {
        int off = 0;
        do
        {
            int n = Math.Min(packetSize - 8, data.Length - off);
            bool last = off + n == data.Length;
            var packet = new byte[n + 8];
            packet[0] = 0x04; packet[1] = (byte)(last ? 1 : 0);
            packet[2] = (byte)((n + 8) >> 8); packet[3] = (byte)(n + 8);
            packet[4] = (byte)(spid >> 8); packet[5] = (byte)spid;
            packet[6] = ++packetId;
            Buffer.BlockCopy(data, off, packet, 8, n);
            net.Write(packet);
            off += n;
        } while (off < data.Length);
    }
}
