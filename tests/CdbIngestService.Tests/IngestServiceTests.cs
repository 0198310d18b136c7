/*
 * Starts the built ingest service as a child process and drives it over HTTP. Results are checked
 * by querying the database as sa, reading the /diag page and reading the process output. xUnit
 * builds a new class instance for each test, so each test gets its own database and service, and
 * Dispose stops both. Tests that need other settings dispose the running service and call Start
 * again with environment overrides, because both instances would use the same HTTP port. Storing
 * happens after the reply, so checks wait with WaitForStored or ServiceProcess.WaitFor before they
 * assert.
 */
using System.Net;
using System.Text;
using Microsoft.Data.SqlClient;
using TestSupport;

namespace CdbIngestService.Tests;

// The built service started as its users start it, reading its registry file through the registry
// stand-in and storing into the SQL Server stand-in.
public sealed class IngestServiceTests : IDisposable
{
    /// <summary>
    /// One database server per test instance; Start writes its port into the registry text and
    /// Scalar queries it directly.
    /// </summary>
    private readonly SqlStandIn _db = new($"dldb={SqlStandIn.SystemScript}");
    /// <summary>
    /// Chosen once and reused by every restart within a test, so a replaced service still listens
    /// where Url points.
    /// </summary>
    private readonly int _port = SqlStandIn.FreePort();
    private ServiceProcess _service;
    /// <summary>
    /// The 60-second timeout leaves room for the /diag page, which also tries the database and can
    /// wait out a connect timeout when the server is unreachable.
    /// </summary>
    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(60) };

    public IngestServiceTests()
    {
        // Every test starts with the default configuration; tests that need other settings replace
        // this instance.
        _service = Start(_db.Port);
    }

    /// <summary>
    /// Builds the registry text from the writer account's database connection section plus an
    /// HttpServer section holding the port, with httpExtra appended inside that section; env
    /// reaches the process as extra environment variables, such as the IngestService__ keys used
    /// below.
    /// </summary>
    private ServiceProcess Start(int dbPort, string httpExtra = "", Dictionary<string, string>? env = null) => new(
        "001_CdbIngestService", "CdbIngestService.dll",
        ServiceProcess.DbConnPars("DldbSoapServer", dbPort, "writer", SqlStandIn.WriterPassword) + $"""
        [HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\MelvitiaLoggers\DldbSoapServer\HttpServer]
        "Port"="{_port}"
        {httpExtra}
        """, env);

    public void Dispose()
    {
        _service.Dispose();
        _db.Dispose();
    }

    private string Url(string path) => $"http://127.0.0.1:{_port}{path}";

    private async Task<(HttpStatusCode, string)> Post(string path, string body)
    {
        // Every post is sent as UTF-8 text/xml, JSON included, and the JSON posts below are still
        // accepted, so the service tells the formats apart by content.
        var response = await _http.PostAsync(Url(path), new StringContent(body, Encoding.UTF8, "text/xml"));
        return (response.StatusCode, await response.Content.ReadAsStringAsync());
    }

    private T Scalar<T>(string sql)
    {
        // Queries run as sa, so the checks do not depend on the rights of the writer or reader
        // accounts.
        using var cn = new SqlConnection(_db.ConnectionString("sa", SqlStandIn.SaPassword));
        cn.Open();
        using var cmd = new SqlCommand(sql, cn);
        // ExecuteScalar yields the first column of the first row, which is converted to T, for
        // example a bit column to bool or a datetime column to DateTime; a query with no row gives
        // null, which throws for a value type.
        return (T)Convert.ChangeType(cmd.ExecuteScalar()!, typeof(T));
    }

    /// <summary>
    /// Counts rows of dbo.Devices rather than samples, so the argument is the number of distinct
    /// serial numbers expected; StoresJsonPayloads waits for its samples with a separate
    /// dbo.Samples count.
    /// </summary>
    private void WaitForStored(int samples) =>
        ServiceProcess.WaitFor(() => Scalar<int>("SELECT COUNT(*) FROM dbo.Devices") >= samples, "samples were not stored");

    /// <summary>
    /// Wraps one device message in a SOAP 1.1 envelope whose body element is named after the
    /// method, so the same serial, device name and channel XML can go through every method the
    /// service accepts.
    /// </summary>
    internal static string Soap(string method, int serial, string device, string channels) => $"""
        <?xml version="1.0"?>
        <soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/"><soap:Body>
          <{method}><SerialNumber>{serial}</SerialNumber><DeviceName>{device}</DeviceName>{channels}</{method}>
        </soap:Body></soap:Envelope>
        """;

    /// <summary>
    /// An analog channel with Alarm2 set, which the first test reads back as
    /// dbo.OnlineValues.alarm_2; CO2 has no alarm elements and Bin carries State instead of Value.
    /// </summary>
    private const string T1 = "<Channel><Number>1</Number><Quantity>Temperature</Quantity><Unit>C</Unit><Value>21.5</Value><Alarm1>0</Alarm1><Alarm2>1</Alarm2></Channel>";
    private const string CO2 = "<Channel><Number>2</Number><Quantity>CO2</Quantity><Unit>ppm</Unit><Value>800</Value></Channel>";
    private const string Bin = "<Channel><Number>3</Number><Quantity>Door</Quantity><State>1</State></Channel>";

    [Fact]
    public async Task StoresSoapSampleWithItsDeviceChannelsAndOnlineValues()
    {
        // The SOAP endpoint replies with plain text; whether the sample was stored is checked
        // separately by waiting for its device row.
        Assert.Equal((HttpStatusCode.OK, "Data received."), await Post("/soap", Soap("InsertP8xxxData", 17912345, "P8001", T1)));
        WaitForStored(1);

        Assert.Equal("P8001", Scalar<string>("SELECT order_dev_name FROM dbo.Devices WHERE serial_number = 17912345"));
        // The recorded channel is the one with is_online = 0, and its sample holds T1's Value.
        Assert.Equal(21.5, Scalar<double>("SELECT s.value FROM dbo.Samples s JOIN dbo.VirtualChannels vc ON vc.id_virtual_channel = s.id_virtual_channel WHERE vc.is_online = 0"));
        Assert.True(Scalar<bool>("SELECT alarm_2 FROM dbo.OnlineValues"));
        // Next to the recorded channel exactly one online channel exists, and bind_online_to_rec
        // links it to a recorded channel.
        Assert.Equal(1, Scalar<int>("SELECT COUNT(*) FROM dbo.VirtualChannels WHERE is_online = 1 AND bind_online_to_rec IS NOT NULL"));

        _service.Stop();
        Assert.True(_service.HasExited);
        Assert.Contains("Service is stopping.", _service.Output);
    }

    [Fact]
    public async Task StoresEverySoapMethod()
    {
        // Twelve methods with twelve distinct serials, so twelve device rows show that every
        // method was stored; two messages share the name H0002 but not the serial.
        var bodies = new[]
        {
            Soap("InsertTxData", 1001, "T0001", T1), Soap("StoreTxSample", 1002, "H0001", T1), Soap("InsertTxxxxData", 1003, "T0002", T1),
            Soap("InsertHxCO2Data", 1004, "H0002", CO2), Soap("StoreHxCO2Sample", 1005, "H0002", T1 + CO2), Soap("InsertTxxxxCO2Data", 1006, "T0003", CO2),
            Soap("InsertP85xxData", 1007, "P8501", T1), Soap("InsertP8xxxData", 1008, "P8001", T1), Soap("InsertMSxData", 1009, "MS1", T1 + Bin),
            Soap("InsertP2520Data", 1010, "P2520", T1), Soap("Insert3rdPtyDevData", 1011, "ACME", T1), Soap("InsertP8xxxBinInData", 1012, "P8002", T1 + Bin),
        };
        foreach (var body in bodies)
            Assert.Equal(HttpStatusCode.OK, (await Post("/soap", body)).Item1);
        WaitForStored(bodies.Length);
        // Serial 1012 sent T1 and Bin; the check expects exactly one of its recorded channels to
        // have id_data_type 2.
        Assert.Equal(1, Scalar<int>("SELECT COUNT(*) FROM dbo.VirtualChannels WHERE id_data_type = 2 AND is_online = 0 AND id_dev = (SELECT id_dev FROM dbo.Devices WHERE serial_number = 1012)"));
    }

    [Fact]
    public async Task StoresJsonPayloads()
    {
        // On /wifisensor, a type 2 message is answered with a JSON result object.
        Assert.Equal((HttpStatusCode.OK, "{\"Result\":true,\"Message\":\"Data received.\"}"), await Post("/wifisensor",
            """{"JsonType":2,"Sn":"20912345","Desc":"Office","TimeDeviceSample":"2024-05-06T07:08:09Z","Channels":[{"Nr":1,"Quant":"Temperature","Unit":"C","Value":21.5}]}"""));
        // A type 5 message on the same path gets status 200 with an empty body.
        Assert.Equal((HttpStatusCode.OK, ""), await Post("/wifisensor",
            """{"JsonType":5,"Sn":"21012345","Desc":"Lab","Channels":[{"Nr":1,"Quant":"T","Unit":"C","Value":2.5},{"Nr":2,"Quant":"Door","State":true,"BinDescs1":"open"}]}"""));
        // A JSON array posted to /ingest gets the plain-text reply, and each element is stored as
        // its own sample.
        Assert.Equal((HttpStatusCode.OK, "Data received."), await Post("/ingest",
            """[{"Sn":"30012345","Time":"2024-05-06T07:00:00Z","Channels":[{"Nr":1,"Quant":"T","Value":4.5}]},{"Sn":"30012345","Time":"2024-05-06T07:05:00Z","Channels":[{"Nr":1,"Quant":"T","Value":5.5}]}]"""));
        // Three serial numbers give three device rows; both array elements share one serial and so
        // one device.
        WaitForStored(3);
        // Samples: one channel in the first message, two in the second and one in each array
        // element, so 1 + 2 + 1 + 1 = 5.
        ServiceProcess.WaitFor(() => Scalar<int>("SELECT COUNT(*) FROM dbo.Samples") == 5, "samples missing");

        // The Desc of the JSON message is stored in dev_name.
        Assert.Equal("Office", Scalar<string>("SELECT dev_name FROM dbo.Devices WHERE serial_number = 20912345"));
        // The online value's sample_utc equals the TimeDeviceSample of the message.
        Assert.Equal("2024-05-06 07:08:09", Scalar<DateTime>("SELECT sample_utc FROM dbo.OnlineValues ov JOIN dbo.VirtualChannels vc ON vc.id_virtual_channel = ov.id_virtual_channel JOIN dbo.Devices d ON d.id_dev = vc.id_dev WHERE d.serial_number = 20912345").ToString("yyyy-MM-dd HH:mm:ss"));
        // The binary channel's State true is stored as bin_value, and its BinDescs1 as bin_desc_1,
        // which picks that channel out.
        Assert.True(Scalar<bool>("SELECT bin_value FROM dbo.OnlineValues ov JOIN dbo.VirtualChannels vc ON vc.id_virtual_channel = ov.id_virtual_channel WHERE vc.bin_desc_1 = N'open'"));
        // The online value is the U-Logger's newest sample.
        Assert.Equal(5.5, Scalar<double>("SELECT ov.value FROM dbo.OnlineValues ov JOIN dbo.VirtualChannels vc ON vc.id_virtual_channel = ov.id_virtual_channel JOIN dbo.Devices d ON d.id_dev = vc.id_dev WHERE d.serial_number = 30012345"));
    }

    [Fact]
    public async Task RefusesWhatIsNeitherAndWhatHasNoLength()
    {
        // Plain text that parses as neither format is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await Post("/ingest", "neither xml nor json")).Item1);
        // The identical body again, sent inside the suppression window.
        Assert.Equal(HttpStatusCode.BadRequest, (await Post("/ingest", "neither xml nor json")).Item1);
        // A JSON object with an unknown JsonType is refused as well, with a different payload.
        Assert.Equal(HttpStatusCode.BadRequest, (await Post("/ingest", """{"JsonType":9}""")).Item1);
        // The same failure is logged once inside the suppression window, one of another payload apart.
        ServiceProcess.WaitFor(() => _service.Output.Contains("Failed to decode dev serie"), "refusal not logged");
        // Gives any later log line time to appear after the first one before the lines are
        // counted.
        Thread.Sleep(500);
        // Three refusals, two of them identical, leave two log lines.
        Assert.Equal(2, _service.Output.Split('\n').Count(l => l.Contains("Failed to decode dev serie")));

        // A chunked body carries no Content-Length, and the service answers that with 411.
        var chunked = new HttpRequestMessage(HttpMethod.Post, Url("/ingest")) { Content = new StringContent("[]") };
        chunked.Headers.TransferEncodingChunked = true;
        var response = await _http.SendAsync(chunked);
        Assert.Equal(HttpStatusCode.LengthRequired, response.StatusCode);
    }

    [Fact]
    public async Task FailuresInTheWorkerAreCountedRetriedAndLoggedToTheDatabase()
    {
        // Both failures carry the same message: with no suppression window both are logged.
        _service.Dispose();
        // Restarted with the suppression window set to zero, so two failures carrying the same
        // message both reach the log.
        _service = Start(_db.Port, env: new() { ["IngestService__SuppressDuplicateErrorsForMinutes"] = "0" });
        // Parses as type 2 in the handler, but the worker's decoder misses Sn.
        await Post("/ingest", """{"JsonType":2,"Channels":[{"Nr":1,"Quant":"T","Value":1}]}""");
        // Parses, but cannot be stored: the serial number is not a number.
        await Post("/ingest", """{"JsonType":2,"Sn":"ABC","Channels":[{"Nr":1,"Quant":"T","Value":1}]}""");

        // Each failed sample adds one row to dbo.DbEventLog; up to 30 seconds are allowed for both
        // rows.
        ServiceProcess.WaitFor(() => Scalar<int>("SELECT COUNT(*) FROM dbo.DbEventLog") == 2, "no DbEventLog rows", seconds: 30);
        // Both rows come from sample processing and are matched by level, type and the start of
        // the message.
        Assert.Equal(2, Scalar<int>("SELECT COUNT(*) FROM dbo.DbEventLog WHERE event_level = 3 AND event_type = 4 AND message LIKE N'Processing sample failed%'"));
        // The counters are read from the /diag HTML, with carriage returns removed so the expected
        // fragments match on any line ending.
        var diag = await _http.GetStringAsync(Url("/diag"));
        // The missing Sn counts as a parse failure and the non-numeric serial as a store failure,
        // one of each.
        Assert.Contains("<dt>Failed to store samples</dt>\n<dd>1</dd>", diag.Replace("\r", ""));
        Assert.Contains("<dt>Failed to parse requests</dt>\n<dd>1</dd>", diag.Replace("\r", ""));
        Assert.Contains("<dt>Max count of request in retry queue:</dt>\n<dd>1</dd>", diag.Replace("\r", ""));
    }

    [Fact]
    public async Task DatabaseDownSampleIsRetriedThenCountedAsFailed()
    {
        _service.Dispose();
        // The database port is a free port where nothing listens, and the retry limit of one makes
        // the sample count as failed sooner.
        _service = Start(SqlStandIn.FreePort(), env: new() { ["IngestService__RetryCountLimit"] = "1" });
        // The request is accepted even though the database cannot be reached, because storing
        // happens later.
        Assert.Equal(HttpStatusCode.OK, (await Post("/soap", Soap("InsertP8xxxData", 17912345, "P8001", T1))).Item1);

        // Each attempt waits out the connect timeout; the diag page itself tries the database too.
        string diag = "";
        // The lambda is synchronous, so it blocks on Result; it keeps the last page it fetched in
        // diag for the assertions below, and 120 seconds cover the retries and each page load.
        ServiceProcess.WaitFor(() => (diag = _http.GetStringAsync(Url("/diag")).Result.Replace("\r", ""))
            .Contains("<dt>Failed to store samples</dt>\n<dd>1</dd>"), "sample not counted as failed", seconds: 120);
        Assert.Contains("<dt>Max count of request in retry queue:</dt>\n<dd>1</dd>", diag);
        // The page's own database check reports the unreachable server.
        Assert.Contains("Failed: Server unreachable.", diag);
    }

    [Fact]
    public async Task DiagShowsVersionsDatabaseCountersPortsAndRequest()
    {
        // One sample is stored first, so the request and sample counters below both read 1.
        await Post("/soap", Soap("InsertP8xxxData", 17912345, "P8001", T1));
        WaitForStored(1);
        var diag = (await _http.GetStringAsync(Url("/diag"))).Replace("\r", "");

        // The version read from the database and the versions the service supports are both shown
        // as 22.1.
        Assert.Contains("<dt>Database version:</dt>\n<dd>22.1</dd>", diag);
        Assert.Contains("<dt>Supported database versions:</dt>\n<dd>22.1</dd>", diag);
        Assert.Contains("OK The database is verified and supported by this version of service.", diag);
        Assert.Contains("<dt>Received requests:</dt>\n<dd>1</dd>", diag);
        Assert.Contains("<dt>Processed samples:</dt>\n<dd>1</dd>", diag);
        // The page lists the listening port and the URL of the request that fetched it.
        Assert.Contains($"<dt>Local port:</dt>\n<dd>{_port}</dd>", diag);
        Assert.Contains($"<dd>http://127.0.0.1:{_port}/diag</dd>", diag);
        // With no HTTPS settings in the registry, the page reports HTTPS as disabled.
        Assert.Contains("HTTPS disabled (not configured)", diag);
    }
}
