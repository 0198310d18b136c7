using System.Diagnostics;
using System.Linq;

namespace CdbService.Common.Logging;
/// <summary>
/// Writes entries under a fixed event source name; the source must already be registered for the
/// writes to succeed.
/// </summary>
public sealed class LegacyEventLogWriterDEPRECATED : ILegacyEventLogWriterDEPRECATED
{
	public const string LogName = "Datalogging";
	public const string SourceName = "DldbSoapSrv";

	public void WriteInformation(string value)
	{
		// The single-string overloads always use event id 256 and category 1.
		Write(256, 1, EventLogEntryType.Information, value);
	}

	public void WriteWarning(string value)
	{
		Write(256, 1, EventLogEntryType.Warning, value);
	}

	public void WriteError(string value)
	{
		Write(256, 1, EventLogEntryType.Error, value);
	}

	public void WriteInformation(int eventId, short categoryId, params string[] values)
	{
		Write(eventId, categoryId, EventLogEntryType.Information, values);
	}

	public void WriteWarning(int eventId, short categoryId, params string[] values)
	{
		Write(eventId, categoryId, EventLogEntryType.Warning, values);
	}

	public void WriteError(int eventId, short categoryId, params string[] values)
	{
		Write(eventId, categoryId, EventLogEntryType.Error, values);
	}

	private static void Write(int eventId, short categoryId, EventLogEntryType entryType, params string[] values)
	{
		var eventInstance = new EventInstance(eventId, categoryId, entryType);

		// The strings are passed as insertion values, in order, for the source's message resource.
		EventLog.WriteEvent(SourceName, eventInstance, [.. values.Cast<object>()]);
	}
}
