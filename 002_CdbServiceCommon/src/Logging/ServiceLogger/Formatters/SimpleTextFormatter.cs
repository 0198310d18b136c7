/*
 * Formats a log entry as one pipe-separated line, such as "timestamp | ERROR | Category |
 * EventId=5 | Scopes: a => b | message". An exception follows on the next lines. The options are
 * re-read on every call.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CdbService.Common.Logging.ServiceLogger.Formatters;

namespace CdbService.Common.Logging.ServiceLogger.Formatters
{
	/// <summary>
	/// Options for a console-style text formatter. Intended as generic human-readable logs.
	/// </summary>
	public sealed class SimpleTextFormatterOptions : FormatterOptions
	{
		public string TimestampFormat { get; set; } = "yyyy-MM-dd HH:mm:ss.fff";
		public bool IncludeCategory { get; set; } = true;
	}

	/// <summary>
	/// Console-style text formatter.
	/// </summary>
	public sealed class SimpleTextFormatter : IFormatter
	{
		private readonly Func<SimpleTextFormatterOptions> _getOptions;

		public SimpleTextFormatter(IOptionsMonitor<SimpleTextFormatterOptions> options)
		{
			_getOptions = () => options.CurrentValue;
		}

		public FormatterType FormatterType => FormatterType.SimpleText;

		public string Format(LogEntry entry)
		{
			var options = _getOptions();
			var sb = new StringBuilder();

			sb.Append(entry.Timestamp.ToString(options.TimestampFormat));
			sb.Append(" | ");
			sb.Append(entry.LogLevel.ToString().ToUpperInvariant());

			if (options.IncludeCategory) {
				sb.Append(" | ");
				sb.Append(entry.Category);
			}

			// An event id of 0 is treated as unset and left out of the line.
			if (entry.EventId.Id != 0) {
				sb.Append(" | EventId=");
				sb.Append(entry.EventId.Id);
			}

			// Scopes appear only when enabled and present, joined in their stored order with " =>
			// ".
			if (options.IncludeScopes && entry.Scopes.Count > 0) {
				sb.Append(" | Scopes: ");
				sb.Append(string.Join(" => ", entry.Scopes));
			}

			sb.Append(" | ");
			sb.Append(entry.Message);

			if (entry.Exception != null) {
				sb.AppendLine();
				sb.Append(FormatExceptionHelper.FormatException(entry.Exception, options.IncludeExceptionStackTrace));
			}

			return sb.ToString();
		}
	}
}
