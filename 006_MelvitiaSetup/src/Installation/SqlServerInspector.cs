/*
 * Discovers the SQL Server instances registered on the local machine and reads each one's TCP and
 * version settings from the registry. GetInstances first collects instance names from the 32-bit
 * view and, on a 64-bit OS, also from the 64-bit view. It then reopens each instance's own
 * registry view to fill in port, port type, TCP flags and version. IsTcpConfigured and
 * CheckAdministratorConnection read only fields that GetInstances filled, so they expect instances
 * it returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Melvitia.MelvitiaDatabase;
using Melvitia.Setup.Common;

namespace Melvitia.Setup.Installation
{
    internal sealed class SqlServerInspector
    {
        public List<MssqlInstanceInfo> GetInstances()
        {
            var result = new List<MssqlInstanceInfo>();

            // The 32-bit view is read first, so a name registered in both views is kept from the
            // 32-bit side with Is64Bit false.
            var registryViews = new List<RegistryView>{
                RegistryView.Registry32
            };

            // On a 32-bit OS only the 32-bit view exists, so the list stays at one entry.
            if (Environment.Is64BitOperatingSystem)
            {
                registryViews.Add(RegistryView.Registry64);
            }

            foreach (var registryView in registryViews)
            {
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                using (var instNamesKey = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL"))
                {
                    // A missing Instance Names key just means that view has no instances; it is
                    // skipped, not treated as an error.
                    if (instNamesKey != null)
                    {
                        foreach (var name in instNamesKey.GetValueNames())
                        {
                            // Deduplicates by instance name across the two views; the first view
                            // to report a name wins.
                            if (!result.Any(item => item.Name == name))
                            {
                                var instanceInfo = new MssqlInstanceInfo
                                {
                                    Name = name,
                                    RegKeyName = (string)instNamesKey.GetValue(name),
                                    Is64Bit = registryView == RegistryView.Registry64
                                };

                                result.Add(instanceInfo);
                            }
                        }
                    }
                }
            }

            foreach (var instance in result)
            {
                // Each instance is read from the same registry view it was found in, so 32-bit and
                // 64-bit instances resolve their own keys.
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, instance.Is64Bit ? RegistryView.Registry64 : RegistryView.Registry32))
                {
                    using (var instIPAllKey = hklm.OpenSubKey($@"SOFTWARE\Microsoft\Microsoft SQL Server\{instance.RegKeyName}\MSSQLServer\SuperSocketNetLib\Tcp\IPAll"))
                    {
                        try
                        {
                            // With the null-conditional operator, a missing IPAll key yields null
                            // here and falls into the BadConf branch below.
                            var portAsStr = instIPAllKey?.GetValue("TcpPort") as string;
                            var tcpDynamicPorts = instIPAllKey?.GetValue("TcpDynamicPorts") as string;

                            // Both values must be present and be strings; if either is missing,
                            // the port is reported as -1 with BadConf.
                            if (portAsStr == null || tcpDynamicPorts == null)
                            {
                                instance.Port = -1;
                                instance.PortType = MssqlInstanceInfo.PortTypeEnum.BadConf;
                            }
                            else
                            {
                                string usedPortAsStr = portAsStr;
                                instance.PortType = MssqlInstanceInfo.PortTypeEnum.Static;
                                // A non-empty TcpDynamicPorts takes precedence. For example,
                                // TcpPort "1433" with TcpDynamicPorts "49712" gives Dynamic and
                                // port 49712. With TcpDynamicPorts "" the result is Static and
                                // port 1433.
                                if (tcpDynamicPorts != string.Empty)
                                {
                                    instance.PortType = MssqlInstanceInfo.PortTypeEnum.Dynamic;
                                    usedPortAsStr = tcpDynamicPorts;
                                }

                                int port = -1;

                                // Anything that is not a single integer fails here, including
                                // empty text or a comma-separated list, and ends as BadConf.
                                if (int.TryParse(usedPortAsStr, out port))
                                {
                                    instance.Port = port;
                                }
                                else
                                {
                                    instance.Port = -1;
                                    instance.PortType = MssqlInstanceInfo.PortTypeEnum.BadConf;
                                }
                            }
                        }
                        catch
                        {
                            // Any exception while reading or parsing the port values is also
                            // reported as a bad configuration rather than aborting discovery.
                            instance.Port = -1;
                            instance.PortType = MssqlInstanceInfo.PortTypeEnum.BadConf;
                        }
                    }

                    using (var instTcpKey = hklm.OpenSubKey($@"SOFTWARE\Microsoft\Microsoft SQL Server\{instance.RegKeyName}\MSSQLServer\SuperSocketNetLib\Tcp"))
                    {
                        // Only a DWORD value of exactly 1 counts. A missing key, a missing value
                        // or a non-integer type all give false.
                        instance.TcpEnabled = instTcpKey?.GetValue("Enabled") is int enabled && enabled == 1;
                        instance.ListenOnAllIPs = instTcpKey?.GetValue("ListenOnAllIPs") is int listenOnAllIPs && listenOnAllIPs == 1;
                    }

                    using (var instSetupKey = hklm.OpenSubKey($@"SOFTWARE\Microsoft\Microsoft SQL Server\{instance.RegKeyName}\Setup"))
                    {
                        var versionAsString = instSetupKey?.GetValue("Version") as string;

                        // Only text that parses as a Version reaches SetVersion. Null or malformed
                        // text gets a placeholder VerInfo that is marked unsupported.
                        if (Version.TryParse(versionAsString, out _))
                        {
                            instance.SetVersion(versionAsString);
                        }
                        else
                        {
                            instance.VerInfo = new MssqlVerInfo
                            {
                                Name = LocalStr.UnableToParseMssqlVersion,
                                SupportedByCDB = false
                            };
                        }
                    }
                }
            }

            return result;
        }

        public bool IsTcpConfigured(MssqlInstanceInfo instance)
        {
            // All four conditions must hold. A dynamic port fails even when its number is in the
            // allowed list, and so does a BadConf instance.
            return instance.TcpEnabled
                && instance.ListenOnAllIPs
                && instance.PortType == MssqlInstanceInfo.PortTypeEnum.Static
                && Consts.SQLSERVER_POSSIBLE_PORTS.Any(port => port == instance.Port);
        }

        public CheckConnectionToSqlServerResultEnum CheckAdministratorConnection(
            MssqlInstanceInfo instance,
            string password,
            out ConnPars connection)
        {
            connection = new ConnPars()
            {
                ServerType = ServerTypeEnum.Mssql,
                OSAuth = false,
                Server = string.Format("127.0.0.1,{0}", instance.Port),
                User = "sa",
                Password = password,
            };

            // The connection outcome comes entirely from Cdb; this method adds no error handling
            // of its own.
            return new Cdb(connection).CheckConnectionToSqlServer();
        }
    }
}
