/*
 * Writes entries to the Windows event log under the fixed SourceName, with an event id, category
 * and entry type for each call. The single-string methods always pass the generic message id and
 * the SOAP server category. The params overloads let the caller pick both. Every public method
 * goes through one static Write.
 */
using System.Diagnostics;
using System.Linq;

namespace CdbService.Common.Logging;
public sealed class LegacyEventLogWriterDEPRECATED : ILegacyEventLogWriterDEPRECATED
{
	public const string LogName = "Datalogging";
	public const string SourceName = "DldbSoapSrv";

	public void WriteInformation(string value)
	{
		// The single-string overloads always use the generic message event id and the SOAP server
		// category.
		Write(LegacyEventIds.GenericMessage, LegacyEventIds.DldbSoapServerCategory, EventLogEntryType.Information, value);
	}

	public void WriteWarning(string value)
	{
		Write(LegacyEventIds.GenericMessage, LegacyEventIds.DldbSoapServerCategory, EventLogEntryType.Warning, value);
	}

	public void WriteError(string value)
	{
		Write(LegacyEventIds.GenericMessage, LegacyEventIds.DldbSoapServerCategory, EventLogEntryType.Error, value);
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

		// Each string becomes one insertion value in order, so the first value fills the event
		// message's first placeholder.
		EventLog.WriteEvent(SourceName, eventInstance, [.. values.Cast<object>()]);
	}
}
