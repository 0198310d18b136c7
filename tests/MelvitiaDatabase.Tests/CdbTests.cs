using Melvitia.MelvitiaDatabase;
using TestSupport;

namespace MelvitiaDatabase.Tests;

// The setup's database library on net10.0 against the SQL Server stand-in; tests/Setup.Tests
// creates a database through the setup's own installer.
public sealed class CdbTests : IDisposable
{
    private readonly SqlStandIn _server = new($"dldb={SqlStandIn.SystemScript}");
    private static string SetupFile(string path) => Path.Combine(SqlStandIn.RepoRoot, "006_MelvitiaSetup", path);

    public void Dispose() => _server.Dispose();

    /// <summary>
    /// Builds sa parameters for this server's port; passing null leaves Database unset, as the
    /// CREATE DATABASE and server-level login checks below do.
    /// </summary>
    private ConnPars Sa(string? database = "dldb", string password = SqlStandIn.SaPassword) => new()
    {
        ServerType = ServerTypeEnum.Mssql, Server = $"127.0.0.1,{_server.Port}", User = "sa", Password = password, Database = database
    };

    [Fact]
    public void OlderDatabaseIsBackedUpAndUpgraded()
    {
        // What version 22.0 lacked.
        new Cdb(Sa()).ExecuteStoreCommand("DROP INDEX IX_Samples_channel_time ON dbo.Samples; UPDATE dbo.keyVersion SET minor = 0");
        Assert.Equal(CheckMelvitiaDatabaseResultEnum.Older, new Cdb(Sa()).CheckMelvitiaDatabase());

        var backup = Path.Combine(_server.DataDir, "dldb.bak");
        var progress = new List<double>();
        // The callback collects the reported percentages; the last one must reach 100.
        new Cdb(Sa()).BackupDatabase(backup, "dldb", progress.Add);
        Assert.True(new FileInfo(backup).Length > 0);
        Assert.Equal(100, progress.Last());

        using (var context = Cdb.CreateCdbContext(Sa(), true))
        {
            context.Database.Connection.Open();
            // The context's connection is opened and switched to dldb so the alter script's
            // statements run in that database.
            Cdb.ExecuteStoreCommand(context, "use dldb");
            var steps = new List<(double, double)>();
            using (var script = File.OpenRead(SetupFile("SYSTEM/dldb_mssql_alter_script.sql")))
                Cdb.UpgradeDB(context, script, (a, b) => steps.Add((a, b)));
            Assert.Equal((100, 100), steps.Last());
        }
        Assert.Equal(CheckMelvitiaDatabaseResultEnum.Ok, new Cdb(Sa()).CheckMelvitiaDatabase());
    }

    [Fact]
    public void NewerForeignAndUnreachableAreTold()
    {
        // A second version row, 23.0 with version_order 2, is enough for the check to report
        // Newer.
        new Cdb(Sa()).ExecuteStoreCommand("INSERT INTO dbo.keyVersion (version_order, major, minor) VALUES (2, 23, 0)");
        Assert.Equal(CheckMelvitiaDatabaseResultEnum.Newer, new Cdb(Sa()).CheckMelvitiaDatabase());

        new Cdb(Sa(null)).ExecuteStoreCommand("CREATE DATABASE other");
        // A database holding only an unrelated table is reported as not a Melvitia database.
        new Cdb(Sa("other")).ExecuteStoreCommand("CREATE TABLE dbo.Things (id int NOT NULL)");
        Assert.Equal(CheckMelvitiaDatabaseResultEnum.NotMelvitiaDb, new Cdb(Sa("other")).CheckMelvitiaDatabase());
        Assert.Equal(CheckConnectionToDatabaseResultEnum.DatabaseIsSystem, new Cdb(Sa("master")).CheckConnectionToDatabase());
        var reader = Sa();
        (reader.User, reader.Password) = ("reader", SqlStandIn.ReaderPassword);
        // The reader login lacks write rights, so the connection check reports read-only rights.
        Assert.Equal(CheckConnectionToDatabaseResultEnum.ReadOnlyRightsForCheckingProperties, new Cdb(reader).CheckConnectionToDatabase());

        Assert.Equal(CheckConnectionToSqlServerResultEnum.CantLogin, new Cdb(Sa(null, "wrong")).CheckConnectionToSqlServer());
        var nowhere = Sa(null);
        // FreePort never hands out the running server's port, so nothing listens here and the
        // check reports CantConnect.
        nowhere.Server = $"127.0.0.1,{SqlStandIn.FreePort()}";
        Assert.Equal(CheckConnectionToSqlServerResultEnum.CantConnect, new Cdb(nowhere).CheckConnectionToSqlServer());
    }
}
