/*
 * Writes each formatted message as one console line under a static lock, so concurrent lines don't
 * interleave.
 */
using System;

namespace CdbService.Common.Logging.ServiceLogger.Sinks;

public sealed class ConsoleSink : ISink
{
	public SinkType SinkType => SinkType.Console;

	private static readonly object Lock = new();

	public void Write(LogEntry entry, string formattedMessage)
	{
		lock (Lock)
		{
			Console.WriteLine(formattedMessage);
		}
	}
}
