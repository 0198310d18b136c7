using System;

namespace CdbService.Common.Logging
{
    /// <summary>
    /// Provides controlled logging of the same error for a limited period of time,
    /// eliminating log spam with repeated messages.
    ///
    /// The message is uniquely identified by the combination of:
    /// <c>message + exception type + optional discriminator (e.g. SQL Server)</c>.
    ///
    /// <code>
    /// // Each message is logged a maximum of once per session:
    /// logger.LogErrorDeduplicated("DB unavailable",       TimeSpan.FromDays(365), ex);
    /// logger.LogErrorDeduplicated("Protocol file fail",   TimeSpan.FromDays(365), ex);
    ///
    /// // Each message separately for each SQL Server (discriminator = hash of InstanceName):
    /// logger.LogErrorDeduplicated("DB instance failed",   TimeSpan.FromDays(365), ex,
    ///                              discriminator: instanceName.GetHashCode());
    ///
    /// // Message logging is retried after two minutes:
    /// logger.LogErrorDeduplicated("Connection failed",    TimeSpan.FromMinutes(2), ex);
    /// </code>
    ///
    /// Duplicate messages are not completely ignored – instead, a periodic summary is written to the log file.
    ///
    /// <example>
    /// A message is repeated 100 times in 5 hours with a cache timeout of 5 minutes and a summary timeout of 120 minutes:
    ///
    /// at [0m]:    first occurrence  →  written immediately to the log file
    /// at [2m]:    repeat occurrences  →  added to counter, not written to log file
    /// at [122m]:  first repeat after timeout, flush at [120m] + occurrence  →  flush summary  +  log duplicate as new one
    /// at [240m]:  first repeat after timeout, flush at [242m] + occurrence  →  flush summary  +  log duplicate as new one
    /// </example>
    ///
    /// Each message can be written to the log file a maximum of once every <c>suppressFor</c> anyway.
    /// If a message flood occurs within [suppressFor], a summary will be written to the log file
    /// only after [suppressFor] at the earliest.
    /// No message repeated during the wait is lost – it's just assigned to the [suppressFor] interval.
    ///
    /// If the <c>ILogger</c> has a buffer configured, it is probably flushed
    /// immediately after logging the message, so the timer for writing the summary may lag slightly behind for messages from the buffer.
    /// This only causes a delay in writing; no message is skipped.
    ///
    /// The repetition counter for each message is reset with each [suppressFor], provided an error is written to the log file
    /// during the check within that period. If it could not be written to the log file (e.g., not flushed), the wait continues recursively at least one shorter interval.
    /// Thus, a summary is always eventually written for all repeated messages.
    ///
    /// If the service (app) terminates, no summary is written to the log again.
    ///
    /// <see cref="ILogger{T}.LogErrorDeduplicated"/>
    /// </summary>
    /// <typeparam name="T">Type logger context</typeparam>
    public interface IDeduplicatedLogger<T>
    {
        /// <summary>
        /// A replacement for <c>logger.LogError(message, ex)</c> that logs
        /// no identical exception with the same message within [suppressFor].
        /// </summary>
        /// <param name="message">Error description.</param>
        /// <param name="suppressFor">
        /// Cooling time interval. Pass a large value (e.g. <c>TimeSpan.FromDays(365)</c>)
        /// to log an error only once per service session.
        /// </param>
        /// <param name="ex">The exception for which the error occurred.</param>
        /// <param name="discriminator">
        /// Optional numeric key that differentiates otherwise identical messages by topic.
        /// </param>
        public void LogErrorDeduplicated(string message, TimeSpan suppressFor, Exception ex, int discriminator = 0);

        /// <summary>
        /// Returns <c>true</c> if an error with the same <c>message</c> + <c>ex type</c> + <c>discriminator</c>
        /// combination should be logged at the moment, i.e. there is no cached record of a recent log entry,
        /// or if that record has expired after <c>suppressFor</c> elapses.
        /// The method itself increments the repetition counter for the event <c>message</c> + <c>ex type</c> + <c>discriminator</c>
        /// and the period in seconds.
        /// </summary>
        /// <param name="ex">The exception for which the error occurred.</param>
        /// <param name="suppressFor">
        /// A time interval during which a specific exception type + message combination is considered unrepeatable.
        /// </param>
        /// <param name="discriminator">
        /// An optional number to distinguish between identical exceptions raised in different contexts
        /// (e.g. a particular SQL server instance).
        /// </param>
        /// <param name="message">Error description, as given to <c>LogErrorDeduplicated</c>.</param>
        public bool ShouldLog(TimeSpan suppressFor, Exception ex, int discriminator = 0, string? message = null);
    }
}
