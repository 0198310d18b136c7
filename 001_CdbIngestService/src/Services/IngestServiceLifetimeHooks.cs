/*
 * Ties service start and stop to the shared Statistics. On start it also warns when
 * client-certificate validation is turned off in HttpServerOptions.
 */
using CdbService.Common.Hosting;
using CdbIngestService.Hosting;
using Microsoft.Extensions.Options;

namespace CdbIngestService.Services;

public sealed class IngestServiceLifetimeHooks : ServiceLifetimeHooks
{
    private readonly Statistics _statistics;
    private readonly HttpServerOptions _httpServerOptions;
    private readonly ILogger<IngestServiceLifetimeHooks> _logger;

    public IngestServiceLifetimeHooks(
        Statistics statistics,
        IOptions<HttpServerOptions> httpServerOptions,
        ILogger<IngestServiceLifetimeHooks> logger)
        : base(logger)
    {
        _statistics = statistics;
        // Read once at construction, so a later configuration change does not affect the start-up
        // warning.
        _httpServerOptions = httpServerOptions.Value;
        _logger = logger;
    }

    public override void HandleOnStart()
    {
        // Marked before the base hook runs, so the start is recorded even if the base handler
        // throws.
        _statistics.MarkStarted();
        base.HandleOnStart();

        if (_httpServerOptions.DisableCliCertValidation)
            _logger.LogWarning("CLI certificate validation is disabled.");
    }

    public override void HandleOnStop()
    {
        // Marked before the base hook, as in HandleOnStart.
        _statistics.MarkStopping();
        base.HandleOnStop();
    }
}
