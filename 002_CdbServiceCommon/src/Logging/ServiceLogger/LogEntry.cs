/*
 * One log event as ServiceLogger captures it. It is built once per call, so every formatter and
 * sink sees the same timestamp, message, exception and scope strings.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace CdbService.Common.Logging.ServiceLogger;

public sealed class LogEntry
{
	public DateTime Timestamp { get; init; }

	public LogLevel LogLevel { get; init; }

	public string Category { get; init; } = string.Empty;

	public EventId EventId { get; init; }

	public string Message { get; init; } = string.Empty;

	public Exception? Exception { get; init; }

	public IReadOnlyList<string> Scopes { get; init; } = Array.Empty<string>();
}
