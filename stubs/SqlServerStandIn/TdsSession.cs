// Part of the SQL Server STAND-IN (see Program.cs): one client connection, from PRELOGIN and the
// TLS handshake through LOGIN7 to SQL batches and RPC requests.
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SqlServerStandIn;

public sealed class TdsSession : IResultSink
{
    private readonly TcpClient _client;
    private readonly Server _server;
    private readonly X509Certificate2 _cert;
    private TdsStream _io;
    private TdsWriter _out = new();
    private Engine _engine;
    private string _loginDb;
    private bool _inRpcReply;

    public TdsSession(TcpClient client, Server server, X509Certificate2 cert)
    {
        _client = client;
        _server = server;
        _cert = cert;
    }

    public void Run()
    {
        using var client = _client;
        var net = _client.GetStream();
        _io = new TdsStream(net);
        try
        {
            var pre = _io.ReadMessage(out byte type, out _);
            if (pre == null || type != PacketType.PreLogin) return;
            byte clientEncryption = PreLoginOption(pre, 0x01) is { Length: > 0 } e ? e[0] : (byte)0;
            // A client that asks for no encryption (0) is answered with 3 here, so TLS covers the
            // whole session, while SQL Server without forced encryption answers 0 and encrypts
            // only the LOGIN7 packet.
            byte encryption = clientEncryption == 2 ? (byte)2 : clientEncryption == 0 ? (byte)3 : (byte)1;
            _io.WriteMessage(PacketType.Reply, PreLoginReply(encryption));
            if (encryption != 2)
            {
                var wrapper = new PreLoginTlsStream(net);
                var ssl = new SslStream(wrapper, false);
                ssl.AuthenticateAsServer(new SslServerAuthenticationOptions
                {
                    ServerCertificate = _cert,
                    EnabledSslProtocols = SslProtocols.Tls12,
                    ClientCertificateRequired = false,
                });
                wrapper.HandshakeDone = true;
                _io.Inner = ssl;
            }

            var login = _io.ReadMessage(out type, out _);
            if (login == null || type != PacketType.Login7 || !Login(login)) return;

            while (true)
            {
                var msg = _io.ReadMessage(out type, out bool reset);
                if (msg == null) return;
                if (reset) _engine.Reset(_loginDb);
                Handle(type, msg);
                _io.WriteMessage(PacketType.Reply, _out.ToArray());
                _out = new TdsWriter();
            }
        }
        catch (Exception e) when (e is IOException or AuthenticationException or SocketException or ObjectDisposedException)
        {
        }
        finally
        {
            _engine?.Dispose();
        }
    }

    private static byte[] PreLoginOption(byte[] data, byte option)
    {
        for (int i = 0; i < data.Length && data[i] != 0xFF; i += 5)
        {
            if (data[i] != option) continue;
            int offset = data[i + 1] << 8 | data[i + 2], length = data[i + 3] << 8 | data[i + 4];
            return data.AsSpan(offset, length).ToArray();
        }
        return null;
    }

    private static byte[] PreLoginReply(byte encryption)
    {
        var options = new (byte Token, byte[] Data)[]
        {
            (0x00, new byte[] { 16, 0, 0x03, 0xE8, 0, 0 }),
            (0x01, new[] { encryption }),
            (0x02, new byte[] { 0 }),
            (0x03, new byte[4]),
            (0x04, new byte[] { 0 }),
        };
        var w = new List<byte>();
        int offset = options.Length * 5 + 1;
        foreach (var (token, data) in options)
        {
            w.AddRange(new[] { token, (byte)(offset >> 8), (byte)offset, (byte)(data.Length >> 8), (byte)data.Length });
            offset += data.Length;
        }
        w.Add(0xFF);
        foreach (var (_, data) in options) w.AddRange(data);
        return w.ToArray();
    }

