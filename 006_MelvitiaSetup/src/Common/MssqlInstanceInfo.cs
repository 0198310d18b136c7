using System;

namespace Melvitia.Setup.Common
{
    /// <summary>
    /// A SQL Server version and whether the system supports it.
    /// </summary>
    public class MssqlVerInfo
    {
        public string Name { get; set; }
        public bool SupportedByCDB { get; set; }
    }

    /// <summary>
    /// A SQL Server instance of this computer as its registry describes it.
    /// </summary>
    public class MssqlInstanceInfo
    {
        public enum PortTypeEnum { Static, Dynamic, BadConf }

        public string Name { get; set; }
        public string RegKeyName { get; set; }
        public bool Is64Bit { get; set; }
        public int Port { get; set; }
        public PortTypeEnum PortType { get; set; }
        public bool TcpEnabled { get; set; }
        public bool ListenOnAllIPs { get; set; }
        public MssqlVerInfo VerInfo { get; set; }

        /// <summary>
        /// The instance's Windows service: MSSQLSERVER for the default instance, MSSQL$name for a named one.
        /// </summary>
        public string ServiceProgName => Name == "MSSQLSERVER" ? Name : "MSSQL$" + Name;

        /// <summary>
        /// Sets VerInfo from a version such as "15.0.2000.5"; SQL Server 2008 (10) and later are supported.
        /// </summary>
        public void SetVersion(string version)
        {
            var v = Version.Parse(version);
            string name;
            switch (v.Major)
            {
                case 10: name = v.Minor >= 50 ? "SQL Server 2008 R2" : "SQL Server 2008"; break;
                case 11: name = "SQL Server 2012"; break;
                case 12: name = "SQL Server 2014"; break;
                case 13: name = "SQL Server 2016"; break;
                case 14: name = "SQL Server 2017"; break;
                case 15: name = "SQL Server 2019"; break;
                case 16: name = "SQL Server 2022"; break;
                default: name = "SQL Server " + version; break;
            }
            VerInfo = new MssqlVerInfo { Name = name + " (" + version + ")", SupportedByCDB = v.Major >= 10 };
        }
    }
}
