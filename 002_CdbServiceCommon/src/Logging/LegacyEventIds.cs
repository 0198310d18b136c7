using System.Collections.Concurrent;

namespace CdbService.Common.Logging;

public static class LegacyEventIds
{

    // Keep common/base event IDs here so every component writes general
    // information using the same EventId values opened by the EventLog Viewer
    public const int GenericMessage = 256;

    public const short DldbSoapServerCategory = 1;
}
