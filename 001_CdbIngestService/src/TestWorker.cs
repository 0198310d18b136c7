/*
 * Writes the same timestamp message at Information, Warning and Error level once a second until
 * the stopping token is cancelled; cancellation also ends the pending delay with an exception.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public class TestWorker : BackgroundService
{
    private readonly ILogger<TestWorker> _logger;

    public TestWorker(ILogger<TestWorker> logger)
    {
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            _logger.LogInformation("Worker running at: {time}", DateTimeOffset.Now);
            _logger.LogWarning("Worker running at: {time}", DateTimeOffset.Now);
            _logger.LogError("Worker running at: {time}", DateTimeOffset.Now);
            await Task.Delay(1000, stoppingToken);
        }
    }
}
