/*
 * Loads the trusted CA certificate of each device series once, when the container is built, from
 * paths resolved against the program folder. A missing file leaves that series without a CA, and a
 * warning is logged only when an HTTPS port is configured. The server certificate is loaded on the
 * first use of ServerCertificate; when its file is absent, a self-signed one is written first.
 * ThumbprintSha256 gives the uppercase hex SHA-256 form that the middleware stores in
 * CliCertContext.
 */
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CdbIngestService.Hosting;
using Microsoft.Extensions.Options;

namespace CdbIngestService.Security.Certs;

/// <summary>
/// The HTTPS server certificate and the trusted CA certificate of each device series.
/// </summary>
public sealed class CertsContainer
{
    public enum SslDevSerie
    {
        WebSensor2,
        WifiSensor,
        ULogger
    }

    private readonly Dictionary<SslDevSerie, X509Certificate2> _trustedCas = new();
    private readonly Lazy<X509Certificate2> _serverCertificate;

    public CertsContainer(IOptions<HttpServerOptions> options, ILogger<CertsContainer> logger)
    {
        var o = options.Value;
        foreach (var (serie, file) in new[] { (SslDevSerie.WebSensor2, o.CaCertWS2), (SslDevSerie.WifiSensor, o.CaCertWifiSens), (SslDevSerie.ULogger, o.CaCertULogger) })
        {
            var path = FullPath(file);
            if (File.Exists(path))
                _trustedCas[serie] = X509CertificateLoader.LoadCertificateFromFile(path);
            else if (o.PortSsl != null)
                logger.LogWarning("Trusted CA certificate of {Serie} not found: {Path}", serie, path);
        }
        // Lazy puts off creating or reading the file until first use, and with its default thread
        // safety the factory runs only once.
        _serverCertificate = new Lazy<X509Certificate2>(() => LoadOrCreateServerCertificate(FullPath(o.ServerCertificate), o.ServerCertificatePassword));
    }

    public X509Certificate2 ServerCertificate => _serverCertificate.Value;

    public IReadOnlyDictionary<SslDevSerie, X509Certificate2> TrustedCas => _trustedCas;

    /// <summary>
    /// SHA-256 thumbprint (hex) of the series' trusted CA, or null when none is configured.
    /// </summary>
    public string? GetTrustedCliCertCaThumbprintSha256ByDevSerie(SslDevSerie serie) =>
        _trustedCas.TryGetValue(serie, out var ca) ? ThumbprintSha256(ca) : null;

    /// <summary>
    /// Uppercase hex of the 32-byte hash, so 64 characters.
    /// </summary>
    public static string ThumbprintSha256(X509Certificate2 cert) => Convert.ToHexString(cert.GetCertHash(HashAlgorithmName.SHA256));

    /// <summary>
    /// A relative path is joined to the program folder; an absolute path is returned normalized.
    /// </summary>
    private static string FullPath(string path) => Path.GetFullPath(path, AppContext.BaseDirectory);

    private static X509Certificate2 LoadOrCreateServerCertificate(string path, string? password)
    {
        if (!File.Exists(path))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // Builds a self-signed RSA 2048 certificate named after this host, with the host name
            // and localhost as alternative names, valid from a day ago for ten years.
            using var key = RSA.Create(2048);
            var req = new CertificateRequest($"CN={Dns.GetHostName()}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var san = new SubjectAlternativeNameBuilder();
            san.AddDnsName(Dns.GetHostName());
            san.AddDnsName("localhost");
            req.CertificateExtensions.Add(san.Build());
            using var created = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));
            // Exported with the configured password, which may be null; the file is then read back
            // the same way as an existing one.
            File.WriteAllBytes(path, created.Export(X509ContentType.Pfx, password));
        }
        return X509CertificateLoader.LoadPkcs12FromFile(path, password);
    }
}