    private bool Login(byte[] msg)
    {
        var r = new TdsReader(msg);
        r.Pos = 8;
        int packetSize = r.Int();
        string Field(int at, bool password = false)
        {
            int offset = BitConverter.ToUInt16(msg, at), length = BitConverter.ToUInt16(msg, at + 2) * 2;
            var bytes = msg.AsSpan(offset, length).ToArray();
            if (password)
                for (int i = 0; i < bytes.Length; i++)
                {
                    byte b = (byte)(bytes[i] ^ 0xA5);
                    bytes[i] = (byte)((b << 4) | (b >> 4));
                }
            return Encoding.Unicode.GetString(bytes);
        }
        // Only a SQL login by name and password is checked in this stub, whereas SQL Server also
        // accepts integrated and other authentication.
        string user = Field(40), password = Field(44, true), database = Field(68);

        var login = _server.FindLogin(user);
        if (login == null || login.Password != password)
        {
            _out.Error(new TSqlError(18456, $"Login failed for user '{user}'.", 14));
            _out.Done(0xFD, 0x02, null);
            _io.WriteMessage(PacketType.Reply, _out.ToArray());
            return false;
        }
        _loginDb = string.IsNullOrEmpty(database) ? "master" : database;
        try
        {
            _engine = new Engine(_server, login, _loginDb, this);
        }
        catch (TSqlError)
        {
            _out.Error(new TSqlError(4060, $"Cannot open database \"{_loginDb}\" requested by the login. The login failed.", 11));
            _out.Error(new TSqlError(18456, $"Login failed for user '{user}'.", 14));
            _out.Done(0xFD, 0x02, null);
            _io.WriteMessage(PacketType.Reply, _out.ToArray());
            return false;
        }

        var ack = new TdsWriter();
        ack.Byte(1);
        ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        ack.BVarChar("Microsoft SQL Server");
        ack.Bytes(new byte[] { 16, 0, 0x03, 0xE8 });
        _out.Byte(0xAD); _out.UShort((ushort)ack.Length); _out.Bytes(ack.ToArray());
        _out.EnvChange(1, _engine.Database, "master");
        // The collation sent here is fixed, whereas SQL Server reports the collation of the
        // database.
        _out.Byte(0xE3); _out.UShort(8); _out.Byte(7); _out.Byte(5); _out.Bytes(TdsType.Collation); _out.Byte(0);
        if (packetSize >= 512 && packetSize <= 32767)
        {
            _out.EnvChange(4, packetSize.ToString(), _io.PacketSize.ToString());
        }
        _out.Done(0xFD, 0, null);
        _io.WriteMessage(PacketType.Reply, _out.ToArray());
        _out = new TdsWriter();
        if (packetSize >= 512 && packetSize <= 32767) _io.PacketSize = packetSize;
        return true;
    }

    private void Handle(byte type, byte[] msg)
    {
        switch (type)
        {
            case PacketType.SqlBatch:
            {
                var r = new TdsReader(msg);
                r.Pos = r.Int();
                var sql = Encoding.Unicode.GetString(msg, r.Pos, msg.Length - r.Pos);
                try
                {
                    _engine.ExecuteBatch(sql);
                    _out.Done(0xFD, 0, null);
                }
                catch (TSqlError e)
                {
                    _out.Error(e);
                    _out.Done(0xFD, 0x02, null);
                }
                return;
            }
            case PacketType.Rpc:
                Rpc(msg);
                return;
            case PacketType.TransactionManager:
            {
                // Begin (5), commit (7) or rollback (8) of a client transaction, announced back
                // with its descriptor as SQL Server does.
                var r = new TdsReader(msg);
                r.Pos = r.Int();
                int request = r.UShort();
                try
                {
                    // Other requests, such as saving or promoting a transaction, fail here with
                    // error 40000, though SQL Server supports them.
                    _engine.ExecuteBatch(request switch { 5 => "BEGIN TRANSACTION", 7 => "COMMIT TRANSACTION", 8 => "ROLLBACK TRANSACTION",
                        _ => throw new TSqlError(40000, $"Stand-in: transaction request {request} is not supported.") });
                    // The transaction descriptor is always 1 in this stub, while SQL Server gives
                    // each transaction its own.
                    var descriptor = BitConverter.GetBytes(1L);
                    _out.Byte(0xE3);
                    _out.UShort(11);
                    _out.Byte(request switch { 5 => (byte)8, 7 => (byte)9, _ => (byte)10 });
                    if (request == 5) { _out.Byte(8); _out.Bytes(descriptor); _out.Byte(0); }
                    else { _out.Byte(0); _out.Byte(8); _out.Bytes(descriptor); }
                    _out.Done(0xFD, 0, null);
                }
                catch (TSqlError e)
                {
                    _out.Error(e);
                    _out.Done(0xFD, 0x02, null);
                }
                return;
            }
            case PacketType.Attention:
                _out.Done(0xFD, 0x20, null);
                return;
            default:
                _out.Error(new TSqlError(40000, $"Stand-in: TDS request type 0x{type:X2} is not supported."));
                _out.Done(0xFD, 0x02, null);
                return;
        }
    }

