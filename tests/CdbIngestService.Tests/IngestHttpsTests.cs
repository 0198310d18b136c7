/*
 * Starts the CdbIngestService process against a SqlStandIn system database with one plain HTTP
 * port and one TLS port, then posts device JSON to check which requests each port accepts. The
 * constructor makes two self-signed CAs and writes their PEM files where the service's registry
 * settings point. It issues one client certificate from each CA and starts the service with
 * certificate validation on. Dispose stops the service, then the database, then deletes the
 * temporary folder. One test restarts the service with validation disabled.
 */
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using TestSupport;

namespace CdbIngestService.Tests;

// HTTPS on PortSsl with client certificates of each device series; the tests make their own CAs.
public sealed class IngestHttpsTests : IDisposable
{
    private const string WebSensor2Json = """{"JsonType":5,"Sn":"21012345","Channels":[{"Nr":1,"Quant":"T","Value":2.5}]}""";
    private const string WifiJson = """{"JsonType":2,"Sn":"20912345","Channels":[{"Nr":1,"Quant":"T","Value":21.5}]}""";

    private readonly string _dir = Directory.CreateTempSubdirectory("ingest-tls").FullName;
    private readonly SqlStandIn _db = new($"dldb={SqlStandIn.SystemScript}");
    /// <summary>
    /// Two separate free ports are taken, one for plain HTTP and one for TLS.
    /// </summary>
    private readonly int _port = SqlStandIn.FreePort(), _portSsl = SqlStandIn.FreePort();
    private readonly X509Certificate2 _ws2Client, _wifiClient;
    private ServiceProcess _service;

    public IngestHttpsTests()
    {
        var ws2Ca = MakeCa("WebSensor2 CA", "ca-ws2.crt");
        var wifiCa = MakeCa("WifiSensor CA", "ca-wifi.crt");
        _ws2Client = Issue(ws2Ca, "ws2-device");
        _wifiClient = Issue(wifiCa, "wifi-device");
        // The CA files are written before the service starts, since its registry settings name
        // them.
        _service = Start(validation: true);
    }

    public void Dispose()
    {
        _service.Dispose();
        _db.Dispose();
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// The registry text sets both ports, the two CA files and HttpsRequiredWS2. The environment
    /// entries give the server certificate path and turn client certificate validation off when
    /// validation is false.
    /// </summary>
    private ServiceProcess Start(bool validation) => new("001_CdbIngestService", "CdbIngestService.dll",
        ServiceProcess.DbConnPars("DldbSoapServer", _db.Port, "writer", SqlStandIn.WriterPassword) + $"""
        [HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\MelvitiaLoggers\DldbSoapServer\HttpServer]
        "Port"="{_port}"
        "PortSsl"="{_portSsl}"
        "CaCertWS2"="{Path.Combine(_dir, "ca-ws2.crt")}"
        "CaCertWifiSens"="{Path.Combine(_dir, "ca-wifi.crt")}"
        "HttpsRequiredWS2"="1"
        """,
        new Dictionary<string, string>
        {
            ["HttpServer__ServerCertificate"] = Path.Combine(_dir, "server.pfx"),
            ["HttpServer__DisableCliCertValidation"] = validation ? "false" : "true",
        });

    private X509Certificate2 MakeCa(string name, string file)
    {
        var key = RSA.Create(2048);
        var req = new CertificateRequest($"CN={name}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Basic constraints mark the certificate as a critical CA with no path length limit, and
        // key usage allows certificate signing, so it can issue the client certificates.
        req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
        // Backdating by a day keeps the certificate valid even if clocks differ slightly.
        var ca = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        File.WriteAllText(Path.Combine(_dir, file), ca.ExportCertificatePem());
        return ca;
    }

    private static X509Certificate2 Issue(X509Certificate2 ca, string name)
    {
        var key = RSA.Create(2048);
        var req = new CertificateRequest($"CN={name}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // The OID is the standard client-authentication extended key usage, and [1, 2, 3, 4] below
        // is the serial number.
        req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.2")], false));
        using var cert = req.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddMonths(6), [1, 2, 3, 4]);
        // Create returns a certificate without a private key. CopyWithPrivateKey attaches the key,
        // and the PFX export and reload give a certificate whose key is usable in the TLS
        // handshake.
        return X509CertificateLoader.LoadPkcs12(cert.CopyWithPrivateKey(key).Export(X509ContentType.Pfx), null);
    }

    private static async Task<HttpStatusCode> Post(string url, string body, X509Certificate2? clientCert = null)
    {
        // The server certificate is accepted without checks, because only the client side is under
        // test.
        var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true };
        if (clientCert != null)
        {
            // Manual makes the handler send exactly the given certificate rather than choosing one
            // itself.
            handler.ClientCertificateOptions = ClientCertificateOption.Manual;
            handler.ClientCertificates.Add(clientCert);
        }
        using var http = new HttpClient(handler);
        return (await http.PostAsync(url, new StringContent(body, Encoding.UTF8))).StatusCode;
    }

    [Fact]
    public async Task ClientCertificateOfTheSeriesCaIsRequired()
    {
        string https = $"https://127.0.0.1:{_portSsl}/ingest", http = $"http://127.0.0.1:{_port}/ingest";
        // Plain HTTP refuses WebSensor2 data but still accepts Wifi data. Over TLS each series
        // needs a certificate from its own CA, and a missing certificate or one from the other CA
        // gives 401.
        Assert.Equal(HttpStatusCode.Unauthorized, await Post(http, WebSensor2Json));
        Assert.Equal(HttpStatusCode.OK, await Post(http, WifiJson));
        Assert.Equal(HttpStatusCode.OK, await Post(https, WebSensor2Json, _ws2Client));
        Assert.Equal(HttpStatusCode.Unauthorized, await Post(https, WebSensor2Json, _wifiClient));
        Assert.Equal(HttpStatusCode.Unauthorized, await Post(https, WebSensor2Json));
        Assert.Equal(HttpStatusCode.OK, await Post(https, WifiJson, _wifiClient));
        // U-Logger has no trusted CA configured here.
        Assert.Equal(HttpStatusCode.Unauthorized, await Post(https, """[{"Sn":"1","Time":"2024-05-06T07:00:00Z","Channels":[{"Nr":1,"Quant":"T","Value":1}]}]""", _ws2Client));
    }

    [Fact]
    public async Task DisabledValidationAcceptsAnyAndWarnsAtStart()
    {
        // The validating instance is stopped first, because the new one uses the same ports.
        _service.Dispose();
        _service = Start(validation: false);
        // The warning follows the start line.
        ServiceProcess.WaitFor(() => _service.Output.Contains("CLI certificate validation is disabled."), "no warning at start");
        Assert.Equal(HttpStatusCode.OK, await Post($"https://127.0.0.1:{_portSsl}/ingest", WebSensor2Json));
        // With validation off, both a missing certificate and one from the wrong CA are accepted,
        // and the /soap path answers OK too.
        Assert.Equal(HttpStatusCode.OK, await Post($"https://127.0.0.1:{_portSsl}/soap", WebSensor2Json, _wifiClient));
    }
}
