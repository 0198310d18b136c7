using CdbIngestService.Security.Certs;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.Server.Kestrel.Https;
using Microsoft.Extensions.Options;

namespace CdbIngestService.Hosting;

/// <summary>
/// HTTP on Port and, when PortSsl is set, HTTPS on it, both on all interfaces. HTTPS asks clients
/// for a certificate without requiring one; CliCertContextMiddleware checks it.
/// </summary>
public sealed class ConfigureKestrelOptions(
    IOptions<HttpServerOptions> httpServerOptions,
    IOptions<KestrelWorkaroundsOptions> workarounds,
    CertsContainer certsContainer) : IConfigureOptions<KestrelServerOptions>
{
    public void Configure(KestrelServerOptions options)
    {
        var http = httpServerOptions.Value;
        options.ListenAnyIP(http.Port);
        if (http.PortSsl is int portSsl)
        {
            options.ListenAnyIP(portSsl, listen => listen.UseHttps(https =>
            {
                https.ServerCertificate = certsContainer.ServerCertificate;
                https.ClientCertificateMode = ClientCertificateMode.AllowCertificate;
                https.AllowAnyClientCertificate();
            }));
        }
        if (workarounds.Value.DisableMinRequestBodyDataRate)
            options.Limits.MinRequestBodyDataRate = null;
    }
}
