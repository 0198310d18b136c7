/*
 * A destination that receives each LogEntry with its already formatted text, tagged by SinkType.
 */
using System;
using CdbService.Common.Logging.ServiceLogger.Formatters;

namespace CdbService.Common.Logging.ServiceLogger.Sinks;

public interface ISink
{
    SinkType SinkType { get; }
    void Write(LogEntry entry, string formattedMessage);
}

public enum SinkType
{
    Console,
    File,
    ResourceBasedEventLog
}
