namespace Melvitia.CommunicationLibraryCommon.Protocols
{
    /// <summary>
    /// Unknown is the default, kept by idents that set no protocol.
    /// </summary>
    public enum ProtocolTypesEnum
    {
        Unknown,
        MultiloggerProtocol,
        RSLoggerProtocol,
        XPortFlashProtocol
    }
}
