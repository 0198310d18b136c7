namespace Melvitia.CommunicationLibraryCommon.Protocols.XPortFlashProtocol
{
    /// <summary>
    /// Flash areas; the values are the protocol's area numbers.
    /// </summary>
    public enum AreaEnum
    {
        E0 = 0,
        E1 = 1,
        E2 = 2,
        E3 = 3,
        E4 = 4,
        E5 = 5,
        E6 = 6,
        E7 = 7
    }

    public enum VersionEnum
    {
        X5,
        X6,
        X8,
        X9
    }
}
