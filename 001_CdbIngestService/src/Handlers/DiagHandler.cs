/*
 * Renders an HTML diagnostic page for the ingest service. HandleAsync first collects a DiagModel
 * snapshot from configuration, runtime statistics, the live ingest queue, database diagnostics,
 * network interface enumeration and the current connection. It then turns that model into a body
 * string, and DiagnosticPage.BuildFullPage wraps the body into the page returned as UTF-8
 * text/html. Collecting and rendering are kept apart, so BuildBody reads only the model's values.
 * Each detail of the current connection is read separately, and a failure there keeps a
 * placeholder instead of breaking the page.
 */
using System.Text;
using CdbService.Common.Diagnostics;
using CdbIngestService.Configuration;
using CdbIngestService.Hosting;
using CdbIngestService.Helpers;
using CdbIngestService.Infrastructure;
using CdbIngestService.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.Extensions.Options;

namespace CdbIngestService.Handlers;

/// <summary>
/// The class holds no state and all of its methods are static, so each request builds its own
/// model.
/// </summary>
public class DiagHandler
{
    /// <summary>
    /// This is a flat snapshot of everything the page shows, filled once by CreateModel. Strings
    /// default to empty, except the ActualRequest_ fields, which CreateModel presets to "-".
    /// </summary>
    public sealed class DiagModel
    {
        public string Title { get; set; } = string.Empty;

        public string ServiceVersion { get; set; } = string.Empty;

        public string DatabaseVersion { get; set; } = string.Empty;

        public string SupportedDatabaseVersions { get; set; } = string.Empty;

        public DateTime ScriptGenerationTime { get; set; }

        public int ProcessingThreadCount { get; set; }

        public int RetryCountLimit { get; set; }

        public int RequestsInQueueLimit { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// Null means HTTPS is not configured. BuildBody then shows an "HTTPS disabled" marker on
        /// each endpoint and a failed entry in each example card.
        /// </summary>
        public int? PortSsl { get; set; }

        /// <summary>
        /// This is preformatted by CreateModel and is "?" when statistics hold no start time.
        /// </summary>
        public string ServiceStartDtStr { get; set; } = string.Empty;

        public int ReceivedRequests { get; set; }

        public int StoredSamples { get; set; }

        public int FailedStoreSamples { get; set; }

        public int FailedParseRequests { get; set; }

        public int MaxRequestInQueue { get; set; }

        /// <summary>
        /// This is read live from the queue count, while the neighbouring Max values come from
        /// statistics accumulated since the service started.
        /// </summary>
        public int CurrentRequestInQueue { get; set; }

        public int MaxRequestInRetryQueue { get; set; }

        public IReadOnlyList<DiagnosticPage.NetInterfaceInfo> Interfaces { get; set; } = Array.Empty<DiagnosticPage.NetInterfaceInfo>();

        /// <summary>
        /// When this is not blank it is rendered as a failed list item ahead of the endpoints, and
        /// any enumerated interfaces are still listed.
        /// </summary>
        public string EnumInterfacesError { get; set; } = string.Empty;

        /// <summary>
        /// This is appended to the body as-is, not passed through DiagnosticPage.Html like the
        /// other values. When it is blank the whole section is omitted.
        /// </summary>
        public string DatabaseDiagnosticsHtml { get; set; } = string.Empty;

        /// <summary>
        /// These stay "-" when reading the connection property throws. They become null when the
        /// read itself yields null.
        /// </summary>
        public string ActualRequest_IsHttps { get; set; }

        public string ActualRequest_LocalPort { get; set; }

        public string ActualRequest_LocalIpAddress { get; set; }

        public string ActualRequest_RemoteIpAddress { get; set; }

        public string ActualRequest_NetworkInterfaceName { get; set; }

        public string ActualRequest_Url { get; set; }
    }

