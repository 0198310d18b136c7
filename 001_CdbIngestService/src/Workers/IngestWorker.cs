/*
 * Consumes the ingest queue with several parallel loops and stores each payload through
 * StoreService. A payload is first parsed as device SOAP XML, and only an XmlException falls back
 * to JSON. There, an array-start check picks the ULogger decoder; otherwise a type number picks
 * the wifi-sensor or WebSensor2 decoder. Errors before parsing succeeds count as parse failures
 * and go, rate-limited, to the database event log. Errors after parsing count as store failures:
 * they are sent to RetryScheduler until RetryCountLimit and then logged. Cancellation of the host
 * token is rethrown, not handled.
 */
using CdbIngestService.Configuration;
using CdbIngestService.Converters;
using CdbIngestService.Database;
using CdbIngestService.Helpers;
using CdbIngestService.Infrastructure;
using CdbIngestService.Services;
using CdbService.Common.Logging;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using DataProcCommon.Converters.Common;
using DataProcCommon.Converters.ULogger;
using EvdaBex.Converters.WifiSensor;
using EvdaBex.Converters.WebSensor2;
using EvdaBex.Model.Message;
using WebSensorParser.Verifiers;
using WebSensorParserNetStd.Converters;
using WebSensorParserNetStd.SoapModel;

namespace CdbIngestService.Workers;

public class IngestWorker : BackgroundService
{
    private readonly IngestServiceOptions _options;
    private readonly IngestQueue _ingestQueue;
    private readonly RetryScheduler _retryScheduler;
    private readonly StoreService _storeService;
    private readonly Statistics _statistics;
    private readonly ILogger<IngestWorker> _logger;
    private readonly IDeduplicatedLogger<IngestWorker> _deduplicatedLogger;

    public IngestWorker(
        IOptions<IngestServiceOptions> options,
        IngestQueue ingestQueue,
        RetryScheduler retryScheduler,
        StoreService storeService,
        Statistics statistics,
        ILogger<IngestWorker> logger,
        IDeduplicatedLogger<IngestWorker> deduplicatedLogger)
    {
        // Options are read once here; later configuration changes do not alter parallelism, retry
        // limit or suppression time.
        _options = options.Value;
        _ingestQueue = ingestQueue;
        _retryScheduler = retryScheduler;
        _storeService = storeService;
        _statistics = statistics;
        _logger = logger;
        _deduplicatedLogger = deduplicatedLogger;
    }

    protected override async Task ExecuteAsync(CancellationToken ct)
    {
        _logger.LogTrace("IngestSoapWorker started");

        // DegreeOfParallelism consumers share one queue, each handling one item at a time, so at
        // most that many items are processed at once. Zero starts no consumer and WhenAll
        // completes immediately; a negative value makes Enumerable.Range throw.
        var tasks = Enumerable.Range(0, _options.DegreeOfParallelism)
            .Select(workerId => RunConsumerAsync(workerId, ct))
            .ToArray();

        try
        {
            // ProcessItemAsync catches errors from individual items, so a consumer ends when the
            // token is cancelled or the queue enumeration stops.
            await Task.WhenAll(tasks);
        }
        finally
        {
            _logger.LogTrace("IngestSoapWorker stopped");
        }
    }

    private async Task RunConsumerAsync(int workerId, CancellationToken ct)
    {
        // Items are awaited one by one, so each is stored, scheduled for retry or logged before
        // this consumer reads the next.
        await foreach (var item in _ingestQueue.ReadAllAsync(ct))
            await ProcessItemAsync(item, workerId, ct);
    }

    /// <summary>
    /// Last-resort guard: anything ProcessItemAsyncInternal rethrows, for example when the database
    /// event log cannot be written, is logged through the deduplicated logger with repeats
    /// suppressed for SuppressDuplicateErrorsForMinutes, so one bad item does not stop its
    /// consumer.
    /// </summary>
    private async Task ProcessItemAsync(IngestQueue.Item item, int workerId, CancellationToken ct)
    {
        try
        {
            await ProcessItemAsyncInternal(item, workerId, ct);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            _deduplicatedLogger.LogErrorDeduplicated(
                "Processing sample failed:\r\n" + "payload:\r\n" + LogHelper.GetPayloadStrForLog(item?.Payload),
                TimeSpan.FromMinutes(_options.SuppressDuplicateErrorsForMinutes),
                ex);
        }
    }

