// Stand-in for SQL Server, which can't be had here: a TDS listener on 127.0.0.1 that answers
// PRELOGIN (no TLS) and LOGIN7, then records each RPC request (procedure name and parameters),
// prints it as one line and answers that one row was affected. No SQL text, no tables.
// Usage: dotnet run --project stubs/SqlServer -- PORT   (0 = a free port)
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using (var server = new SqlServerStandIn(int.Parse(args[0])))
{
    Console.WriteLine($"listening on 127.0.0.1:{server.Port}");
    Thread.Sleep(Timeout.Infinite);
}

public record RpcCall(string Procedure, Dictionary<string, object> Parameters)
{
    public override string ToString() => Procedure + string.Concat(Parameters.Select(p => $" {p.Key}={p.Value}"));
}

public sealed class SqlServerStandIn : IDisposable
{
    private static readonly byte[] PRELOGIN_REPLY = { 0x01, 0x00, 0x06, 0x00, 0x01, 0xFF, 0x02 };
    private static readonly byte[] LOGIN_REPLY =
    {
        0xE3, 0x08, 0x00, 0x07, 0x05, 0x09, 0x04, 0xD0, 0x00, 0x34, 0x00,
        0xAD, 0x0A, 0x00, 0x01, 0x74, 0x00, 0x00, 0x04, 0x00, 0x10, 0x00, 0x00, 0x00,
        0xFD, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
    };
    private static readonly byte[] ONE_ROW_REPLY = { 0xFD, 0x10, 0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

    private readonly TcpListener listener;

    public SqlServerStandIn(int port)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        _ = AcceptAsync();
    }

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;
    public ConcurrentQueue<RpcCall> Calls { get; } = new ConcurrentQueue<RpcCall>();

    public void Dispose() => listener.Stop();

    private async Task AcceptAsync()
    {
        while (true)
        {
            TcpClient client;
            try { client = await listener.AcceptTcpClientAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => Serve(client));
        }
    }

    private void Serve(TcpClient client)
    {
        using (client)
        using (NetworkStream stream = client.GetStream())
        {
            try
            {
                while (true)
                {
                    (byte type, byte[] message) = ReadMessage(stream);
                    // Any other message type, such as a plain SQL batch, throws
                    // NotSupportedException and the catch below ends the connection quietly, where
                    // SQL Server would run it; LOGIN7 gets the fixed reply whatever user or
                    // password it carries, where SQL Server checks them.
                    if (type == 0x12) Reply(stream, PRELOGIN_REPLY);
                    else if (type == 0x10) Reply(stream, LOGIN_REPLY);
                    else if (type == 0x03)
                    {
                        RpcCall call = ReadRpc(message);
                        Calls.Enqueue(call);
                        Console.WriteLine(call);
                        Reply(stream, ONE_ROW_REPLY);
                    }
                    else throw new NotSupportedException($"TDS packet type 0x{type:X2}");
                }
            }
            catch (Exception e) when (e is IOException || e is NotSupportedException) { }
        }
    }

    // A message may span packets: read until the status has the end-of-message bit.
    private static (byte, byte[]) ReadMessage(Stream stream)
    {
        var body = new MemoryStream();
        var header = new byte[8];
        do
        {
            stream.ReadExactly(header);
            var packet = new byte[((header[2] << 8) | header[3]) - 8];
            stream.ReadExactly(packet);
            body.Write(packet);
        } while ((header[1] & 0x01) == 0);
        return (header[0], body.ToArray());
    }

    private static void Reply(Stream stream, byte[] payload)
    {
        int length = payload.Length + 8;
        stream.Write(new byte[] { 0x04, 0x01, (byte)(length >> 8), (byte)length, 0, 0, 1, 0 });
        stream.Write(payload);
    }

    private static RpcCall ReadRpc(byte[] message)
    {
        var reader = new BinaryReader(new MemoryStream(message));
        reader.ReadBytes(reader.ReadInt32() - 4);
        string procedure = ReadChars(reader, reader.ReadUInt16());
        reader.ReadUInt16();
        var parameters = new Dictionary<string, object>();
        while (reader.BaseStream.Position < reader.BaseStream.Length)
        {
            string name = ReadChars(reader, reader.ReadByte());
            reader.ReadByte();
            // Only two parameter types are parsed here; any other, such as a date or decimal that
            // SQL Server accepts, throws, and Serve then drops the connection without a reply.
            parameters[name] = reader.ReadByte() switch
            {
                0x26 => ReadIntN(reader),
                0xE7 => ReadNVarChar(reader),
                byte type => throw new NotSupportedException($"TDS parameter type 0x{type:X2}")
            };
        }
        return new RpcCall(procedure, parameters);
    }

    private static object ReadIntN(BinaryReader reader)
    {
        reader.ReadByte();
        return reader.ReadByte() switch { 0 => null, 1 => reader.ReadByte(), 2 => reader.ReadInt16(), 4 => reader.ReadInt32(), _ => reader.ReadInt64() };
    }

    private static string ReadNVarChar(BinaryReader reader)
    {
        ushort maxLength = reader.ReadUInt16();
        reader.ReadBytes(5);
        if (maxLength != 0xFFFF)
        {
            ushort length = reader.ReadUInt16();
            return length == 0xFFFF ? null : Encoding.Unicode.GetString(reader.ReadBytes(length));
        }
        // PLP: an 8-byte total length, then chunks of a 4-byte length and data, ending with a zero length.
        if (reader.ReadUInt64() == ulong.MaxValue) return null;
        var text = new MemoryStream();
        for (int chunk = reader.ReadInt32(); chunk > 0; chunk = reader.ReadInt32())
        {
            text.Write(reader.ReadBytes(chunk));
        }
        return Encoding.Unicode.GetString(text.ToArray());
    }

    private static string ReadChars(BinaryReader reader, int count) => Encoding.Unicode.GetString(reader.ReadBytes(count * 2));
}
