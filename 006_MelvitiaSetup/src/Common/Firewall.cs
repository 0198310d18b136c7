using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Melvitia.Setup.Common
{
    /// <summary>
    /// Inbound rules of Windows Firewall, through its command line (netsh advfirewall).
    /// </summary>
    public static class Firewall
    {
        public enum ProtocolEnum { Tcp, Udp }

        private static int Netsh(string arguments, out string output)
        {
            var psi = new ProcessStartInfo("netsh", "advfirewall firewall " + arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
            };
            using (var process = Process.Start(psi))
            {
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// True when a rule of this name exists for the protocol and local port.
        /// </summary>
        public static bool IsRuleSet(string name, ProtocolEnum protocol, int port)
        {
            if (Netsh($"show rule name=\"{name}\"", out string output) != 0)
                return false;
            return Regex.IsMatch(output, $@"^Protocol:\s+{protocol}\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase)
                && Regex.IsMatch(output, $@"^LocalPort:\s+{port}\s*$", RegexOptions.Multiline);
        }

        /// <summary>
        /// Removes every rule of this name; none is no error.
        /// </summary>
        public static void RemoveRule(string name)
        {
            Netsh($"delete rule name=\"{name}\"", out _);
        }

        public static void AddRule(string name, ProtocolEnum protocol, int port)
        {
            if (Netsh($"add rule name=\"{name}\" dir=in action=allow protocol={protocol.ToString().ToUpperInvariant()} localport={port}", out string output) != 0)
                throw new Exception(LocalStr.AddrulestoWindowsFirewall + ": " + output);
        }
    }
}
