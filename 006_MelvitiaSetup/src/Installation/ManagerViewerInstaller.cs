/*
 * Installs and configures the desktop manager and viewer tools. Install stops the services, runs
 * the bundled installer hidden with silent switches and waits, treating a nonzero exit code as
 * failure. Configure writes per-user connection settings for the database viewer, which signs in
 * as reader_extra with a stored password, and for the administration utility, which signs in as sa
 * with no password written.
 */
using System;
using System.Diagnostics;
using System.IO;
using Melvitia.Setup.VM;
using Microsoft.Win32;
using Melvitia.Setup.Common;
using LocalStr = Melvitia.Setup.Properties.Resources;
using System.Security.Principal;
using Melvitia.Setup.Rebranding;

namespace Melvitia.Setup.Installation
{
    sealed class ManagerViewerInstaller
    {
        public void Install()
        {
            ServiceHelper.StopAllCdbServices();

            ProcessStartInfo lPsi = new ProcessStartInfo();
            lPsi.CreateNoWindow = true;
            // CreateNoWindow takes effect only when UseShellExecute is false.
            lPsi.UseShellExecute = false;
            lPsi.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"SYSTEM\MelvitiaDatabase.exe");
            lPsi.WindowStyle = ProcessWindowStyle.Hidden;
            // These switches run the installer silently with the manager and viewer components and
            // a desktop icon, without cancel or restart, in English.
            lPsi.Arguments = "/silent /components=\"installmanager,installviewer\" /tasks=\"desktopicon\" /nocancel /norestart /lang=\"en\"";

            using (Process process = Process.Start(lPsi))
            {
                process.WaitForExit();
                // A nonzero exit code raises an exception with the code in its message; zero
                // counts as success.
                if (process.ExitCode != 0)
                {
                    throw new Exception(string.Format(LocalStr.FMT_InstallationwasnotcompletedExitcodeX1, process.ExitCode));
                }
            }
        }

        public void Configure(Parameters parameters)
        {
            // The settings go under the current user, so they apply only to the account that runs
            // setup.
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
            {
                using (RegistryKey sk = key.CreateSubKey(@"Software\MelvitiaLoggers\Database viewer\Dldb"))
                {
                    sk.SetValue("DriverID", "MSSQL", RegistryValueKind.String);
                    sk.SetValue("Server", string.Format("127.0.0.1,{0}", parameters.InstanceInfo.Port), RegistryValueKind.String);

                    sk.SetValue("OSAuthent", "No", RegistryValueKind.String);
                    sk.SetValue("User_Name", "reader_extra", RegistryValueKind.String);
                    // The value stored is what CommonHelper.EncDecConnParsRegistryPwd returns for
                    // the reader_extra password, not the parameter itself.
                    sk.SetValue("Password", CommonHelper.EncDecConnParsRegistryPwd(parameters.ReaderExtraPwd), RegistryValueKind.String);
                    sk.SetValue("Database", Consts.DATABASE, RegistryValueKind.String);
                }

                using (RegistryKey sk = key.CreateSubKey(@"Software\MelvitiaLoggers\Database Administration Utility\Dldb"))
                {
                    sk.SetValue("DriverID", "MSSQL", RegistryValueKind.String);
                    sk.SetValue("Server", string.Format("127.0.0.1,{0}", parameters.InstanceInfo.Port), RegistryValueKind.String);

                    sk.SetValue("OSAuthent", "No", RegistryValueKind.String);
                    // No password is written for sa.
                    sk.SetValue("User_Name", "sa", RegistryValueKind.String);
                    sk.SetValue("Database", Consts.DATABASE, RegistryValueKind.String);
                }

                using (RegistryKey sk = key.CreateSubKey(@"Software\MelvitiaLoggers\Database Administration Utility\Conf"))
                {
                    sk.SetValue("RememberConnPars", "1", RegistryValueKind.String);
                }
            }
        }
    }
}