    /// <summary>
    /// All work runs synchronously, and the finished HTML is wrapped in a completed task to fit the
    /// async handler signature.
    /// </summary>
    public static Task<IResult> HandleAsync(
        HttpContext ctx,
        DatabaseDiagnosticsService dbDiag,
        IOptions<HttpServerOptions> httpServerOptions,
        IOptions<IngestServiceOptions> ingestServiceOptions,
        Statistics statistics,
        IngestQueue ingestQueue)
    {
        var model = CreateModel(ctx, dbDiag, httpServerOptions.Value, ingestServiceOptions.Value, statistics, ingestQueue);
        var body = BuildBody(model);
        var html = DiagnosticPage.BuildFullPage(model.Title, body);
        return Task.FromResult<IResult>(Results.Content(html, "text/html; charset=utf-8", Encoding.UTF8));
    }

    private static DiagModel CreateModel(
        HttpContext ctx,
        DatabaseDiagnosticsService dbDiag,
        HttpServerOptions httpServerOptions,
        IngestServiceOptions ingestServiceOptions,
        Statistics statistics,
        IngestQueue ingestQueue)
    {
        // This runs one assignment and swallows any exception, so the field keeps its preset "-"
        // when the property can't be read.
        void Silently(Action action)
        {
            try { action(); } catch { }
        }

        // One call returns both the HTML fragment and, through the out parameter, the database
        // version shown separately.
        var dbDiagText = dbDiag.GetDiagHtmlDbDiagnostics(out var dbVer);
        // The interface list and any enumeration error text come back together. BuildBody later
        // filters the list to active, non-loopback interfaces.
        var interfaces = DiagnosticPage.TryGetInterfaces(out var enumErr);
        // The UTC start time is converted to local time in general "G" format, or "?" if it was
        // never recorded.
        var svcStart = statistics.ServiceStartedAtUtc == null ? "?" : statistics.ServiceStartedAtUtc.Value.ToLocalTime().ToString("G");

        var model = new DiagModel
        {
            Title = "Datalogger database SOAP Server - Diagnostic",
            ServiceVersion = AssemblyHelper.GetCurrentExeVersion(),
            DatabaseVersion = dbVer,
            SupportedDatabaseVersions = new CdbIngestServiceDbVersionManager().SupportedVersions,
            ScriptGenerationTime = DateTime.Now,
            ProcessingThreadCount = ingestServiceOptions.DegreeOfParallelism,
            RetryCountLimit = ingestServiceOptions.RetryCountLimit,
            RequestsInQueueLimit = ingestServiceOptions.RequestsInQueueLimit,
            Port = httpServerOptions.Port,
            PortSsl = httpServerOptions.PortSsl,
            ServiceStartDtStr = svcStart,
            ReceivedRequests = statistics.ReceivedRequests,
            StoredSamples = statistics.StoredSamples,
            FailedStoreSamples = statistics.FailedStoreSamples,
            FailedParseRequests = statistics.FailedParseRequests,
            MaxRequestInQueue = statistics.MaxRequestInQueue,
            CurrentRequestInQueue = ingestQueue.Count,
            MaxRequestInRetryQueue = statistics.MaxRequestInRetryQueue,
            Interfaces = interfaces,
            EnumInterfacesError = enumErr,
            DatabaseDiagnosticsHtml = dbDiagText,
            ActualRequest_IsHttps = "-",
            ActualRequest_LocalPort = "-",
            ActualRequest_LocalIpAddress = "-",
            ActualRequest_RemoteIpAddress = "-",
            ActualRequest_NetworkInterfaceName = "-",
            ActualRequest_Url = "-"
        };

        // Each connection detail gets its own guarded call, so one failure doesn't skip the
        // details after it.
        Silently(() => model.ActualRequest_IsHttps = ctx.Request.IsHttps ? "yes" : "no");
        Silently(() => model.ActualRequest_LocalPort = ctx.Connection.LocalPort.ToString());
        // The local IP is resolved outside Silently because the interface-name lookup below reuses
        // it. If normalization throws, it stays null.
        System.Net.IPAddress? localIp = null;
        try { localIp = DiagnosticPage.NormalizeIpAddress(ctx.Connection.LocalIpAddress); } catch { }
        // A null localIp stores null here and replaces the "-" placeholder.
        Silently(() => model.ActualRequest_LocalIpAddress = localIp?.ToString());
        Silently(() => model.ActualRequest_RemoteIpAddress = DiagnosticPage.NormalizeIpAddress(ctx.Connection.RemoteIpAddress)?.ToString());
        Silently(() => model.ActualRequest_NetworkInterfaceName = DiagnosticPage.GetNetworkInterfaceName(localIp));
        Silently(() => model.ActualRequest_Url = ctx.Request.GetEncodedUrl());

        return model;
    }

