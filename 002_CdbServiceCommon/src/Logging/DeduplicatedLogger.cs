using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;

namespace CdbService.Common.Logging;

/// <summary>
/// Suppresses repeats of the same message, exception type, exception message and discriminator within
/// a caller-given window.
/// </summary>
public sealed class DeduplicatedLogger<T> : IDeduplicatedLogger<T>
{
	private readonly ILogger<T> _logger;
	private readonly ConcurrentDictionary<(string? message, Type exType, string exMessage, int discriminator), DateTime> _lastLoggedUtc = new();

	public DeduplicatedLogger(ILogger<T> logger)
	{
		_logger = logger;
	}

	public void LogErrorDeduplicated(string message, TimeSpan suppressFor, Exception ex, int discriminator = 0)
	{
		// dedupe errors by message, exception type, error message and integer discriminator

		if (!ShouldLog(suppressFor, ex, discriminator, message))
		{
			return;
		}

		_logger.LogError(ex, "{Message}", message);
	}

    public bool ShouldLog(TimeSpan suppressFor, Exception ex, int discriminator = 0, string? message = null)
    {
        // dedupe errors by message, exception type, error message and integer discriminator
        ArgumentNullException.ThrowIfNull(ex);

        // Exceptions with an empty message are never deduplicated, since they would all share one
        // key.
        if (string.IsNullOrEmpty(ex.Message))
        {
            return true;
        }

        // A zero window disables suppression entirely.
        if (suppressFor == TimeSpan.Zero)
        {
            return true;
        }

        var now = DateTime.UtcNow;
        var key = (message, ex.GetType(), ex.Message, discriminator);
        // The stored time only moves forward once the window has elapsed. With a 5-minute window,
        // a repeat at 3 minutes keeps the old time and is suppressed, while one at 6 minutes is
        // logged and restarts the window.
        var updated = _lastLoggedUtc.AddOrUpdate(
            key,
            _ => now,
            (_, previous) => now - previous >= suppressFor ? now : previous);

        // Equality with this call's timestamp means this caller added or refreshed the entry, so
        // it alone logs.
        return updated == now;
    }
}
