/*
 * Holds failed ingest items until their retry time and then returns them to the main IngestQueue.
 * ScheduleAsync may be called from any thread and writes into an unbounded channel. The single
 * ExecuteAsync loop drains that channel into a priority queue keyed by NextAttemptUtc, so the
 * earliest due item is at the head. It then either releases a due item or waits for whichever
 * comes first: the head's due time or a new arrival.
 */
using CdbIngestService.Infrastructure;
using System.Threading.Channels;
using Microsoft.Extensions.Hosting;

namespace CdbIngestService.Services;

public sealed class RetryScheduler : BackgroundService
{
    private readonly Channel<IngestQueue.Item> _incoming;
    /// <summary>
    /// Touched only by the ExecuteAsync loop, so it needs no locking.
    /// </summary>
    private readonly PriorityQueue<IngestQueue.Item, DateTimeOffset> _scheduled = new();
    private readonly IngestQueue _mainQueue;
    private readonly Statistics _statistics;
    private readonly ILogger<RetryScheduler> _logger;

    public RetryScheduler(IngestQueue mainQueue, ILogger<RetryScheduler> logger, Statistics statistics)
    {
        _mainQueue = mainQueue;
        _statistics = statistics;
        _logger = logger;

        // One reader matches the single loop; several writers are allowed because parallel ingest
        // consumers may schedule retries at the same time.
        _incoming = Channel.CreateUnbounded<IngestQueue.Item>(new UnboundedChannelOptions
        {
            SingleReader = true,
            SingleWriter = false
        });
    }

    public ValueTask ScheduleAsync(IngestQueue.Item item, CancellationToken ct = default)
        => _incoming.Writer.WriteAsync(item, ct);

    protected override async Task ExecuteAsync(CancellationToken ct)
    {
        _logger.LogTrace("RetryScheduler started");

        // When the delay wins, a channel wait is kept across iterations so a new WaitToReadAsync
        // is not started on every loop.
        Task<bool>? pendingWaitToReadTask = null;

        try
        {
            while (true)
            {
                var dirty = false;
                while (_incoming.Reader.TryRead(out var incoming))
                {
                    _scheduled.Enqueue(incoming, incoming.NextAttemptUtc);
                    dirty = true;
                }

                _statistics.UpdateMaxRequestsInRetryQueue(_scheduled.Count);
                // After draining, a kept wait may already have completed for those items, so it is
                // dropped to avoid a false wake-up.
                if (dirty) pendingWaitToReadTask = null;

                if (_scheduled.Count > 0)
                {
                    _scheduled.TryPeek(out var item, out var nextAttempt);

                    var now = DateTimeOffset.UtcNow;

                    if (nextAttempt <= now)
                    {
                        _scheduled.Dequeue();
                        // An item the main queue refuses is counted as a failed store and dropped.
                        if (!_mainQueue.TryEnqueueRetry(item))
                            _statistics.IncFailedStoreSamples();

                        _logger.LogDebug("Retry item returned to main queue. RetryCount={RetryCount}, NextAttemptUtc={NextAttemptUtc}",
                            item.RetryCount, item.NextAttemptUtc);
                        // Loops again so all due items are released before waiting. Example: items
                        // due at t and t+5s, now t+2s: the first is released at once, then the
                        // loop waits 3 s for the second.
                        continue;
                    }

                    var wait = nextAttempt - now;

                    pendingWaitToReadTask ??= _incoming.Reader.WaitToReadAsync(ct).AsTask();
                    var delayTask = Task.Delay(wait, ct);
                    var completedTask = await Task.WhenAny(pendingWaitToReadTask, delayTask);

                    // The delay won, so the head is due now and the loop rechecks it.
                    if (completedTask != pendingWaitToReadTask)
                        continue;

                    var hasIncoming = await pendingWaitToReadTask;
                    pendingWaitToReadTask = null;
                    // True means new items arrived; false means the channel was completed and
                    // nothing more will come.
                    if (hasIncoming)
                        continue;

                    _logger.LogDebug("RetryScheduler incoming channel completed");
                    return;
                }

                // With nothing scheduled there is no due time, so the loop blocks until an item
                // arrives or the channel completes.
                var more = await _incoming.Reader.WaitToReadAsync(ct);
                pendingWaitToReadTask = null;
                if (!more) break;
            }

            _logger.LogDebug("RetryScheduler incoming channel completed");
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Cancellation of the host token ends the loop quietly; items still scheduled are not
            // sent back.
            _logger.LogTrace("RetryScheduler stopping");
        }
    }
}
