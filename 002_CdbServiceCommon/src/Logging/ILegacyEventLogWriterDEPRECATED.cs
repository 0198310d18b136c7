/*
 * Contract for writing text messages at information, warning or error level.
 */
namespace CdbService.Common.Logging;

public interface ILegacyEventLogWriterDEPRECATED
{
    void WriteInformation(string value);

    void WriteWarning(string value);

    void WriteError(string value);
}
