/*
 * Starts the built web viewer as a child process with a registry text holding the reader account,
 * an HttpServer port and, by default, a CppServer port. FrontendHosting__RootPath points at a
 * temporary wwwroot holding a copy of the repository's index.html. Tests call its HTTP API and
 * read its console output, and one test also starts the ingest service on the same database so
 * there is data to list. Every started process is kept in _services, so Dispose stops them before
 * the database and the folder are removed.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using TestSupport;

namespace CdbWebViewer.Tests;

// The built web viewer started as its users start it, reading its registry file through the
// registry stand-in and the database through the SQL Server stand-in.
public sealed class WebViewerTests : IDisposable
{
    private readonly SqlStandIn _db = new($"dldb={SqlStandIn.SystemScript}");
    private readonly int _port = SqlStandIn.FreePort();
    /// <summary>
    /// A private copy, so a test can delete index.html without touching the repository.
    /// </summary>
    private readonly string _wwwroot = Directory.CreateTempSubdirectory("wwwroot").FullName;
    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(60) };
    private readonly List<ServiceProcess> _services = new();

    public WebViewerTests()
    {
        File.Copy(Path.Combine(SqlStandIn.RepoRoot, "003_CdbWebViewer", "wwwroot", "index.html"), Path.Combine(_wwwroot, "index.html"));
    }

    public void Dispose()
    {
        _services.ForEach(s => s.Dispose());
        _db.Dispose();
        Directory.Delete(_wwwroot, true);
    }

    /// <summary>
    /// The CppServer section can be left out to test a start without it; the blank line separates
    /// the sections of the .reg text.
    /// </summary>
    private string Registry(bool withCppServer = true) =>
        ServiceProcess.DbConnPars("CdbWebViewerService", _db.Port, "reader", SqlStandIn.ReaderPassword) + $"""
        [HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\MelvitiaLoggers\CdbWebViewerService\HttpServer]
        "Port"="{_port}"

        """ + (withCppServer ? """
        [HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\MelvitiaLoggers\CdbWebViewerService\CppServer]
        "Port"="54880"
        """ : "");

    private ServiceProcess StartViewer(string? registry = null, Dictionary<string, string>? env = null, bool waitForStart = true)
    {
        env ??= new();
        // TryAdd keeps a RootPath the caller passes, which the bad-configuration test relies on.
        env.TryAdd("FrontendHosting__RootPath", _wwwroot);
        // waitForStart false is used for starts that are expected to abort.
        var service = new ServiceProcess("003_CdbWebViewer", "CdbWebViewer.dll", registry ?? Registry(), env, waitForStart);
        _services.Add(service);
        return service;
    }

    private string Url(string path) => $"http://127.0.0.1:{_port}{path}";

    [Fact]
    public async Task ServesTheFrontendAndItsFallbacks()
    {
        StartViewer();
        var index = await _http.GetAsync(Url("/"));
        Assert.Equal(HttpStatusCode.OK, index.StatusCode);
        // The index page is sent with no-cache.
        Assert.Equal("no-cache", index.Headers.CacheControl?.ToString());
        Assert.Contains("<h1>CdbWebViewer</h1>", await index.Content.ReadAsStringAsync());
        // A frontend route with no file falls back to index.html, while an unknown /api path gets
        // 404.
        Assert.Contains("<h1>CdbWebViewer</h1>", await _http.GetStringAsync(Url("/devices/42")));
        Assert.Equal(HttpStatusCode.NotFound, (await _http.GetAsync(Url("/api/no-such"))).StatusCode);

        // With index.html gone, the fallback answers 503 with a message instead of the page.
        File.Delete(Path.Combine(_wwwroot, "index.html"));
        var unavailable = await _http.GetAsync(Url("/devices/42"));
        Assert.Equal(HttpStatusCode.ServiceUnavailable, unavailable.StatusCode);
        Assert.Contains("Frontend is not available yet", await unavailable.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ConfigHealthAndDatabaseHealth()
    {
        StartViewer();
        // The CppServer port from the registry is turned into a localhost URL for the frontend.
        Assert.Equal("{\"cppServerUrl\":\"http://localhost:54880\"}", await _http.GetStringAsync(Url("/api/frontend-config")));
        Assert.Equal("{\"status\":\"ok\"}", await _http.GetStringAsync(Url("/api/health")));
        Assert.Equal("ok", await _http.GetStringAsync(Url("/api/databasehealth")));

        // With the database server disposed, the database health check answers 500 while the
        // viewer still responds.
        _db.Dispose();
        Assert.Equal(HttpStatusCode.InternalServerError, (await _http.GetAsync(Url("/api/databasehealth"))).StatusCode);
    }

    [Fact]
    public async Task FrontendLogIsWrittenRefusedAndRateLimited()
    {
        var service = StartViewer();
        // Posts a JSON log record with fixed type, stack and path, so only level and message vary.
        Task<HttpResponseMessage> Log(string level, string message) => _http.PostAsync(Url("/api/frontend-log"),
            new StringContent(JsonSerializer.Serialize(new { level, message, type = "TypeError", stack = "at x", path = "/devices" }), Encoding.UTF8, "application/json"));

        // Info, warning and Error are accepted whatever their case and answered with 204.
        Assert.Equal(HttpStatusCode.NoContent, (await Log("Info", "hello info")).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await Log("warning", "hello warning")).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await Log("Error", "hello error")).StatusCode);
        // Debug is not an accepted level, and a blank message is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await Log("Debug", "x")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Log("Info", " ")).StatusCode);
        // An error is logged at ERROR with type, path, message and stack; the warning line below
        // is checked without its stack.
        ServiceProcess.WaitFor(() => service.Output.Contains("| ERROR | CdbWebViewer.Handlers.FrontendLogHandler | Frontend log: Type=TypeError; Path=/devices; Message=hello error; Stack=at x"), "log line missing");
        Assert.Contains("| WARNING | CdbWebViewer.Handlers.FrontendLogHandler | Frontend log: Type=TypeError; Path=/devices; Message=hello warning", service.Output);

        // Five posts went before, refused ones included, so with this numbering the 31st post is
        // the first answered with 429.
        for (int i = 6; i <= 30; i++)
            Assert.Equal(HttpStatusCode.NoContent, (await Log("Info", $"post {i}")).StatusCode);
        Assert.Equal(HttpStatusCode.TooManyRequests, (await Log("Info", "post 31")).StatusCode);
    }

    [Fact]
    public void BadConfigurationAbortsTheStart()
    {
        // Three bad configurations: a CppServerUrl without a scheme, a registry without the
        // CppServer section, and a frontend root that does not exist.
        foreach (var (registry, env) in new (string, Dictionary<string, string>)[]
        {
            (Registry(), new() { ["FrontendConfig__CppServerUrl"] = "localhost:54880" }),
            (Registry(withCppServer: false), new()),
            (Registry(), new() { ["FrontendHosting__RootPath"] = Path.Combine(_wwwroot, "missing") }),
        })
        {
            var service = StartViewer(registry, env, waitForStart: false);
            Assert.True(service.HasExited);
            // Each aborted start logs the CRITICAL line before the process exits.
            Assert.Contains("| CRITICAL | CdbWebViewer.Program | Service incorrectly configured. Service startup is aborted.", service.Output);
        }
    }

    [Fact]
    public async Task ListsDevicesChannelsAndOnlineValuesStoredByTheIngestService()
    {
        int ingestPort = SqlStandIn.FreePort();
        // The ingest service uses the writer account on the same database and is added to
        // _services so Dispose stops it.
        _services.Add(new ServiceProcess("001_CdbIngestService", "CdbIngestService.dll",
            ServiceProcess.DbConnPars("DldbSoapServer", _db.Port, "writer", SqlStandIn.WriterPassword) + $"""
            [HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\MelvitiaLoggers\DldbSoapServer\HttpServer]
            "Port"="{ingestPort}"
            """));
        StartViewer();
        // One type 5 message with an analog channel in alarm and a binary door channel with both
        // state descriptions.
        await _http.PostAsync($"http://127.0.0.1:{ingestPort}/ingest", new StringContent(
            """{"JsonType":5,"Sn":"21012345","Desc":"Lab","Channels":[{"Nr":1,"Quant":"Temperature","Unit":"C","Value":2.5,"Alarm1":true},{"Nr":2,"Quant":"Door","State":true,"BinDescs0":"closed","BinDescs1":"open"}]}"""));
        // An empty list serialises as "[]", length 2, so a longer answer means a value was stored.
        ServiceProcess.WaitFor(() => _http.GetStringAsync(Url("/api/online-values")).Result.Length > 2, "sample not stored");

        var list = JsonDocument.Parse(await _http.GetStringAsync(Url("/api/devices-virt-chans"))).RootElement;
        // Two channels, each with an online and a recorded virtual channel, give four rows, the
        // online one first in each pair.
        Assert.Equal(4, list.GetArrayLength());
        Assert.Equal([1, 0, 1, 0], list.EnumerateArray().Select(r => r.GetProperty("is_online").GetInt32()));
        Assert.Equal("WebSensor2", list[0].GetProperty("dev_type_desc").GetString());

        var tree = JsonDocument.Parse(await _http.GetStringAsync(Url("/api/devices-virt-chans-tree"))).RootElement;
        var device = Assert.Single(tree.EnumerateArray());
        Assert.Equal(21012345, device.GetProperty("serial_number").GetInt32());
        // The tree puts each channel's online and record entries under one joined node.
        Assert.Equal(["joined", "joined"], device.GetProperty("channels").EnumerateArray().Select(c => c.GetProperty("type").GetString()));
        Assert.Equal(["online", "record"], device.GetProperty("channels")[0].GetProperty("children").EnumerateArray().Select(c => c.GetProperty("type").GetString()));

        var text = await _http.GetStringAsync(Url("/api/devices-virt-chans-tree-text-demo"));
        // The text view indents two spaces per level: device, joined channel, then the online and
        // record entries.
        Assert.Equal("[ ] (device) 21012345 Lab\n  [ ] (join) #1: Temperature (C)\n    [ ] (online) #1: Temperature (C)\n    [ ] (record) #1: Temperature (C)\n" +
            "  [ ] (join) #2: Door\n    [ ] (online) #2: Door\n    [ ] (record) #2: Door\n", text.Replace("\r", ""));

        var online = JsonDocument.Parse(await _http.GetStringAsync(Url("/api/online-values"))).RootElement;
        Assert.Equal(2.5, online[0].GetProperty("value").GetDouble());
        // Alarm1 true shows both as isAlarmOn and as alarm1Lo, and the freshly stored value counts
        // as fresh.
        Assert.True(online[0].GetProperty("isAlarmOn").GetBoolean());
        Assert.True(online[0].GetProperty("alarm1Lo").GetBoolean());
        Assert.Equal(1, online[0].GetProperty("isFresh").GetInt32());
        // The binary channel's state comes back as binValue, with no alarm.
        Assert.True(online[1].GetProperty("binValue").GetBoolean());
        Assert.False(online[1].GetProperty("isAlarmOn").GetBoolean());
    }

    [Fact]
    public async Task DiagShowsVersionsDatabaseAndRequest()
    {
        StartViewer();
        var diag = (await _http.GetStringAsync(Url("/api/diag"))).Replace("\r", "");
        Assert.Contains("<dt>Database version:</dt>\n<dd>22.1</dd>", diag);
        Assert.Contains("<dt>Supported database versions:</dt>\n<dd>22.1</dd>", diag);
        Assert.Contains("OK The database is verified and supported by this version of service.", diag);
        Assert.DoesNotContain("class=\"failed\"", diag);
        // The endpoint is configured for all hosts, and the listen list shows the IPv6 any-address
        // on the same port.
        Assert.Contains($"<dt>HTTP endpoint:</dt>\n<dd>http://*:{_port}</dd>", diag);
        Assert.Contains($"<li>http://[::]:{_port}</li>", diag);
        Assert.Contains($"<dd>http://127.0.0.1:{_port}/api/diag</dd>", diag);
        // The service's start time is known, so it is not shown as "?".
        Assert.DoesNotContain("<dt>Last service start at:</dt>\n<dd>?</dd>", diag);
    }
}
