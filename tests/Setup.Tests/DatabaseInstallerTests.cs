using Melvitia.MelvitiaDatabase;
using Melvitia.Setup.Common;
using Melvitia.Setup.Installation;
using Melvitia.Setup.VM;
using Microsoft.Win32;
using TestSupport;

// Both test classes set the registry file: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Setup.Tests
{
    // The setup's own database installation against the SQL Server stand-in, which holds only sa.
    public sealed class DatabaseInstallerTests : IDisposable
    {
        private readonly SqlStandIn _server = new(accounts: false);
        /// <summary>
        /// Holds the registry file; Dispose deletes it with the folder.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Answers the installer's questions: upgrade and backup questions throw, so the test fails
        /// if the installer treats the database as already present; only main progress values are
        /// recorded.
        /// </summary>
        private sealed class Interaction : IDatabaseInstallationInteraction
        {
            public readonly List<int> Progress = new();
            public bool ConfirmUpgrade() => throw new InvalidOperationException("no upgrade of a new database");
            public string ChooseBackupFile() => throw new InvalidOperationException();
            public bool ConfirmBackup(string backupFile) => throw new InvalidOperationException();
            public void BeginProgress(bool secondary) { }
            public void ReportProgress(int value) => Progress.Add(value);
            public void ReportSecondaryProgress(int value) { }
            public void EndProgress(bool secondary) { }
        }

        private ConnPars Connection(string user, string password, string? database) => new()
        {
            ServerType = ServerTypeEnum.Mssql, Server = $"127.0.0.1,{_server.Port}", User = user, Password = password, Database = database
        };

        [Fact]
        public void CreatesMissingDatabaseAndAccountsThatLogIn()
        {
            // The installer reads SYSTEM\dldb_mssql_script.sql beside the program (a Windows path:
            // one file name here) and the instance's default folders from the registry.
            File.Copy(SqlStandIn.SystemScript, Path.Combine(AppContext.BaseDirectory, @"SYSTEM\dldb_mssql_script.sql"), true);
            var reg = Path.Combine(_dir, "instance.reg");
            File.WriteAllText(reg, """
                Windows Registry Editor Version 5.00

                [HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Microsoft SQL Server\MSSQL16.CDBSQLSERVER\MSSQLServer]
                "DefaultData"="C:\\Data"
                "DefaultLog"="C:\\Log"
                """);
            Environment.SetEnvironmentVariable(RegistryKey.FileVariable, reg);

            // ConnParsSa names the database, while ConnParsSaNoDb connects without one and is used
            // to create logins.
            var parameters = new Parameters
            {
                InstanceInfo = new MssqlInstanceInfo { RegKeyName = "MSSQL16.CDBSQLSERVER", Is64Bit = true },
                ConnParsSa = Connection("sa", SqlStandIn.SaPassword, Consts.DATABASE),
                ConnParsSaNoDb = Connection("sa", SqlStandIn.SaPassword, null),
            };
            var interaction = new Interaction();
            new DatabaseInstaller().CreateOrUpgrade(parameters, interaction);
            // The installer's main progress must end at 100.
            Assert.Equal(100, interaction.Progress.Last());
            Assert.Equal(CheckMelvitiaDatabaseResultEnum.Ok, new Cdb(parameters.ConnParsSa).CheckMelvitiaDatabase());

            var accounts = new DatabaseAccounts();
            // Each tuple gives the account type, its login name and the rights CheckServiceability
            // must report; reader_extra is expected to have reader rights.
            foreach (var (account, name, rights) in new[] { (DatabaseAccountType.Reader, "reader", CheckServiceabilityResult.Reader),
                (DatabaseAccountType.ReaderExtra, "reader_extra", CheckServiceabilityResult.Reader), (DatabaseAccountType.Writer, "writer", CheckServiceabilityResult.Writer) })
            {
                Assert.False(accounts.Exists(parameters.ConnParsSa, account));
                // The password contains an apostrophe, so the login below succeeds only if account
                // creation passes it through intact.
                accounts.Create(parameters.ConnParsSaNoDb, account, name + "'Pwd1");
                Assert.True(accounts.Exists(parameters.ConnParsSa, account));
                Assert.Equal(rights, new Cdb(Connection(name, name + "'Pwd1", Consts.DATABASE)).CheckServiceability());
            }
            // reader_extra must not end up with writer rights.
            Assert.False(new Cdb(parameters.ConnParsSa).ExistsUserAsWriter("reader_extra"));

            // The wizard's check then finds the database current and the wizard may go on.
            var result = new DatabaseCheckResult();
            // Default initial parameters and credentials are enough for the check on a current
            // database.
            new DatabaseInspector().Check(parameters, new InitialParameters(), new DatabaseCredentials(), result);
            Assert.True(result.IsDbCreatedUpgraded);
            Assert.False(result.DbExistsButProblemAndCanNotContinueWizard);
        }
    }
}
