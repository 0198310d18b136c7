/*
 * Keeps counters and queue high-water marks that workers update concurrently. Counters go through
 * Interlocked.Increment and maxima through a compare-exchange loop, so no concurrent update is
 * lost; the getters read the fields directly. ServiceStartedAtUtc stays null until MarkStarted is
 * called, and IsStopping is never reset once set.
 */
namespace CdbIngestService.Services;

/// <summary>
/// Counters since the service started, shown on the diagnostic page.
/// </summary>
public sealed class Statistics
{
    private int _receivedRequests, _storedSamples, _failedStoreSamples, _failedParseRequests, _maxRequestInQueue, _maxRequestInRetryQueue;

    public DateTimeOffset? ServiceStartedAtUtc { get; private set; }
    public bool IsStopping { get; private set; }
    public int ReceivedRequests => _receivedRequests;
    public int StoredSamples => _storedSamples;
    public int FailedStoreSamples => _failedStoreSamples;
    public int FailedParseRequests => _failedParseRequests;
    public int MaxRequestInQueue => _maxRequestInQueue;
    public int MaxRequestInRetryQueue => _maxRequestInRetryQueue;

    public void MarkStarted() => ServiceStartedAtUtc = DateTimeOffset.UtcNow;
    public void MarkStopping() => IsStopping = true;
    public void IncReceivedRequests() => Interlocked.Increment(ref _receivedRequests);
    public void IncStoredSamples() => Interlocked.Increment(ref _storedSamples);
    public void IncFailedStoreSamples() => Interlocked.Increment(ref _failedStoreSamples);
    public void IncFailedParseRequests() => Interlocked.Increment(ref _failedParseRequests);
    public void UpdateMaxRequestsInQueue(int count) => UpdateMax(ref _maxRequestInQueue, count);
    public void UpdateMaxRequestsInRetryQueue(int count) => UpdateMax(ref _maxRequestInRetryQueue, count);

    private static void UpdateMax(ref int max, int value)
    {
        int current;
        // Loops until value is no larger than the stored maximum or the exchange wins. Example:
        // the maximum is 5 and threads bring 7 and 9. If 7 wins, the exchange for 9 fails, rereads
        // 7, and then sets 9.
        while (value > (current = Volatile.Read(ref max)) && Interlocked.CompareExchange(ref max, value, current) != current)
        {
        }
    }
}
