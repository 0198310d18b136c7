using CdbIngestService.Configuration;
using CdbIngestService.Converters;
using CdbIngestService.Hosting;
using CdbIngestService.Helpers;
using CdbIngestService.Infrastructure;
using CdbIngestService.Security;
using CdbIngestService.Security.Certs;
using CdbIngestService.Security.Middleware;
using CdbIngestService.Services;
using CdbIngestService.Workers;
using CdbService.Common.Logging;
using DataProcCommon.Converters.Common;
using DataProcCommon.Converters.ULogger;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Xml;
using EvdaBex.Model.Message;

namespace CdbIngestService.Handlers;

/// <summary>
/// Entry point for device uploads. It checks the body size and identifies the device series from
/// the payload. For series that can use HTTPS it enforces the HTTPS and client-certificate rules.
/// It then queues the raw bytes and replies in the format each series expects.
/// </summary>
public class IngestHandler
{
    // in websensors 2.0 specification & old http plugin configuration instructions, 
    // there is unusual "Request Body" - any text, so we answer with text
    private const string DATA_RECEIVED_TEXT_RESPONSE = "Data received.";

    // WifiSensors payloads are like JSON type 2 ... we decide to respond with unusual text (suggested by a device supplier)
    // This response type is not recognized by CDB web app (the status is displayed as shema error)
    private const string DATA_RECEIVED_JSON_RESPONSE_FOR_WIFISENSORS = "{\"Result\":true,\"Message\":\"Data received.\"}";

    public static async Task HandleAsync(
        HttpContext ctx,
        IngestQueue ingestQueue,
        Statistics statistics,
        CertsContainer certsContainer,
        IOptions<IngestServiceOptions> ingestServiceOptions,
        IOptions<HttpServerOptions> httpServerOptions,
        ILogger<IngestHandler> logger,
        IDeduplicatedLogger<IngestWorker> deduplicatedLogger)
    {
        // The body is read into a buffer of exactly the declared length, so a request without
        // Content-Length is refused with 411.
        if (ctx.Request.ContentLength == null)
        {
            ctx.Response.StatusCode = StatusCodes.Status411LengthRequired;
            return;
        }
        var cl = ctx.Request.ContentLength.Value;
        var maxBodySize = ctx.Features.Get<IHttpMaxRequestBodySizeFeature>()?.MaxRequestBodySize;
        // A byte[] cannot exceed Array.MaxLength, so that value also caps an unlimited (null)
        // server limit. Negative lengths are rejected too.
        var allowedBodySize = Math.Min(maxBodySize ?? Array.MaxLength, Array.MaxLength);
        if (cl < 0 || cl > allowedBodySize)
        {
            ctx.Response.StatusCode = StatusCodes.Status413PayloadTooLarge;
            return;
        }
        var buffer = new byte[cl];
        // Throws if the body ends before the declared length.
        await ctx.Request.Body.ReadExactlyAsync(buffer);


        bool devSerieFromPayloadSupportsHttps;
        CertsContainer.SslDevSerie devSerieFromPayload;
        // Any decode failure gives 400. The log entry is deduplicated over
        // SuppressDuplicateErrorsForMinutes.
        try
        {
            (devSerieFromPayloadSupportsHttps, devSerieFromPayload) = DecodeDevSerie(buffer);
        }
        catch (Exception ex)
        {
            deduplicatedLogger.LogErrorDeduplicated(
                "Failed to decode dev serie from payload:\r\npayload:\r\n" + LogHelper.GetPayloadStrForLog(buffer),
                TimeSpan.FromMinutes(ingestServiceOptions.Value.SuppressDuplicateErrorsForMinutes), ex);
            ctx.Response.StatusCode = StatusCodes.Status400BadRequest;
            return;
        }

        // SOAP XML payloads come back with the flag false, so they always skip the HTTPS and
        // certificate checks.
        if (devSerieFromPayloadSupportsHttps)
        {
            // test https cert requirements
            bool requiresHttps = false;
            switch (devSerieFromPayload)
            {
                case CertsContainer.SslDevSerie.WebSensor2:
                    requiresHttps = httpServerOptions.Value.HttpsRequiredWS2;
                    break;
                case CertsContainer.SslDevSerie.WifiSensor:
                    requiresHttps = httpServerOptions.Value.HttpsRequiredWifiSens;
                    break;
                case CertsContainer.SslDevSerie.ULogger:
                    requiresHttps = httpServerOptions.Value.HttpsRequiredULogger;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(devSerieFromPayload));
            }
            if (requiresHttps && !ctx.Request.IsHttps)
            {
                // incoming is not secured
                ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }
            // Even when HTTPS is not required, a request that did arrive over HTTPS still has its
            // client certificate checked unless validation is disabled.
            if (ctx.Request.IsHttps)
            {
                // https incoming
                if (!httpServerOptions.Value.DisableCliCertValidation)
                {
                    // we validate cli issuer against concrete settings

                    // get cli cert from request context
                    var cliCertContext = ctx.GetCliCertContext();
                    if (cliCertContext == null)
                    {
                        // no validation with cli cert took place
                        ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
                        return;
                    }

                    // get cli cert tp by dev serie
                    var trustedThumbprint = certsContainer.GetTrustedCliCertCaThumbprintSha256ByDevSerie(devSerieFromPayload);
                    // The CA that validated the client certificate must be the one configured for
                    // the series the payload claims. A certificate issued for one series therefore
                    // cannot post data as another series.
                    if (trustedThumbprint != cliCertContext.MatchedTrustedCaThumbprintSha256)
                    {
                        // dev serie does not match trusted thumbprint
                        ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
                        return;
                    }
                }
            }
        }


