/*
 * Defines the named fixed-window limiter for the frontend log endpoint, with rejected requests
 * answered 429.
 */
using System.Threading.RateLimiting;
using Microsoft.AspNetCore.RateLimiting;

namespace CdbWebViewer.Hosting;

internal static class FrontendLoggingExtensions
{
    public const string RateLimitPolicy = "frontend-log";

    public static IServiceCollection AddFrontendLogging(this IServiceCollection services)
    {
        services.AddRateLimiter(options =>
        {
            options.RejectionStatusCode = StatusCodes.Status429TooManyRequests;

            options.AddFixedWindowLimiter(RateLimitPolicy, limiter =>
            {
                // This single limiter is shared by all callers: 30 requests per minute, and with
                // QueueLimit 0 the 31st is rejected at once instead of waiting.
                limiter.PermitLimit = 30;
                limiter.Window = TimeSpan.FromMinutes(1);
                limiter.QueueLimit = 0;
                limiter.AutoReplenishment = true;
            });
        });

        return services;
    }
}
