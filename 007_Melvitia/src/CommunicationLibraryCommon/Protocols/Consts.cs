/*
 * Protocol constants shared across protocols: the RTC read payload length and a reusable empty
 * data array.
 */
namespace Melvitia.CommunicationLibraryCommon.Protocols
{
    public static class Consts
    {
        public const int READ_RTC_DATA_LEN = 16;
        public static readonly byte[] DATA_EMPTY = new byte[] { };
    }
}
