/*
 * Sends log entries to the Windows event log through EventLog.WriteEvent, using the source named
 * in the options. Every entry carries the fixed event id and category from
 * LegacyDelphiSoapServerEventIds, the formatted message is passed as the insertion string, and the
 * log level decides the entry type.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CdbService.Common.Logging.ServiceLogger.Sinks;

namespace CdbService.Common.Logging.ServiceLogger.Sinks
{
	public sealed class ResourceBasedEventLogSinkOptions
	{
		public string SourceName { get; set; }
	}

	public sealed class ResourceBasedEventLogSink : ISink
	{
		private readonly IOptionsMonitor<ResourceBasedEventLogSinkOptions> _optionsMonitor;
		private readonly object _sync = new();

		public ResourceBasedEventLogSink(IOptionsMonitor<ResourceBasedEventLogSinkOptions> optionsMonitor)
		{
			_optionsMonitor = optionsMonitor;
		}

		public SinkType SinkType => SinkType.ResourceBasedEventLog;

		public void Write(LogEntry entry, string formattedMessage)
		{
			// The options are read on each write, so a changed SourceName applies at once. Any
			// failure, such as an event log write that the source or the account does not allow,
			// is dropped so that logging never throws.
			try {
				var options = _optionsMonitor.CurrentValue;
				var instance = new EventInstance(
					LegacyDelphiSoapServerEventIds.GenericMessage,
					LegacyDelphiSoapServerEventIds.GenericCategory,
					MapEntryType(entry.LogLevel));

				EventLog.WriteEvent(options.SourceName, instance, formattedMessage);
			} catch { }
		}

		/// <summary>
		/// Critical and Error map to Error and Warning maps to Warning. Every other level,
		/// including None, is written as Information.
		/// </summary>
		private static EventLogEntryType MapEntryType(LogLevel logLevel) => logLevel switch {
			LogLevel.Critical => EventLogEntryType.Error,
			LogLevel.Error => EventLogEntryType.Error,
			LogLevel.Warning => EventLogEntryType.Warning,
			LogLevel.Information => EventLogEntryType.Information,
			LogLevel.Debug => EventLogEntryType.Information,
			LogLevel.Trace => EventLogEntryType.Information,
			_ => EventLogEntryType.Information,
		};

		public static class LegacyDelphiSoapServerEventIds
		{
			public const int GenericMessage = 256;
			public const short GenericCategory = 1;
		}
	}
}
