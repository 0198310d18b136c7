/*
 * Options for ServiceLogger: a minimum level, Information by default, and definitions pairing a
 * sink with its formatter. A later definition for the same sink replaces an earlier one.
 */
using CdbService.Common.Logging.ServiceLogger.Formatters;
using CdbService.Common.Logging.ServiceLogger.Sinks;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;

namespace CdbService.Common.Logging.ServiceLogger;
public sealed class ServiceLoggerOptions
{
	public LogLevel MinLevel { get; set; } = LogLevel.Information;

	public List<LoggerDef> LoggerDefs { get; set; } = [];
}

public sealed class LoggerDef
{
	public FormatterType Formatter { get; set; }
	public SinkType Sink { get; set; }
}
