/*
 * Starts the web host, which can also run as a Windows service. It registers configuration sources
 * and options, replaces logging, sets up the middleware pipeline and API endpoints, and then runs.
 * A startup failure is logged as critical through a separate startup logger and rethrown, so the
 * process fails.
 */
using CdbService.Common.Hosting;
using CdbService.Common.Logging;
using CdbService.Common.Logging.ServiceLogger;
using CdbService.Common.Middleware;
using CdbWebViewer.Configuration;
using CdbWebViewer.Handlers;
using CdbWebViewer.Hosting;
using CdbWebViewer.Services;
using CdbWebViewerService.Configuration;

namespace CdbWebViewer;

internal class Program
{
    private static async Task Main(string[] args)
    {
        // Avoid Kestrel binding URLs from the environment.
        Environment.SetEnvironmentVariable("ASPNETCORE_URLS", null);

        WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args });

        builder.Services.AddWindowsService(options => options.ServiceName = "cdbwebviewer");

        using StartupLogger<Program> startupLogger = new(builder.Environment);

        try
        {
            // Called before the option registrations: it reads the enabled flag from the sources
            // already added, then places registry values below them.
            builder.Configuration.AddWinRegistryConfigWithLowestPriority();

            builder.Services.AddHttpEndpointOptions(builder.Configuration);
            builder.Services.AddDatabaseOptions(builder.Configuration);
            builder.Services.AddAngularFrontendOptions(builder.Configuration);

            // Clearing providers first leaves the service logger as the only sink.
            builder.Logging.ClearProviders();
            builder.Logging.AddServiceLogger();

            builder.Services.AddSingleton<ServiceLifetimeHooks>();
            builder.Services.AddApplicationCors();
            builder.Services.AddFrontendLogging();

            // sql connection factory - a new connection is created for every request
            builder.Services.AddSingleton<ISqlConnectionFactory, SqlConnectionFactory>();

            WebApplication app = builder.Build();
            app.Services.RegisterServiceLifetimeHooks<ServiceLifetimeHooks>();

            // The exception handler comes first so it wraps every later middleware, including the
            // frontend.
            app.UseServiceExceptionHandler<Program>();
            // Static frontend middleware runs before routing, so file requests are answered
            // without endpoint matching.
            app.UseAngularFrontend();

            app.UseRouting();
            app.UseCors();
            // UseRateLimiter comes after UseRouting so it can see the endpoint's
            // RequireRateLimiting metadata.
            app.UseRateLimiter();

            app.MapGet("/api/frontend-config", FrontendConfigHandler.Handle);
            app.MapPost(
                "/api/frontend-log",
                FrontendLogHandler.Handle).RequireRateLimiting(FrontendLoggingExtensions.RateLimitPolicy);
            app.MapGet("/api/diag", DiagHandler.Handle);
            app.MapGet("/api/health", HealthHandler.Handle);
            app.MapGet("/api/databasehealth", DatabaseHealthHandler.HandleAsync);
            app.MapGet("/api/devices-virt-chans", DevicesVirtChanHandler.HandleAsync);
            app.MapGet("/api/devices-virt-chans-tree", DevicesVirtChanTreeHandler.HandleAsync);
            app.MapGet(
                "/api/devices-virt-chans-tree-text-demo",
                DevicesVirtChanTreeTextDemoHandler.HandleAsync);
            app.MapGet("/api/online-values", SelectOnlineValuesHandler.HandleAsync);

            await app.RunAsync();
        }
        catch (Exception ex)
        {
            startupLogger.Logger.LogCritical(ex, "Service incorrectly configured. Service startup is aborted.");
            // Rethrowing after the log entry makes the process exit as a failure.
            throw;
        }
    }
}
