/*
 * Builds the service's HTML diagnostic page: database diagnostics, service and database versions,
 * configured endpoints and paths, listening addresses, and details of the current request. Each
 * part is appended to one StringBuilder in page order. The result is then wrapped by
 * DiagnosticPage.BuildFullPage. A failure in the database or interface lookup is shown as a failed
 * list item and does not end the request.
 */
using System.Reflection;
using System.Text;
using CdbService.Common.Diagnostics;
using CdbService.Common.Hosting;
using CdbWebViewer.Configuration;
using CdbWebViewer.Infrastructure;
using CdbWebViewer.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Options;

namespace CdbWebViewer.Handlers;

/// <summary>Handler serving the service diagnostic page.</summary>
public static class DiagHandler
{
    /// <summary>Builds and returns the diagnostic HTML page.</summary>
    public static IResult Handle(
        HttpContext context,
        IOptions<DatabaseOptions> database,
        IOptions<HttpEndpointOptions> http,
        IOptions<FrontendConfigOptions> frontend,
        IOptions<FrontendHostingOptions> hosting,
        IHostEnvironment environment,
        ServiceLifetimeHooks lifetime)
    {
        var content = new StringBuilder();
        var versionManager = new CdbWebViewerDbVersionManager();

        string db;
        var curVersion = "?";

        try
        {
            // curVersion comes back as an out value so the database version can still be shown
            // when building the rest of the page; a thrown exception leaves it at "?". The viewer
            // only reads, so its account needs no write access.
            db = DatabaseDiagnostics.GetDiagHtmlDbDiagnostics(
                database.Value.SqlConnectionString,
                versionManager,
                out curVersion,
                requireWriteAccess: false);
        }
        catch (Exception ex)
        {
            // Any exception becomes a single failed item under the same heading, so the rest of
            // the page is still built and returned.
            db = $"<h2>Database diagnostics</h2><ul><li class=\"failed\">{DiagnosticPage.Html(ex.Message)}</li></ul>";
        }

        content.AppendLine("<main><section><h1>CdbWebViewer Diagnostic page</h1></section>");
        content.AppendLine("<section><dl>");

        var assembly = Assembly.GetEntryAssembly();
        var versionText = assembly?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;

        DiagnosticPage.Row(content, "Service version:",
            versionText?.Split('+')[0] ?? assembly?.GetName().Version?.ToString(3));

        DiagnosticPage.Row(content, "Database version:", curVersion);
        DiagnosticPage.Row(content, "Supported database versions:", versionManager.SupportedVersions);
        // Local server time, in the current culture's general format.
        DiagnosticPage.Row(content, "Script generation time:", DateTime.Now.ToString("G"));
        // Shows "?" when no start time has been recorded.
        DiagnosticPage.Row(content, "Last service start at:", lifetime.ServiceStartedAtUtc?.ToLocalTime().ToString("G") ?? "?");
        DiagnosticPage.Row(content, "HTTP endpoint:", http.Value.Url);
        DiagnosticPage.Row(content, "C++ server URL:", frontend.Value.CppServerUrl);
        // The hosting option's root path is resolved against the content root.
        DiagnosticPage.Row(content, "Frontend path:", hosting.Value.GetFullRootPath(environment.ContentRootPath));
        content.AppendLine("</dl></section>");

        content.AppendLine($"<section>{db}</section>");

        content.AppendLine("<section><h2>Service is listening on these network endpoints:</h2><ul>");

        // An interface lookup error is listed but does not stop the page. The returned interfaces
        // are used later to name the local interface.
        var interfaces = DiagnosticPage.TryGetInterfaces(out var interfaceError);
        if (!string.IsNullOrEmpty(interfaceError))
        {
            content.AppendLine($"<li class=\"failed\">{DiagnosticPage.Html(interfaceError)}</li>");
        }

        var server = context.RequestServices.GetRequiredService<IServer>();
        // Lists the server's bound addresses; when the feature is absent, the loop runs over an
        // empty collection.
        foreach (var address in server.Features.Get<IServerAddressesFeature>()?.Addresses ?? [])
            content.AppendLine($"<li>{DiagnosticPage.Html(address)}</li>");

        content.AppendLine("</ul></section>");

        content.AppendLine("<section><h2>Current diagnostic request details</h2><dl class=\"unbolded\">");
        DiagnosticPage.Row(content, "HTTPS:", context.Request.IsHttps ? "yes" : "no");
        DiagnosticPage.Row(content, "Local port:", context.Connection.LocalPort);

        // Normalized once, so the same value is both shown and compared by string with the
        // interface IPs. When nothing matches, null is passed for the interface name.
        var localIp = DiagnosticPage.NormalizeIpAddress(context.Connection.LocalIpAddress);
        DiagnosticPage.Row(content, "Local IP address:", localIp);

        DiagnosticPage.Row(content, "Remote IP address:", DiagnosticPage.NormalizeIpAddress(context.Connection.RemoteIpAddress));
        DiagnosticPage.Row(content, "Network interface:", interfaces.FirstOrDefault(i => i.IP == localIp?.ToString())?.Name);
        DiagnosticPage.Row(content, "Request URL:", context.Request.GetEncodedUrl());
        content.AppendLine("</dl></section></main>");

        // no-store stops clients from caching a page that reports live state.
        context.Response.Headers.CacheControl = "no-store";

        return Results.Content(
            DiagnosticPage.BuildFullPage("CdbWebViewer - Diagnostic", content.ToString()),
            "text/html; charset=utf-8",
            Encoding.UTF8);
    }
}
