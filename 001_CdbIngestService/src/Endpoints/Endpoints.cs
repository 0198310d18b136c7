/*
 * Registers the service's HTTP routes and provides route-builder extensions that restrict them.
 * Three POST paths share one ingest handler, and each is tagged with a client-certificate marker;
 * the diagnostics GET route gets no tag. The other extensions add endpoint filters that run before
 * the handler. They answer 404 on a scheme or local-port mismatch, so the route looks absent
 * rather than forbidden.
 */
using System;
using CdbIngestService.Handlers;
using CdbIngestService.Hosting;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CdbIngestService.Endpoints;

public static class Endpoints
{
    public static IEndpointRouteBuilder MapIngestEndpoints(this IEndpointRouteBuilder endpoints)
    {
        RequireCliCert(endpoints.MapPost("/soap", IngestHandler.HandleAsync));
        RequireCliCert(endpoints.MapPost("/wifisensor", IngestHandler.HandleAsync));
        RequireCliCert(endpoints.MapPost("/ingest", IngestHandler.HandleAsync));

        endpoints.MapGet("/diag", DiagHandler.HandleAsync);

        return endpoints;
    }

    public static RouteHandlerBuilder RequireCliCert(this RouteHandlerBuilder builder)
    {
        return builder.WithMetadata(new RequireCliCertMetadata());
    }

    public static RouteHandlerBuilder RequireHttpsOnly(this RouteHandlerBuilder builder)
    {
        // Returning without calling next short-circuits the pipeline, so the handler never runs;
        // RequireHttpOnly applies the opposite test.
        return builder.AddEndpointFilter(async (context, next) =>
        {
            if (!context.HttpContext.Request.IsHttps)
                return Results.NotFound();
            return await next(context);
        });
    }

    public static RouteHandlerBuilder RequireHttpOnly(this RouteHandlerBuilder builder)
    {
        return builder.AddEndpointFilter(async (context, next) =>
        {
            if (context.HttpContext.Request.IsHttps)
                return Results.NotFound();
            return await next(context);
        });
    }

    /// <summary>
    /// Example: with requiredPort 8443, a request accepted on local port 8080 gets 404, while one
    /// on 8443 reaches the handler.
    /// </summary>
    public static RouteHandlerBuilder RequireLocalPort(this RouteHandlerBuilder builder, int requiredPort)
    {
        return builder.AddEndpointFilter(async (context, next) =>
        {
            var localPort = context.HttpContext.Connection.LocalPort;
            if (localPort != requiredPort)
                return Results.NotFound();
            return await next(context);
        });
    }

    public sealed class RequireCliCertMetadata;
}
