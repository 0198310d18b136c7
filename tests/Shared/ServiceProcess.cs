/*
 * Runs a built service as a child dotnet process with a registry file and log path of the test's
 * own, gathering its stdout and stderr lines into one thread-safe queue. The constructor writes
 * the registry file, picks the newest build of the DLL, sets environment variables, starts the
 * process and begins asynchronous reads. By default it then blocks until the output shows the
 * start message. Tests poll Output through WaitFor and end the process with Stop or wait on
 * HasExited; Dispose kills whatever still runs and deletes the registry file.
 */
using System.Collections.Concurrent;
using System.Diagnostics;

namespace TestSupport;

/// <summary>
/// Starts a built service as its users do (dotnet Service.dll from its output folder, with its
/// appsettings.json) with a registry file of the test's own, and collects what it writes.
/// </summary>
public sealed class ServiceProcess : IDisposable
{
    private readonly Process _process;
    /// <summary>
    /// Both output events feed this queue from their own threads, hence a concurrent collection.
    /// </summary>
    private readonly ConcurrentQueue<string> _output = new();
    public string RegistryFile { get; } = Path.GetTempFileName();

    public ServiceProcess(string project, string dllName, string registry, IDictionary<string, string>? environment = null, bool waitForStart = true)
    {
        // The .reg header line is prepended so the caller passes only sections.
        File.WriteAllText(RegistryFile, "Windows Registry Editor Version 5.00\n\n" + registry);
        // Searches every folder under bin, and the most recently written DLL wins when several
        // builds exist; First throws if there is none.
        var dll = Directory.GetFiles(Path.Combine(SqlStandIn.RepoRoot, project, "bin"), dllName, SearchOption.AllDirectories)
            .OrderByDescending(File.GetLastWriteTimeUtc).First();
        var psi = new ProcessStartInfo("dotnet", dll)
        {
            WorkingDirectory = Path.GetDirectoryName(dll)!,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        psi.Environment["CDB_REGISTRY_FILE"] = RegistryFile;
        // The double underscores address the nested configuration section, so the log goes beside
        // the registry file with a .log extension.
        psi.Environment["ServiceLogger__Sinks__File__Path"] = Path.ChangeExtension(RegistryFile, ".log");
        // Caller variables are applied last and can override the two above.
        foreach (var (k, v) in environment ?? new Dictionary<string, string>())
            psi.Environment[k] = v;
        _process = Process.Start(psi)!;
        // A null Data marks the end of the stream and is not queued.
        _process.OutputDataReceived += (_, e) => { if (e.Data != null) _output.Enqueue(e.Data); };
        _process.ErrorDataReceived += (_, e) => { if (e.Data != null) _output.Enqueue(e.Data); };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        if (waitForStart)
            WaitFor(() => Output.Contains("Service has started."), "Service did not start");
    }

    /// <summary>
    /// Builds a fresh snapshot of everything received so far on each read.
    /// </summary>
    public string Output => string.Join("\n", _output);

    /// <summary>Waits for the exit and, once it came, for the last redirected lines.</summary>
    public bool HasExited
    {
        get
        {
            // Waits up to 20 seconds; the parameterless wait that follows also waits for the
            // asynchronous output handlers to finish.
            if (!_process.WaitForExit(TimeSpan.FromSeconds(20))) return false;
            _process.WaitForExit();
            return true;
        }
    }

    /// <summary>
    /// Polls the condition every 100 ms and throws TimeoutException with the message once the
    /// seconds have passed.
    /// </summary>
    public static void WaitFor(Func<bool> condition, string message, int seconds = 20)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > until) throw new TimeoutException(message);
            Thread.Sleep(100);
        }
    }

    /// <summary>Stops the service as Ctrl+C does.</summary>
    public void Stop()
    {
        // Sends SIGINT through the kill command, then waits up to 15 seconds for the exit.
        Process.Start("kill", ["-INT", _process.Id.ToString()])!.WaitForExit();
        _process.WaitForExit(15000);
    }

    public void Dispose()
    {
        // Kill(true) ends the whole process tree; InvalidOperationException is ignored here.
        try { if (!_process.HasExited) _process.Kill(true); _process.WaitForExit(5000); } catch (InvalidOperationException) { }
        File.Delete(RegistryFile);
    }

    /// <summary>The DbConnPars section as the setup writes it (password encoded).</summary>
    public static string DbConnPars(string service, int dbPort, string user, string password) => $"""
        [HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\MelvitiaLoggers\{service}\DbConnPars]
        "Server"="127.0.0.1,{dbPort}"
        "OSAuthent"="No"
        "User_Name"="{user}"
        "Password"="{new string(password.Select(c => (char)(c ^ 0xBA)).ToArray())}"
        "Database"="dldb"

        """;
}
