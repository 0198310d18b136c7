using System.Text.Json.Serialization;

namespace CdbIngestService.Hosting;

/// <summary>
/// Section HttpServer. Relative certificate paths resolve against the program folder.
/// </summary>
public class HttpServerOptions
{
    public int Port { get; set; } = 80;

    /// <summary>
    /// HTTPS port; null leaves HTTPS off.
    /// </summary>
    public int? PortSsl { get; set; }

    /// <summary>
    /// Server certificate of the HTTPS listener (PKCS#12). Made self-signed for this computer's
    /// name when the file does not exist.
    /// </summary>
    public string ServerCertificate { get; set; } = "certs/server.pfx";

    [JsonIgnore]
    public string? ServerCertificatePassword { get; set; }

    /// <summary>
    /// CA certificates that issue the client certificates of each device series.
    /// </summary>
    public string CaCertWS2 { get; set; } = "certs/ca-websensor2.crt";
    public string CaCertWifiSens { get; set; } = "certs/ca-wifisensor.crt";
    public string CaCertULogger { get; set; } = "certs/ca-ulogger.crt";

    public bool HttpsRequiredWS2 { get; set; }
    public bool HttpsRequiredWifiSens { get; set; }
    public bool HttpsRequiredULogger { get; set; }

    /// <summary>
    /// Accept HTTPS requests of every series without checking the client certificate.
    /// </summary>
    public bool DisableCliCertValidation { get; set; }
}

/// <summary>
/// Section KestrelWorkarounds.
/// </summary>
public class KestrelWorkaroundsOptions
{
    /// <summary>
    /// Slow devices send their body below Kestrel's minimum data rate; true turns the minimum off.
    /// </summary>
    public bool DisableMinRequestBodyDataRate { get; set; } = true;
}
