using System.Threading.Channels;
using CdbIngestService.Configuration;
using CdbIngestService.Services;
using Microsoft.Extensions.Options;

namespace CdbIngestService.Infrastructure;

/// <summary>
/// Received payloads waiting for the ingest workers, at most RequestsInQueueLimit of them; a
/// writer waits while the queue is full.
/// </summary>
public sealed class IngestQueue
{
    public sealed class Item(byte[] payload, string? localIp, int localPort, string? remoteIp, DateTime arrivalUtcDt)
    {
        public byte[] Payload { get; } = payload;
        public string? LocalIp { get; } = localIp;
        public int LocalPort { get; } = localPort;
        public string? RemoteIp { get; } = remoteIp;
        public DateTime ArrivalUtcDt { get; } = arrivalUtcDt;
        public int RetryCount { get; private set; }
        public DateTimeOffset NextAttemptUtc { get; private set; } = DateTimeOffset.UtcNow;

        /// <summary>
        /// The next attempt waits 1, 2, 4, ... seconds as retries add up.
        /// </summary>
        public void IncRetryCount()
        {
            RetryCount++;
            NextAttemptUtc = DateTimeOffset.UtcNow.AddSeconds(Math.Pow(2, RetryCount - 1));
        }
    }

    private readonly Channel<Item> _channel;
    private readonly Statistics _statistics;

    public IngestQueue(IOptions<IngestServiceOptions> options, Statistics statistics)
    {
        _statistics = statistics;
        _channel = Channel.CreateBounded<Item>(new BoundedChannelOptions(Math.Max(1, options.Value.RequestsInQueueLimit))
        {
            FullMode = BoundedChannelFullMode.Wait
        });
    }

    public int Count => _channel.Reader.Count;

    public async ValueTask WriteAsync(Item item, CancellationToken ct = default)
    {
        await _channel.Writer.WriteAsync(item, ct);
        _statistics.UpdateMaxRequestsInQueue(Count);
    }

    /// <summary>
    /// Returns a retried item to the queue; false when the queue is full.
    /// </summary>
    public bool TryEnqueueRetry(Item item) => _channel.Writer.TryWrite(item);

    public IAsyncEnumerable<Item> ReadAllAsync(CancellationToken ct) => _channel.Reader.ReadAllAsync(ct);
}