    private async Task ProcessItemAsyncInternal(IngestQueue.Item item, int workerId, CancellationToken ct)
    {
        // Set just before each store call. It splits failures into parse failures (false), which
        // are logged, and store failures (true), which are retried.
        var succParsed = false;

        try
        {
            _logger.LogDebug("IngestSoapWorker processing at: {Time}, WorkerId={WorkerId}", DateTimeOffset.Now, workerId);

            // Zkus nejprve detekci SOAP/XML
            var srcName = $"SOAP server at {item.LocalIp ?? "?"}:{item.LocalPort}";
            // Kept so that, if JSON also fails, both causes can be reported together.
            XmlException? xmlParseEx = null;
            object? verifier = null;
            SoapMethodEnum method = default;

            // Only XmlException is caught, so any other error from the XML parser skips the JSON
            // attempt and reaches the outer handler as a parse failure.
            try
            {
                (verifier, method) = DeviceSoapXmlParser.Parse(item.Payload);
            }
            catch (XmlException ex)
            {
                // XML parsování selhalo; zkus JSON
                xmlParseEx = ex;
            }

            // XML path: the sample counts as stored only after StoreSoapXml returns. An unknown
            // SOAP method throws inside StoreSoapXml after succParsed is set, so it is handled as
            // a store failure and retried.
            if (xmlParseEx == null)
            {
                succParsed = true;
                await StoreSoapXml(item, srcName, verifier!, method, ct);
                _statistics.IncStoredSamples();
                return;
            }

            // Any failure in this block except cancellation of the host token is wrapped, together
            // with the earlier XML error, in an AggregateException. The outer handler and event
            // log therefore see both causes. A store failure after a successful JSON parse is
            // wrapped the same way but still counts as a store failure through succParsed.
            try
            {
                // Both JSON paths decode the payload bytes as UTF-8; invalid byte sequences become
                // replacement characters rather than throwing.
                var payloadStr = Encoding.UTF8.GetString(item.Payload);

                // The helper receives the text, a limit of 10 and '['. A match sends the text to
                // the ULogger decoder; anything else goes to the type-number dispatch.
                if (StringHelper.StartsWithCharIgnoringLeadingWhitespaceWithinN(payloadStr, 10, '['))
                {
                    var msg = new ULoggerDataSampleJsonDecoder().Parse(payloadStr);
                    succParsed = true;
                    await _storeService.InsertULoggerSampleAsync(
                        msg,
                       item.ArrivalUtcDt,
                       srcName,
                       item.RemoteIp,
                       ct);
                }
                else
                {
                    // ParseType also returns the parsed JObject, so the decoders reuse it instead
                    // of parsing the text again. Only types 2 and 5 are handled. Any other number
                    // throws InvalidDataException while succParsed is still false, so it ends as a
                    // parse failure.
                    var jsonType = LikeWifiSensJsonDecoderHelper.ParseType(payloadStr, out JObject jObject);
                    switch (jsonType)
                    {
                        case 2:
                            var wifiSensorMsg = WifiSensorJsonDecoder.Parse(jObject);
                            succParsed = true;
                            await _storeService.InsertWifiSensorSampleAsync(
                                wifiSensorMsg,
                                item.ArrivalUtcDt,
                                srcName,
                                item.RemoteIp,
                                ct);
                            break;

                        case 5:
                            var webSensor2Msg = WebSensor2JsonDecoder.Parse(jObject);
                            succParsed = true;
                            await _storeService.InsertWebSensor2SampleAsync(
                                webSensor2Msg,
                                item.ArrivalUtcDt,
                                srcName,
                                item.RemoteIp,
                                ct);
                            break;
                        default:
                            throw new InvalidDataException($"Wifi like payload arrived, but unknown json type ({jsonType}): {payloadStr}");
                    }
                }

                // Reached once for whichever JSON branch stored the sample.
                _statistics.IncStoredSamples();
                return;
            }
            catch (Exception jsonEx) when (jsonEx is not OperationCanceledException || !ct.IsCancellationRequested)
            {
                // Obě metody selhaly
                throw new AggregateException("Processing sample failed.",
                    new Exception("Procesing JSON failed.", jsonEx),
                    new Exception("Parsing XML failed.", xmlParseEx!));
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Host cancellation is rethrown unchanged, so shutdown neither retries nor logs the
            // item.
            throw;
        }
        catch (Exception ex)
        {
            // The catch at the end of this block throws the original ex, so any failure while
            // counting, scheduling or logging is replaced by the processing error, which
            // ProcessItemAsync then logs.
            try
            {
                if (!succParsed)
                {
                    // Parse failures are counted and not retried. The event-log write is skipped
                    // whenever ShouldLog returns false for this exception within the suppression
                    // window.
                    _statistics.IncFailedParseRequests();

                    if (_deduplicatedLogger.ShouldLog(
                        TimeSpan.FromMinutes(_options.SuppressDuplicateErrorsForMinutes), ex))
                    {
                        await _storeService.InsertDbLogAsync(
                            "Processing sample failed:\r\n" +
                            "payload:\r\n" +
                            LogHelper.GetPayloadStrForLog(item?.Payload) + "\r\n" +
                            "Exception:\r\n" +
                            $"{ex}",
                            DbEventLogLevel.Error,
                            DbEventLogType.CdbIngestServiceErrors,
                            ct);
                    }
                }
                else
                {
                    // Retries continue while RetryCount is below RetryCountLimit. With a limit of
                    // 3, an item at 0 is scheduled after failures at counts 0, 1 and 2; the
                    // failure at count 3 falls through as a failed store, giving four attempts in
                    // all.
                    if (item.RetryCount < _options.RetryCountLimit)
                    {
                        item.IncRetryCount();
                        // The channel is unbounded, so this returns without waiting for the retry
                        // time, and the item leaves this consumer until RetryScheduler re-enqueues
                        // it.
                        await _retryScheduler.ScheduleAsync(item, ct);

                        _logger.LogTrace(ex,
                            "Failed to process sample. Scheduled for retry. RetryCount={RetryCount}, NextAttemptUtc={NextAttemptUtc}",
                            item.RetryCount, item.NextAttemptUtc);
                        return;
                    }

                    // Retry budget exhausted; from here the item is only logged.
                    _statistics.IncFailedStoreSamples();

                    // Becomes true when the event-log write succeeds or ShouldLog skips it. Only a
                    // throwing ShouldLog or InsertDbLogAsync leaves it false, and then the
                    // processing error is rethrown so ProcessItemAsync still records it.
                    var succLoggedIntoDbEventLog = false;
                    try
                    {
                        if (_deduplicatedLogger.ShouldLog(
                            TimeSpan.FromMinutes(_options.SuppressDuplicateErrorsForMinutes), ex))
                        {

                            await _storeService.InsertDbLogAsync(
                                "Processing sample failed:\r\n" +
                                "payload:\r\n" +
                                LogHelper.GetPayloadStrForLog(item?.Payload) + "\r\n" +
                                "Exception:\r\n" +
                                $"{ex}",
                                DbEventLogLevel.Error,
                                DbEventLogType.CdbIngestServiceErrors,
                                ct);
                        }
                        succLoggedIntoDbEventLog = true;
                    }
                    catch
                    {
                        // ignored
                    }

                    if (!succLoggedIntoDbEventLog)
                        throw;
                }
            }
            catch
            {
                throw ex;
            }
        }
    }

    /// <summary>
    /// Passes the verifier to the StoreService insert matching the SOAP method; each Insert/Store
    /// pair shares one target. The "as" casts hand StoreService null when the verifier has another
    /// type. Unknown methods throw NotImplementedException, which the caller treats as a store
    /// failure because succParsed is already true.
    /// </summary>
    private async Task StoreSoapXml(
        IngestQueue.Item item,
        string srcName,
        object verifier,
        SoapMethodEnum method,
        CancellationToken ct)
    {
        switch (method)
        {
            case SoapMethodEnum.InsertTxData:
            case SoapMethodEnum.StoreTxSample:
                await _storeService.InsertTxHxCompleteSampleAsync(
                    verifier as HxxxxVerifier,
                    item.ArrivalUtcDt,
                    srcName,
                    item.RemoteIp,
                    ct);
                break;

            case SoapMethodEnum.InsertTxxxxData:
                await _storeService.InsertTxxxxCompleteSampleAsync(
                    verifier as TxxxxVerifier,
                    item.ArrivalUtcDt,
                    srcName,
                    item.RemoteIp,
                    ct);
                break;

            case SoapMethodEnum.InsertHxCO2Data:
            case SoapMethodEnum.StoreHxCO2Sample:
                await _storeService.InsertHxxxxCO2CompleteSampleAsync(
                    verifier as HxxxxCO2Verifier,
                    item.ArrivalUtcDt,
                    srcName,
                    item.RemoteIp,
                    ct);
                break;

            case SoapMethodEnum.InsertTxxxxCO2Data:
                await _storeService.InsertTxxxxCO2CompleteSampleAsync(
                    verifier as TxxxxCO2Verifier,
                    item.ArrivalUtcDt,
                    srcName,
                    item.RemoteIp,
                    ct);
                break;

            case SoapMethodEnum.InsertP85xxData:
                await _storeService.InsertP85xxCompleteSampleAsync(
                    verifier as P85xxVerifier,
                    item.ArrivalUtcDt,
                    srcName,
                    item.RemoteIp,
                    ct);
                break;

            case SoapMethodEnum.InsertP8xxxData:
                await _storeService.InsertP8xxxTRhCompleteSampleAsync(
                    verifier as P8xxxVerifier,
                    item.ArrivalUtcDt,
                    srcName,
                    item.RemoteIp,
                    ct);
                break;

            case SoapMethodEnum.InsertMSxData:
                await _storeService.InsertMsxSampleAsync(
                    verifier as MSxVerifier,
                    item.ArrivalUtcDt,
                    srcName,
                    item.RemoteIp,
                    ct);
                break;

            case SoapMethodEnum.InsertP2520Data:
                await _storeService.InsertP2520SampleAsync(
                    verifier as P2520Verifier,
                    item.ArrivalUtcDt,
                    srcName,
                    item.RemoteIp,
                    ct);
                break;

            case SoapMethodEnum.Insert3rdPtyDevData:
                await _storeService.Insert3rdPtyDevSampleAsync(
                    verifier as _3rdPtyDevVerifier,
                    item.ArrivalUtcDt,
                    srcName,
                    item.RemoteIp,
                    ct);
                break;

            case SoapMethodEnum.InsertP8xxxBinInData:
                await _storeService.InsertP8xxxBinInSampleAsync(
                    verifier as P8xxxBinInVerifier,
                    item.ArrivalUtcDt,
                    srcName,
                    item.RemoteIp,
                    ct);
                break;

            default:
                throw new NotImplementedException($"Not implemented for SOAP method {method}");
        }
    }
}
