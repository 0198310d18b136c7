/*
 * Checks two helpers of the setup's common library. The first encodes a password as the setup
 * stores it, writes it into a registry file that the registry layer reads through an environment
 * variable, and expects the services' configuration reader to give back the plain password in its
 * connection string. The second checks that GetAvailPort returns the first candidate nobody
 * listens on and throws when none is free.
 */
using System.Net;
using System.Net.Sockets;
using CdbService.Common.Configuration;
using Melvitia.Setup.Common;
using Microsoft.Data.SqlClient;
using Microsoft.Win32;

namespace Setup.Tests
{
    public class CommonHelperTests
    {
        [Fact]
        public void ServicesReadThePasswordTheSetupWrites()
        {
            var file = Path.GetTempFileName();
            try
            {
                // The encoded password is escaped for .reg string syntax, backslashes doubled and
                // quotes escaped; the semicolon in it checks that the connection string keeps it
                // inside the password.
                var stored = CommonHelper.EncDecConnParsRegistryPwd("Wr1ter;Pwd").Replace("\\", "\\\\").Replace("\"", "\\\"");
                File.WriteAllText(file, $"""
                    Windows Registry Editor Version 5.00

                    [HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\MelvitiaLoggers\DldbSoapServer\DbConnPars]
                    "Server"="127.0.0.1,1433"
                    "OSAuthent"="No"
                    "User_Name"="writer"
                    "Password"="{stored}"
                    "Database"="dldb"
                    """);
                // RegistryKey.FileVariable names the environment variable through which the
                // registry layer finds this file.
                Environment.SetEnvironmentVariable(RegistryKey.FileVariable, file);
                // The file's section sits under WOW6432Node, while the reader asks for the plain
                // path through the 32-bit view and must still find it.
                using var reader = new RegistryConfReader(RegistryHive.LocalMachine, RegistryView.Registry32, @"SOFTWARE\MelvitiaLoggers\DldbSoapServer");
                using var sec = reader.OpenSec("DbConnPars");
                Assert.Equal("Wr1ter;Pwd", new SqlConnectionStringBuilder(RegistryConfReaderDbHelper.CreateConnectionString(sec)).Password);
                // A null password encodes to an empty string.
                Assert.Equal("", CommonHelper.EncDecConnParsRegistryPwd(null));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AvailablePortIsTheFirstFreeOne()
        {
            // This listener keeps one port busy; the second is bound and released at once, so its
            // port is known to be free.
            var busy = new TcpListener(IPAddress.Loopback, 0);
            busy.Start();
            try
            {
                int used = ((IPEndPoint)busy.LocalEndpoint).Port;
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                int freePort = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();

                // Candidates are tried in order, so the busy port is skipped and the free one
                // returned.
                Assert.Equal(freePort, CommonHelper.GetAvailPort([used, freePort]));
                var ex = Assert.Throws<Exception>(() => CommonHelper.GetAvailPort([used]));
                Assert.Equal($"No available port found for {used}", ex.Message);
            }
            finally
            {
                busy.Stop();
            }
        }
    }
}