    private void Rpc(byte[] msg)
    {
        try
        {
            RpcCall(msg);
        }
        catch (TSqlError e)
        {
            _out.Error(e);
            _out.Done(0xFE, 0x02, null);
        }
    }

    private void RpcCall(byte[] msg)
    {
        var r = new TdsReader(msg);
        r.Pos = r.Int();
        int nameLen = r.UShort();
        // Of the procedure ids only 10, sp_executesql, is accepted here, while SQL Server also
        // takes others such as sp_prepare and sp_execute.
        string name = nameLen == 0xFFFF
            ? r.UShort() switch { 10 => "sp_executesql", var id => throw new TSqlError(2812, $"Stand-in: procedure id {id} is not supported.") }
            : Encoding.Unicode.GetString(r.Bytes(nameLen * 2));
        r.UShort();
        var args = new List<ProcArg>();
        while (!r.End)
        {
            var pname = r.BVarChar();
            byte status = r.Byte();
            var ptype = TdsType.Read(r);
            var value = ptype.ReadValue(r);
            args.Add(new ProcArg(pname.Length == 0 ? null : pname, value, (status & 0x01) != 0, ptype));
        }
        // Database and schema prefixes are dropped here, so a qualified name is looked up by its
        // last part only, unlike SQL Server.
        int nameStart = name.LastIndexOf('.');
        if (nameStart >= 0) name = name.Substring(nameStart + 1);
        name = name.Trim('[', ']');

        var outputs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        _inRpcReply = true;
        try
        {
            int ret = _engine.ExecuteProcedure(name, args, outputs);
            _out.Byte(0x79);
            _out.Int(ret);
            ushort ordinal = 0;
            foreach (var a in args)
            {
                ordinal++;
                if (!a.IsOutput) continue;
                _out.Byte(0xAC);
                _out.UShort(ordinal);
                _out.BVarChar(a.Name);
                _out.Byte(0x01);
                _out.Int(0);
                _out.UShort(0x0009);
                a.Type.Write(_out);
                a.Type.WriteValue(_out, outputs.TryGetValue(a.Name ?? "", out var v) ? v : a.Value);
            }
            _out.Done(0xFE, 0, null);
        }
        finally
        {
            _inRpcReply = false;
        }
    }

    // ---------------------------------------------------------------- IResultSink

    public void ResultSet(List<(string Name, TdsType Type)> columns, List<object[]> rows)
    {
        _out.ColMetadata(columns);
        foreach (var row in rows)
        {
            _out.Byte(0xD1);
            for (int k = 0; k < columns.Count; k++) columns[k].Type.WriteValue(_out, row[k]);
        }
    }

    public void Done(long? count, bool inProc, bool select = false) =>
        _out.Done(inProc || _inRpcReply ? (byte)0xFF : (byte)0xFD, 0x01, count, select ? (ushort)0xC1 : (ushort)0xC5);

    public void Info(string message) => _out.Error(new TSqlError(0, message ?? "", 0), info: true);

    public void DatabaseChanged(string newDb, string oldDb) => _out.EnvChange(1, newDb, oldDb);
}
