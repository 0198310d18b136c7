using System.Security.Cryptography.X509Certificates;
using CdbIngestService.Security.Certs;
using Microsoft.AspNetCore.Http;

namespace CdbIngestService.Security.Middleware;

/// <summary>
/// For endpoints that require a client certificate, reached over HTTPS: checks the client
/// certificate's chain against each trusted CA and records the CA that issued it. No context is
/// recorded when none matches.
/// </summary>
public sealed class CliCertContextMiddleware(CertsContainer certsContainer) : IMiddleware
{
    public async Task InvokeAsync(HttpContext context, RequestDelegate next)
    {
        if (context.Request.IsHttps
            && context.GetEndpoint()?.Metadata.GetMetadata<Endpoints.Endpoints.RequireCliCertMetadata>() != null
            && await context.Connection.GetClientCertificateAsync(context.RequestAborted) is { } cert)
        {
            foreach (var ca in certsContainer.TrustedCas.Values)
            {
                using var chain = new X509Chain();
                chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                chain.ChainPolicy.CustomTrustStore.Add(ca);
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                if (chain.Build(cert) && chain.ChainElements[^1].Certificate.Thumbprint == ca.Thumbprint)
                {
                    context.Features.Set(new CliCertContext { MatchedTrustedCaThumbprintSha256 = CertsContainer.ThumbprintSha256(ca) });
                    break;
                }
            }
        }
        await next(context);
    }
}

public static class CliCertContextExtensions
{
    public static IApplicationBuilder UseCliCertContext(this IApplicationBuilder app) => app.UseMiddleware<CliCertContextMiddleware>();

    public static CliCertContext? GetCliCertContext(this HttpContext context) => context.Features.Get<CliCertContext>();
}
