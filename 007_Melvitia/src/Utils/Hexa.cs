using System;
using System.Globalization;
using System.Text;

namespace Melvitia.Utils.ConvertUtils
{
    public static class Hexa
    {
        /// <summary>
        /// Converts hex digits, two per byte, to bytes, e.g. "0A1b" gives { 0x0A, 0x1B }. With
        /// skipSeparators, spaces, dashes and colons between the digits are ignored ("0A-1B").
        /// Odd digit counts and other characters throw FormatException.
        /// </summary>
        public static byte[] StringToByteArray(string hex, bool skipSeparators)
        {
            if (hex == null)
            {
                throw new ArgumentNullException(nameof(hex));
            }
            if (skipSeparators)
            {
                var sb = new StringBuilder(hex.Length);
                foreach (char c in hex)
                {
                    if (c != ' ' && c != '-' && c != ':')
                    {
                        sb.Append(c);
                    }
                }
                hex = sb.ToString();
            }
            if (hex.Length % 2 != 0)
            {
                throw new FormatException("Hex string must have an even number of digits.");
            }
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(hex.Substring(i * 2, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out bytes[i]))
                {
                    throw new FormatException($"Invalid hex digits at position {i * 2}.");
                }
            }
            return bytes;
        }
    }
}