        var localIpAddrStr = ctx.Connection.LocalIpAddress?.ToString();
        var localPort = ctx.Connection.LocalPort;
        var remoteIpAddrStr = ctx.Connection.RemoteIpAddress?.ToString(); // for ipv6 scoped, not identifying the interface within scope
        if (logger.IsEnabled(LogLevel.Debug))
            logger.LogDebug("Content from IP " + remoteIpAddrStr + ":" + Encoding.UTF8.GetString(buffer));

        // put on queue ... based on configured size, the operation can be blocking and thus naturally congests http acks
        await ingestQueue.WriteAsync(new IngestQueue.Item(buffer, localIpAddrStr, localPort, remoteIpAddrStr, DateTime.UtcNow));
        // Counted only after the item has been accepted by the queue.
        statistics.IncReceivedRequests();

        // send response (regulary or blocking aware)
        string? sendResponse = null;
        // WifiSensor gets JSON. SOAP XML and ULogger get plain text. WebSensor2 sent as JSON type
        // 5 gets 200 with an empty body.
        if (devSerieFromPayloadSupportsHttps && devSerieFromPayload == CertsContainer.SslDevSerie.WifiSensor)
        {
            ctx.Response.ContentType = "application/json";
            sendResponse = DATA_RECEIVED_JSON_RESPONSE_FOR_WIFISENSORS;
        }
        else if (!devSerieFromPayloadSupportsHttps || 
            (devSerieFromPayloadSupportsHttps && devSerieFromPayload == CertsContainer.SslDevSerie.ULogger))
        {
            sendResponse = DATA_RECEIVED_TEXT_RESPONSE;
        }
        ctx.Response.StatusCode = StatusCodes.Status200OK;
        if (sendResponse != null)
        {
            ctx.Response.ContentLength = Encoding.UTF8.GetByteCount(sendResponse); // TCP TIME_WAIT waiting issue reported with tempv 105 (ESP82666 with RTC onboard)
            await ctx.Response.WriteAsync(sendResponse, Encoding.UTF8, ctx.RequestAborted);
        }
        else
        {
            // An explicit zero length is sent when there is no body.
            ctx.Response.ContentLength = 0;
        }
    }

    /// <summary>
    /// Returns (series supports HTTPS, series). Only an XmlException falls through to the JSON
    /// attempt; any other exception from the XML parse leaves this method unwrapped.
    /// </summary>
    private static (bool, CertsContainer.SslDevSerie) DecodeDevSerie(byte[] payload)
    {
        XmlException? xmlParseException = null;
        try
        {
            _ = DeviceSoapXmlParser.Parse(payload);
            return (false, CertsContainer.SslDevSerie.WebSensor2);
        }
        catch (XmlException ex)
        {
            // trying WifiSensorsV2 or U-logger
            xmlParseException = ex;
        }
        // persumably not XML, trying ... WifiSensorsV2 or U-logger
        try
        {
            // try it as json
            var payloadStr = Encoding.UTF8.GetString(payload);
            // '[' among the first 10 characters, ignoring leading whitespace, marks a JSON array,
            // which is treated as ULogger. The parsed result is discarded; parsing only validates
            // the payload.
            bool jsonEnumerable = StringHelper.StartsWithCharIgnoringLeadingWhitespaceWithinN(payloadStr, 10, '[');
            if (jsonEnumerable)
            {
                _ = new ULoggerDataSampleJsonDecoder().Parse(payloadStr);
                return (true, CertsContainer.SslDevSerie.ULogger);
            }
            else
            {
                // Type 2 maps to WifiSensor and type 5 to WebSensor2. Any other type throws, and
                // the catch below wraps that exception.
                var jsonType = LikeWifiSensJsonDecoderHelper.ParseType(payloadStr, out _);
                switch (jsonType)
                {
                    case 2:
                        return (true, CertsContainer.SslDevSerie.WifiSensor);
                    case 5:
                        return (true, CertsContainer.SslDevSerie.WebSensor2);
                    default:
                        throw new InvalidDataException($"Wifi like payload arrived, but unknown json type ({jsonType}): {payloadStr}");
                }
            }
        }
        catch (Exception ex)
        {
            // not parsable as json or even as xml
            throw new AggregateException("Processing sample failed.", new Exception("Procesing JSON failed.", ex), new Exception("Parsing XML failed.", xmlParseException));
        }
    }
}