    private static string BuildBody(DiagModel model)
    {
        var sb = new StringBuilder();
        sb.AppendLine("<main>");

        sb.AppendLine("<section>");
        sb.AppendLine("<h1>Datalogger Database SOAP Server Diagnostic page</h1>");
        sb.AppendLine("</section>");
        sb.AppendLine("<section>");
        sb.AppendLine("<dl>");
        DiagnosticPage.Row(sb, "Service version:", model.ServiceVersion);
        DiagnosticPage.Row(sb, "Database version:", model.DatabaseVersion);
        DiagnosticPage.Row(sb, "Supported database versions:", model.SupportedDatabaseVersions);
        DiagnosticPage.Row(sb, "Script generation time:", model.ScriptGenerationTime.ToString("G"));
        DiagnosticPage.Row(sb, "Processing thread count:", model.ProcessingThreadCount);
        DiagnosticPage.Row(sb, "Retry after error limit:", model.RetryCountLimit);
        DiagnosticPage.Row(sb, "Requests in queue limit:", model.RequestsInQueueLimit);
        sb.AppendLine("</dl>");
        sb.AppendLine("</section>");

        if (!string.IsNullOrWhiteSpace(model.DatabaseDiagnosticsHtml))
        {
            sb.AppendLine("<section>");
            sb.AppendLine(model.DatabaseDiagnosticsHtml);
            sb.AppendLine("</section>");
        }

        sb.AppendLine("<section>");
        sb.AppendLine("<h2>Service is listening on these network endpoints:</h2>");
        sb.AppendLine("<ul>");

        if (!string.IsNullOrWhiteSpace(model.EnumInterfacesError))
            sb.AppendLine($"<li class=\"failed\">{DiagnosticPage.Html(model.EnumInterfacesError)}</li>");

        // Only interfaces that are up and not loopback count. The same list drives both the
        // endpoint list and the example cards, so an empty list produces the failure item and an
        // example section with no heading.
        var activeIps = model.Interfaces.Where(i => i.IsInterfaceUp && !i.IsLoopback).ToList();
        if (activeIps.Count > 0)
        {
            foreach (var ip in activeIps)
            {
                // The HTTPS text is the same for every interface and depends only on whether
                // PortSsl is configured.
                var portSsl = "<span class=\"failed\">HTTPS disabled (not configured)</span>";
                if (model.PortSsl.HasValue)
                    portSsl = $"HTTPS {model.PortSsl.Value}";
                sb.AppendLine($"<li>IP address {DiagnosticPage.Html(ip.IP)} — ports: HTTP {model.Port}, {portSsl}</li>");
            }
        }
        else
        {
            sb.AppendLine("<li class=\"failed\">No enabled network interface found. Verify if the computer is connected to the network.</li>");
        }

        sb.AppendLine("</ul>");
        sb.AppendLine("</section>");

        sb.AppendLine("<section>");
        sb.AppendLine("<h2>Current diagnostic request details</h2>");
        sb.AppendLine("<dl class=\"unbolded\">");
        DiagnosticPage.Row(sb, "HTTPS:", model.ActualRequest_IsHttps);
        DiagnosticPage.Row(sb, "Local port:", model.ActualRequest_LocalPort);
        DiagnosticPage.Row(sb, "Local IP address:", model.ActualRequest_LocalIpAddress);
        DiagnosticPage.Row(sb, "Remote IP address:", model.ActualRequest_RemoteIpAddress);
        DiagnosticPage.Row(sb, "Network interface:", model.ActualRequest_NetworkInterfaceName);
        DiagnosticPage.Row(sb, "Request URL:", model.ActualRequest_Url);
        sb.AppendLine("</dl>");
        sb.AppendLine("</section>");

        sb.AppendLine("<section>");
        // With no active interfaces the section is emitted empty.
        if (activeIps.Count > 0)
        {
            sb.AppendLine("<h2>Device configuration examples for sending data to this service</h2>");
            foreach (var ip in activeIps)
            {
                sb.AppendLine($"<h3>Example for network interface with IP {DiagnosticPage.Html(ip.IP)}:</h3>");
                sb.AppendLine("<div class=\"card\">");
                sb.AppendLine("<dl>");
                DefinitionCard(sb, "Target web page:", "http://" + ip.IP + (model.Port != 80 ? $":{model.Port}" : "") + "/ingest");
                sb.AppendLine("<dd class=\"note\">For devices supporting <b>HTTPS</b> (TAx/PAx Sensors, WiFi Sensors):</dd>");
                // With no HTTPS port there is no URL to show, so a failed entry asks for
                // reconfiguration instead.
                if (!model.PortSsl.HasValue)
                    DefinitionCard(sb, "Target web page:", "The service is not listening for HTTPS requests. Please reconfigure it.", true);
                else
                    DefinitionCard(sb, "Target web page:", "https://" + ip.IP + (model.PortSsl.Value != 443 ? $":{model.PortSsl.Value}" : "") + "/ingest");
                sb.AppendLine("<dd class=\"note\">Note that shorter intervals increase database storage usage:</dd>");
                // The suggested interval is fixed text, not taken from configuration.
                DefinitionCard(sb, "Sending interval:", "5 minutes");
                sb.AppendLine("<dd class=\"note\">Older devices may have these settings configured separately:</dd>");
                // Older devices get the address and port as separate settings. The destination is
                // the plain HTTP port, and the source port is given as the fixed text "0".
                DefinitionCard(sb, "IP address:", ip.IP);
                DefinitionCard(sb, "Destination port:", model.Port);
                DefinitionCard(sb, "Source port:", "0");
                sb.AppendLine("</dl>");
                sb.AppendLine("</div>");
            }
        }
        sb.AppendLine("</section>");

        sb.AppendLine("<section>");
        sb.AppendLine("<h2>Statistic from the last service start</h2>");
        sb.AppendLine("<dl>");
        DiagnosticPage.Row(sb, "Last service start at:", model.ServiceStartDtStr);
        DiagnosticPage.Row(sb, "Received requests:", model.ReceivedRequests);
        DiagnosticPage.Row(sb, "Processed samples:", model.StoredSamples);
        DiagnosticPage.Row(sb, "Failed to store samples", model.FailedStoreSamples);
        DiagnosticPage.Row(sb, "Failed to parse requests", model.FailedParseRequests);
        DiagnosticPage.Row(sb, "Current count of request in queue:", model.CurrentRequestInQueue);
        DiagnosticPage.Row(sb, "Max count of request in queue:", model.MaxRequestInQueue);
        DiagnosticPage.Row(sb, "Max count of request in retry queue:", model.MaxRequestInRetryQueue);
        sb.AppendLine("</dl>");
        sb.AppendLine("</section>");

        sb.AppendLine("</main>");
        return sb.ToString();
    }

    private static void Definition(StringBuilder sb, string key, object? value) =>
        sb.AppendLine($"<dt>{DiagnosticPage.Html(key)}</dt><dd>{DiagnosticPage.Html(value?.ToString())}</dd>");

    /// <summary>
    /// The rows match the plain definition rows but carry a "value" class on the dd. With failed
    /// set, the value is also wrapped in a "failed" span.
    /// </summary>
    private static void DefinitionCard(StringBuilder sb, string key, object? value, bool failed = false)
    {
        if (failed)
            sb.AppendLine($"<dt>{DiagnosticPage.Html(key)}</dt><dd class=\"value\"><span class=\"failed\">{DiagnosticPage.Html(value?.ToString())}</span></dd>");
        else
            sb.AppendLine($"<dt>{DiagnosticPage.Html(key)}</dt><dd class=\"value\">{DiagnosticPage.Html(value?.ToString())}</dd>");
    }
}
