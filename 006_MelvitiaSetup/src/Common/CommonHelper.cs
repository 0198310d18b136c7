using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;

namespace Melvitia.Setup.Common
{
    public static class CommonHelper
    {
        /// <summary>
        /// The first port of the list that nothing on this computer listens on (TCP or UDP).
        /// </summary>
        public static int GetAvailPort(int[] ports)
        {
            var properties = IPGlobalProperties.GetIPGlobalProperties();
            var used = properties.GetActiveTcpListeners().Select(e => e.Port)
                .Concat(properties.GetActiveUdpListeners().Select(e => e.Port))
                .ToList();
            foreach (int port in ports)
            {
                if (!used.Contains(port))
                    return port;
            }
            throw new Exception(string.Format(LocalStr.FMT_NoavailableportfoundforX1, string.Join(", ", ports)));
        }

        /// <summary>
        /// Encodes and decodes (the same transform) a password as the services read it from the
        /// registry: each byte of the single-byte ANSI text XORed with 0xBA.
        /// </summary>
        public static string EncDecConnParsRegistryPwd(string pwd)
        {
            if (string.IsNullOrEmpty(pwd))
                return string.Empty;
            var encoding = Encoding.GetEncoding(0);
            if (!encoding.IsSingleByte)
                encoding = Encoding.GetEncoding(28591);
            var bytes = encoding.GetBytes(pwd);
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = (byte)(bytes[i] ^ 0xBA);
            return encoding.GetString(bytes);
        }
    }
}
