/*
 * Formats a LogEntry as text, tagged with its FormatterType.
 */
namespace CdbService.Common.Logging.ServiceLogger.Formatters;

public interface IFormatter
{
    FormatterType FormatterType { get; }
    string Format(LogEntry entry);
}

public enum FormatterType
{
    SimpleText,
    EventLog
}
