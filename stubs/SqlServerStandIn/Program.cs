// STAND-IN for Microsoft SQL Server, for machines that have none. It is not SQL Server: it speaks
// enough TDS (PRELOGIN with TLS 1.2 inside, LOGIN7, SQL batches, RPC calls) for Microsoft.Data.SqlClient,
// keeps each database in a SQLite file and runs the T-SQL that this project sends and that its
// database script holds, translated to SQLite. It supports no more than the project uses.
//
//   SqlServerStandIn --port 14330 --data DIR [--cert FILE.pfx]
//                    [--login NAME:PASSWORD[:ROLE,...]]... [--create DB=SCRIPT.sql]...
//   SqlServerStandIn --make-cert [--cert FILE.pfx]
//
// --login adds a login; the role sysadmin makes it a server administrator, other roles are its
// database roles in each database created with --create. --create makes the database from the
// script (batches split on go lines, as the setup does) when it does not exist yet. The TLS
// certificate (CN localhost, SAN localhost and 127.0.0.1) is made on first use; its .crt is
// beside the .pfx for a machine to trust.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

public static class Program
{
    public static int Main(string[] args)
    {
        int port = 14330;
        string data = "standin-data";
        string certFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cdb-sqlstandin", "localhost.pfx");
        bool makeCertOnly = false;
        var logins = new List<(string Name, string Password, string[] Roles)>();
        var creates = new List<(string Db, string Script)>();
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[++i]); break;
                case "--data": data = args[++i]; break;
                case "--cert": certFile = args[++i]; break;
                case "--make-cert": makeCertOnly = true; break;
                case "--login":
                {
                    var parts = args[++i].Split(':', 3);
                    logins.Add((parts[0], parts[1], parts.Length > 2 ? parts[2].Split(',', StringSplitOptions.RemoveEmptyEntries) : Array.Empty<string>()));
                    break;
                }
                case "--create":
                {
                    var parts = args[++i].Split('=', 2);
                    creates.Add((parts[0], parts[1]));
                    break;
                }
                default:
                    Console.Error.WriteLine($"Unknown argument {args[i]}");
                    return 2;
            }
        }

        var cert = LoadOrCreateCertificate(certFile);
        if (makeCertOnly)
        {
            Console.WriteLine(Path.ChangeExtension(certFile, ".crt"));
            return 0;
        }

        var server = new Server(data);
        foreach (var (name, password, roles) in logins)
            server.SetLogin(name, password, roles.Contains("sysadmin", StringComparer.OrdinalIgnoreCase));
        foreach (var (db, script) in creates)
        {
            if (!server.Exists(db))
            {
                server.CreateDatabase(db);
                RunScript(server, db, script);
            }
            foreach (var (name, _, roles) in logins.Where(l => !l.Roles.Contains("sysadmin", StringComparer.OrdinalIgnoreCase)))
                server.GrantLogin(db, name, roles);
        }

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new TdsSession(client, server, cert).Run()) { IsBackground = true }.Start();
        }
    }

    /// <summary>Runs a script file batch by batch, split on go lines.</summary>
    public static void RunScript(Server server, string db, string scriptFile)
    {
        var batches = Regex.Split(File.ReadAllText(scriptFile), @"^\s*go\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
        using var engine = new Engine(server, new Login("sa", "", true), db, new NullSink());
        foreach (var batch in batches.Where(b => !string.IsNullOrWhiteSpace(b)))
        {
            try
            {
                engine.ExecuteBatch(batch);
            }
            catch (TSqlError e)
            {
                throw new InvalidOperationException($"Script {scriptFile} failed: {e.Message}\n{batch}", e);
            }
        }
    }

    private sealed class NullSink : IResultSink
    {
        public void ResultSet(List<(string Name, TdsType Type)> columns, List<object[]> rows) { }
        public void Done(long? count, bool inProc, bool select = false) { }
        public void Info(string message) { }
        public void DatabaseChanged(string newDb, string oldDb) { }
    }

    private static X509Certificate2 LoadOrCreateCertificate(string pfx)
    {
        if (!File.Exists(pfx))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(pfx)));
            using var key = RSA.Create(2048);
            var req = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var san = new SubjectAlternativeNameBuilder();
            san.AddDnsName("localhost");
            san.AddIpAddress(IPAddress.Loopback);
            req.CertificateExtensions.Add(san.Build());
            req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.KeyCertSign, false));
            req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            using var created = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));
            File.WriteAllBytes(pfx, created.Export(X509ContentType.Pfx));
            File.WriteAllText(Path.ChangeExtension(pfx, ".crt"), created.ExportCertificatePem());
        }
        return X509CertificateLoader.LoadPkcs12FromFile(pfx, null);
    }
}
