/*
 * Writes one test record at each log level (information, warning, error, critical, debug, trace).
 * Which of these appear depends on the configured minimum level. The handler then answers with the
 * current store-service and HTTP-server options serialized together as one JSON object.
 */
using CdbIngestService.Configuration;
using CdbIngestService.Hosting;
using CdbIngestService.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CdbIngestService.Handlers;

public class TestHandler
{
    public static async Task HandleAsync(HttpContext ctx, IOptions<StoreServiceOptions> storeServiceOptions, IOptions<HttpServerOptions> httpServerOptions, ILogger<TestHandler> logger)
    {
        logger.LogInformation("Test of log record \"information\"");
        logger.LogWarning("Test of log record \"warning\"");
        logger.LogError("Test of log record \"error\"");
        logger.LogCritical("Test of log record \"critical\"");

        logger.LogDebug("Test of log record \"debug\"");
        logger.LogTrace("Test of log record \"trace\"");

        await ctx.Response.WriteAsJsonAsync(new { storeServiceOptions = storeServiceOptions.Value, httpServerOptions = httpServerOptions.Value });
    }
}
