using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace TestSupport;

/// <summary>
/// Starts the SQL Server stand-in (stubs/SqlServerStandIn) on a free port with its own data folder,
/// the logins the setup creates and the databases asked for; stops it on Dispose.
/// </summary>
public sealed class SqlStandIn : IDisposable
{
    public const string SaPassword = "SaPassword1", WriterPassword = "WriterPassword", ReaderPassword = "ReaderPassword";

    private readonly Process _process;
    public int Port { get; }
    public string DataDir { get; } = Directory.CreateTempSubdirectory("standin").FullName;

    /// <summary>
    /// Walks up from the test's output folder until CdbSystem.sln is found; if it is absent, Parent
    /// becomes null at the root and the next loop test throws.
    /// </summary>
    public static string RepoRoot
    {
        get
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "CdbSystem.sln"))) dir = dir.Parent!;
            return dir.FullName;
        }
    }

    public static string SystemScript => Path.Combine(RepoRoot, "006_MelvitiaSetup", "SYSTEM", "dldb_mssql_script.sql");

    /// <param name="databases">name=script pairs, created when the stand-in starts.</param>
    public SqlStandIn(params string[] databases) : this(true, databases) { }

    /// <param name="accounts">Whether writer and reader log in beside sa.</param>
    public SqlStandIn(bool accounts, params string[] databases)
    {
        Port = FreePort();
        var dll = Directory.GetFiles(Path.Combine(RepoRoot, "stubs", "SqlServerStandIn", "bin"), "SqlServerStandIn.dll", SearchOption.AllDirectories)
            .OrderByDescending(File.GetLastWriteTimeUtc).First();
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        // Each login is passed as user:password:roles; writer gets dldb_reader and dldb_writer,
        // reader only dldb_reader.
        foreach (var a in new[] { dll, "--port", Port.ToString(), "--data", DataDir, "--login", $"sa:{SaPassword}:sysadmin" }
            .Concat(accounts ? ["--login", $"writer:{WriterPassword}:dldb_reader,dldb_writer", "--login", $"reader:{ReaderPassword}:dldb_reader"] : []))
            psi.ArgumentList.Add(a);
        foreach (var db in databases)
        {
            // Each name=script pair is passed as one --create argument.
            psi.ArgumentList.Add("--create");
            psi.ArgumentList.Add(db);
        }
        _process = Process.Start(psi)!;
        // Only the first stdout line is read; a null line (the process ended) or one without
        // "listening" throws with whatever stderr holds.
        var line = _process.StandardOutput.ReadLine();
        if (line == null || !line.Contains("listening"))
            throw new InvalidOperationException("SQL Server stand-in did not start: " + _process.StandardError.ReadToEnd());
        // Stderr is drained with an empty handler so the child never blocks on a full pipe.
        _process.ErrorDataReceived += (_, _) => { };
        _process.BeginErrorReadLine();
    }

    public string ConnectionString(string user, string password, string database = "dldb") =>
        $"Server=\"127.0.0.1,{Port}\";Database=\"{database}\";User Id=\"{user}\";Password=\"{password}\";Encrypt=True;";

    /// <summary>
    /// Records every port returned in this process, so no two callers ever get the same one.
    /// </summary>
    private static readonly HashSet<int> Given = new();

    /// <summary>A free port not given before in this test run.</summary>
    public static int FreePort()
    {
        while (true)
        {
            // Binding port 0 lets the system choose a free port, which is released at once.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            // The lock guards the shared set; a port already given is skipped and the loop tries
            // again.
            lock (Given)
                if (Given.Add(port)) return port;
        }
    }

    public void Dispose()
    {
        try { _process.Kill(true); _process.WaitForExit(5000); } catch (InvalidOperationException) { }
        // Clears pooled connections so later tests do not reuse ones opened to the killed server.
        Microsoft.Data.SqlClient.SqlConnection.ClearAllPools();
        // An IOException, such as files still held open, leaves the folder behind without failing
        // Dispose.
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }
}
