/*
 * Builds the multi-line message text used for event log entries. The options are read through
 * IOptionsMonitor on every Format call, so configuration changes apply without recreating the
 * formatter.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CdbService.Common.Logging.ServiceLogger.Formatters;

namespace CdbService.Common.Logging.ServiceLogger.Formatters
{
	public sealed class EventLogFormatterOptions : FormatterOptions
	{
		public bool IncludeMetadataInMessage { get; set; } = false;
	}

	/// <summary>
	/// Formatter for Windows Event Log and .NET EventLog.
	/// </summary>
	public sealed class EventLogFormatter : IFormatter
	{
		private readonly Func<EventLogFormatterOptions> _getOptions;

		public EventLogFormatter(IOptionsMonitor<EventLogFormatterOptions> options)
		{
			_getOptions = () => options.CurrentValue;
		}

		public FormatterType FormatterType => FormatterType.EventLog;

		/// <summary>
		/// Writes the message, then the optional level, category and event id lines, then the
		/// scopes and the exception, each on its own line. A blank message is skipped, and TrimEnd
		/// drops the final line break left by AppendLine.
		/// </summary>
		public string Format(LogEntry entry)
		{
			var options = _getOptions();
			var sb = new StringBuilder();

			if (!string.IsNullOrWhiteSpace(entry.Message)) {
				sb.AppendLine(entry.Message);
			}

			if (options.IncludeMetadataInMessage) {
				sb.AppendLine($"Level: {entry.LogLevel.ToString().ToUpperInvariant()}");
				sb.AppendLine($"Category: {entry.Category}");
				sb.AppendLine($"EventId: {entry.EventId.Id}");
			}

			if (options.IncludeScopes && entry.Scopes.Count > 0) {
				sb.AppendLine("Scopes:");
				foreach (var scope in entry.Scopes) {
					sb.AppendLine($"  => {scope}");
				}
			}

			if (entry.Exception != null) {
				sb.AppendLine("Exception:");
				sb.AppendLine(FormatExceptionHelper.FormatException(entry.Exception, options.IncludeExceptionStackTrace));
			}

			return sb.ToString().TrimEnd();
		}
	}
}
