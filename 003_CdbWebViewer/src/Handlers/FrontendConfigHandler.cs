/*
 * Serves the configured C++ server URL to the frontend as JSON, under cppServerUrl.
 */
using CdbWebViewer.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.Extensions.Options;

namespace CdbWebViewer.Handlers;

/// <summary>Frontend configuration endpoint.</summary>
public static class FrontendConfigHandler
{
    /// <summary>Returns the backend C++ REST API URL.</summary>
    public static IResult Handle(
        IOptions<FrontendConfigOptions> options,
        HttpResponse response)
    {
        // no-store keeps browsers and proxies from reusing a cached copy.
        response.Headers.CacheControl = "no-store";
        return Results.Ok(new { cppServerUrl = options.Value.CppServerUrl });
    }
}
