/*
 * Hosts a built single-page frontend from a configured folder. Options are bound and validated at
 * startup, then static files, a default document and an index.html fallback are served through one
 * shared file provider. Unknown /api paths return a 404 instead of the HTML shell, and a 503 page
 * is written when the fallback file itself is missing.
 */
using CdbWebViewer.Configuration;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;

namespace CdbWebViewer.Hosting;

internal static class FrontendHostingExtensions
{
    public static IServiceCollection AddAngularFrontendOptions(
        this IServiceCollection services, IConfiguration configuration)
    {
        services.AddOptionsWithValidateOnStart<FrontendHostingOptions, FrontendHostingOptionsValidator>()
                .Bind(configuration.GetSection("FrontendHosting"));

        services.AddOptions<FrontendConfigOptions>()
                .Bind(configuration.GetSection("FrontendConfig"))
                .ValidateDataAnnotations()
                .Validate(
                    options => Uri.TryCreate(options.CppServerUrl, UriKind.Absolute, out Uri? uri)
                        && uri.IsWellFormedOriginalString()
                        && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                        && !string.IsNullOrWhiteSpace(uri.Host)
                        && uri.Port is >= 1 and <= 65535,
                    "FrontendConfig:CppServerUrl must be an absolute HTTP or HTTPS URL with a host and a " +
                    "port from 1 to 65535.")
                .ValidateOnStart();

        return services;
    }

    public static WebApplication UseAngularFrontend(this WebApplication app)
    {
        FrontendHostingOptions options = app.Services.GetRequiredService<IOptions<FrontendHostingOptions>>().Value;
        string frontendPath = options.GetFullRootPath(app.Environment.ContentRootPath);

        app.Logger.LogInformation("Frontend path: {FrontendPath}", frontendPath);

        PhysicalFileProvider fileProvider = new(frontendPath);
        // Three middleware share one provider, which is disposed only after the application has
        // stopped.
        app.Lifetime.ApplicationStopped.Register(fileProvider.Dispose);

        // UseDefaultFiles must come before UseStaticFiles, because it only rewrites / to
        // /index.html and UseStaticFiles then serves that file.
        app.UseDefaultFiles(new DefaultFilesOptions { FileProvider = fileProvider });
        app.UseStaticFiles(new StaticFileOptions
        {
            FileProvider = fileProvider,
            OnPrepareResponse = PrepareFrontendResponse
        });

        // Keep missing API routes as JSON 404s instead of returning the HTML shell.
        app.Map("/api/{**rest}", () => Results.NotFound());

        app.MapFallbackToFile("index.html", new StaticFileOptions
        {
            FileProvider = fileProvider,
            OnPrepareResponse = PrepareFrontendResponse
        }).Add(endpoint =>
        {
            // Wraps the fallback delegate. When index.html is absent, the file pipeline leaves a
            // bodiless 404, and the unavailable page replaces it as long as headers have not been
            // sent.
            RequestDelegate serveFrontend = endpoint.RequestDelegate!;
            endpoint.RequestDelegate = async context =>
            {
                await serveFrontend(context);

                if (context.Response.StatusCode == StatusCodes.Status404NotFound &&
                    !context.Response.HasStarted)
                    await FrontendUnavailablePage.WriteAsync(context);
            };
        });

        return app;
    }

    private static void PrepareFrontendResponse(StaticFileResponseContext context)
    {
        // no-cache makes browsers revalidate index.html on each load, so a redeployed shell is
        // picked up; other files keep default caching.
        if (string.Equals(context.File.Name, "index.html", StringComparison.OrdinalIgnoreCase))
            context.Context.Response.Headers.CacheControl = "no-cache";
    }
}
