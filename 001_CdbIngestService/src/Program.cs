/*
 * Builds and runs the ingest host as a Windows service named "dldbsoapsrv". Configuration is
 * extended by AddWinRegistryConfig before any options are bound. Kestrel is set up through
 * ConfigureKestrelOptions and CertsContainer, and each request passes the exception handler,
 * routing and the client-certificate context middleware before the ingest endpoints. IngestWorker
 * consumes the singleton IngestQueue, hands store failures to RetryScheduler, and RetryScheduler
 * puts them back into that same queue. Any exception during setup or run is logged as critical by
 * a separate startup logger and then rethrown.
 */
using CdbIngestService.Configuration;
using CdbIngestService.Endpoints;
using CdbIngestService.Hosting;
using CdbIngestService.Infrastructure;
using CdbIngestService.Security.Certs;
using CdbIngestService.Security.Middleware;
using CdbIngestService.Services;
using CdbIngestService.Workers;
using CdbService.Common.Logging;
using CdbService.Common.Logging.ServiceLogger;
using CdbService.Common.Hosting;
using CdbService.Common.Middleware;
using DataProcCommon.Model.Message;
using EvdaBex.Converters.WebSensor2;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Options;
using WebSensorParser.Verifiers;

namespace CdbIngestService;

public class Program
{
    public static void Main(string[] args)
    {
        // Clearing ASPNETCORE_URLS before the builder exists keeps that variable from feeding
        // listen addresses into the host.
        Environment.SetEnvironmentVariable("ASPNETCORE_URLS", null);

        // Real command-line args are dropped and the environment is fixed to Development whatever
        // the process was started with. The content root is the executable's folder, not the
        // working directory, which for a Windows service is usually the system folder.
        var builder = WebApplication.CreateBuilder(
            new WebApplicationOptions
            {
                ContentRootPath = AppContext.BaseDirectory,
                Args = Array.Empty<string>(),
                EnvironmentName = Environments.Development,
            });

        builder.Services.AddWindowsService(options =>
        {
            options.ServiceName = "dldbsoapsrv";
        });

        // Created outside the try so the catch can still log when building the container or
        // logging fails.
        using var startupLogger = new StartupLogger<Program>(builder.Environment);

        try
        {
            builder.Configuration.AddWinRegistryConfig();

            builder.Services.Configure<HttpServerOptions>(builder.Configuration.GetSection("HttpServer"));
            builder.Services.Configure<KestrelWorkaroundsOptions>(builder.Configuration.GetSection("KestrelWorkarounds"));

            builder.Services.AddSingleton<CertsContainer>();
            // As an IConfigureOptions, this runs when Kestrel resolves its options, so it can use
            // other singletons such as CertsContainer.
            builder.Services.AddSingleton<IConfigureOptions<KestrelServerOptions>, ConfigureKestrelOptions>();
            builder.Services.AddTransient<CliCertContextMiddleware>();

            builder.WebHost.UseKestrel();
            if (builder.Configuration.GetValue<bool>("Diagnostics:LogKestrelBadRequests"))
            {
                builder.Services.AddSingleton<KestrelBadRequestDiagnostics>();
                // The factory returns the singleton, so the hosted service and any injected copy
                // are one instance.
                builder.Services.AddHostedService(sp => sp.GetRequiredService<KestrelBadRequestDiagnostics>());
            }

            builder.Services.Configure<IngestServiceOptions>(builder.Configuration.GetSection("IngestService"));
            builder.Services.AddSingleton<IngestQueue>();
            builder.Services.AddHostedService<IngestWorker>();

            builder.Services.AddSingleton<RetryScheduler>();
            // Same-instance registration matters here: IngestWorker calls ScheduleAsync on the
            // injected RetryScheduler, and only the hosted instance runs the loop that reads its
            // channel.
            builder.Services.AddHostedService(sp => sp.GetRequiredService<RetryScheduler>());

            builder.Services.Configure<StoreServiceOptions>(builder.Configuration.GetSection("StoreService"));
            builder.Services.AddSingleton<StoreService>();
            builder.Services.AddTransient<DatabaseDiagnosticsService>();

            builder.Services.AddSingleton<Statistics>();
            builder.Services.AddSingleton<IngestServiceLifetimeHooks>();

            // Default providers are removed, so only the service logger receives log output.
            builder.Logging.ClearProviders();
            builder.Logging.AddServiceLogger();
            builder.Services.AddSingleton(typeof(IDeduplicatedLogger<>), typeof(DeduplicatedLogger<>));

            var app = builder.Build();

            // Needs the built service provider, so it must follow Build.
            app.Services.RegisterServiceLifetimeHooks<IngestServiceLifetimeHooks>();

            // The exception handler goes first so it also covers errors in the later middleware.
            app.UseServiceExceptionHandler<Program>();
            app.UseRouting();
            app.UseCliCertContext();

            app.MapIngestEndpoints();

            app.Run();
        }
        catch (Exception ex)
        {
            startupLogger.Logger
                .LogCritical(ex, "Service incorrectly configured. Service startup is aborted.");
            // Rethrowing lets the process end with the failure instead of running half-configured.
            throw;
        }
    }
}
