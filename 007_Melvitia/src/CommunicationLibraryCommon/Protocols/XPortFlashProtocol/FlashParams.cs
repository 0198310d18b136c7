/*
 * Constants for the XPort flash protocol: header and reset lengths, the length of each memory
 * area, the four-byte header masks for write and read requests and replies, and the reset payload
 * for each version. A small helper also turns an area into its number.
 */
using System.Collections.Generic;

namespace Melvitia.CommunicationLibraryCommon.Protocols.XPortFlashProtocol
{
    public class Consts
    {
        public const int HEADER_LEN = 4;
        public const int RESET_DATA_LEN = 2;
        /// <summary>
        /// E0 is 120 long, and E1 through E7 are each 126.
        /// </summary>
        public static readonly Dictionary<AreaEnum, int> AREA_LENS = new Dictionary<AreaEnum, int>
		{
			{ AreaEnum.E0, 120 },
			{ AreaEnum.E1, 126 },
			{ AreaEnum.E2, 126 },
			{ AreaEnum.E3, 126 },
			{ AreaEnum.E4, 126 },
			{ AreaEnum.E5, 126 },
			{ AreaEnum.E6, 126 },
			{ AreaEnum.E7, 126 },
		};
        /// <summary>
        /// Each mask is HEADER_LEN (4) bytes long, and each RESET_DATA entry is RESET_DATA_LEN (2)
        /// bytes.
        /// </summary>
        public static readonly byte[] WRITE_HEADER_MASK = new byte[] { 0x00, 0x00, 0x00, 0xC0 };
        public static readonly byte[] WRITE_HEADER_REPLY_MASK = new byte[] { 0x00, 0x00, 0x00, 0xB0 };
        public static readonly byte[] READ_HEADER_MASK = new byte[] { 0x00, 0x01, 0x00, 0xE0 };
        public static readonly byte[] READ_HEADER_REPLY_MASK = new byte[] { 0x00, 0x00, 0x00, 0xD0 };
        public static readonly byte[] RESET_HEADER = new byte[] { 0x00, 0x00, 0x00, 0x03 };
        public static readonly Dictionary<VersionEnum, byte[]> RESET_DATA = new Dictionary<VersionEnum, byte[]>
		{
			{ VersionEnum.X5, new byte[] { 0x58, 0x35 } },
			{ VersionEnum.X6, new byte[] { 0x58, 0x36 } },
			{ VersionEnum.X8, new byte[] { 0x58, 0x38 } },
			{ VersionEnum.X9, new byte[] { 0x58, 0x39 } },
		};
    }

    public static class AreaHelper
    {
        public static int AreaToNumber(AreaEnum area)
        {
            // Returns the enum's underlying value, so the number depends on how AreaEnum is
            // declared.
            return (int)area;
        }
    }
}
