/*
 * Installs and configures local SQL Server instances. Install runs the bundled Express setup
 * silently with its configuration file and the sa password, and turns a nonzero exit code into an
 * exception carrying the captured output. ConfigureTcp stops an instance's service and rewrites
 * its registry TCP settings to a static port from the allowed list, then starts it again. The
 * instances it receives need the RegKeyName, Is64Bit and Port values that discovery fills.
 * QuoteArgument applies Windows command-line quoting so that paths and passwords arrive at setup
 * intact.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using Melvitia.Setup.Common;
using Microsoft.Win32;

namespace Melvitia.Setup.Installation
{
    internal sealed class SqlServerInstaller
    {
        public void Install(string saPassword)
        {
            // Setup and its INI file are resolved under the application's base directory. Both
            // arguments go through QuoteArgument, so spaces, quotes and backslashes in the
            // password survive parsing.
            var startInfo = new ProcessStartInfo()
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"SQLEXPR2022x64_ExpressAdv_ENU\SETUP.exe"),
                WindowStyle = ProcessWindowStyle.Hidden,

                Arguments = "/ConfigurationFile=" + QuoteArgument(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"SQLEXPR2022x64_ExpressAdv_ENU\ConfigurationFile.ini"))
                    + " /SAPWD=" + QuoteArgument(saPassword),

                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };

            string outText;
            string errText;
            int exitCode;
            using (var p = Process.Start(startInfo))
            {
                // Both streams are drained asynchronously before WaitForExit; otherwise a full
                // output pipe could block the child while this thread waits for it to exit.
                var stdOutTask = p.StandardOutput.ReadToEndAsync();
                var stdErrTask = p.StandardError.ReadToEndAsync();

                p.WaitForExit();

                // After the process has exited, both reads finish at end of stream, so blocking on
                // them here returns the complete text.
                outText = stdOutTask.GetAwaiter().GetResult();
                errText = stdErrTask.GetAwaiter().GetResult();
                exitCode = p.ExitCode;
            }

            // Exit code 0 means success. Otherwise the message carries the exit code, plus stdout
            // and stderr, each appended on a new line only when it is non-empty.
            if (exitCode == 0)
            {
                return;
            }

            var sb = new StringBuilder();
            if (outText != "")
            {
                sb.AppendLine().Append(outText);
            }

            if (errText != "")
            {
                sb.AppendLine().Append(errText);
            }

            throw new Exception(string.Format(LocalStr.FMT_InstallationwasnotcompletedExitcodeX1AditionalinfoX2, exitCode, sb.ToString()));
        }

        public void ConfigureTcp(MssqlInstanceInfo instance, IEnumerable<MssqlInstanceInfo> instances)
        {
            // The service is stopped before the registry is edited and started again at the end,
            // so it picks up the new TCP settings.
            ServiceHelper.StartStopService(instance.ServiceProgName, "SQL Server", ServiceControlEnum.Stop);
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, instance.Is64Bit ? RegistryView.Registry64 : RegistryView.Registry32))
            {
                using (var tcpKey = hklm.OpenSubKey($@"SOFTWARE\Microsoft\Microsoft SQL Server\{instance.RegKeyName}\MSSQLServer\SuperSocketNetLib\Tcp", true))
                {
                    // Enabled and ListenOnAllIPs are set to 1, the exact values the inspector
                    // treats as enabled.
                    tcpKey.SetValue("Enabled", 1);
                    tcpKey.SetValue("ListenOnAllIPs", 1);
                }

                using (var ipAllKey = hklm.OpenSubKey($@"SOFTWARE\Microsoft\Microsoft SQL Server\{instance.RegKeyName}\MSSQLServer\SuperSocketNetLib\Tcp\IPAll", true))
                {
                    // Clearing TcpDynamicPorts makes the inspector classify the instance as
                    // Static, using TcpPort.
                    ipAllKey.SetValue("TcpDynamicPorts", "");
                    var port = instance.Port;

                    // The current port is kept only if it passes three checks in turn: it is in
                    // the allowed list, no other listed instance uses it, and nothing is listening
                    // on it now.
                    var found = Consts.SQLSERVER_POSSIBLE_PORTS.Any(x => x == port);
                    if (found)
                    {
                        found = !instances.Any(item => (item.Port == port) && (item != instance));
                    }

                    if (found)
                    {
                        found = !(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(item => (item.Port == port)));
                    }

                    if (!found)
                    {
                        // Fallback: the candidates are the allowed ports not held by other
                        // instances. For example, with allowed ports 1433 and 1434 and another
                        // instance on 1433, only 1434 is passed to GetAvailPort.
                        var otherSqlSrvsPorts = instances.Where(x => x != instance).Select(x => x.Port).ToArray();
                        var availableSqlSrvPorts = Consts.SQLSERVER_POSSIBLE_PORTS.Where(x => !otherSqlSrvsPorts.Any(y => y == x)).ToArray();
                        port = CommonHelper.GetAvailPort(availableSqlSrvPorts);
                    }

                    // The port is written as a string value, matching how the inspector reads
                    // TcpPort.
                    ipAllKey.SetValue("TcpPort", port.ToString(), RegistryValueKind.String);
                }
            }

            ServiceHelper.StartStopService(instance.ServiceProgName, "SQL Server", ServiceControlEnum.Start);
        }

        public void StartService(MssqlInstanceInfo instance)
        {
            ServiceHelper.StartStopService(instance.ServiceProgName, "SQL Server", ServiceControlEnum.Start);
        }

        private static string QuoteArgument(string value)
        {
            // A null value is rejected; an empty string becomes just a pair of quotes.
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            var sb = new StringBuilder();
            sb.Append('"');

            // Backslashes are only counted at first, because how many to emit depends on whether a
            // quote, another character or the end follows them.
            int numberBackslashes = 0;
            foreach (var chr in value)
            {
                if (chr == '\\')
                {
                    numberBackslashes += 1;
                    continue;
                }

                if (chr == '"')
                {
                    // Escape all backslashes and the following
                    // double quotation mark.
                    sb.Append('\\', (numberBackslashes * 2) + 1);
                }
                else
                {
                    // Backslashes aren't special here.
                    sb.Append('\\', numberBackslashes);
                }

                sb.Append(chr);

                // Reset count of backslashes.
                numberBackslashes = 0;
            }

            // Escape all backslashes, but let the terminating
            // double quotation mark we add below be interpreted
            // as a metacharacter.
            sb.Append('\\', numberBackslashes * 2);
            // Trace: input a\"b gives "a\\\"b" and input C:\dir\ gives "C:\dir\\", so the closing
            // quote is never escaped.
            sb.Append('"');

            return sb.ToString();
        }
    }
}
