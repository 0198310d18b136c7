using System.Text.RegularExpressions;
using System.Xml.Linq;
using Melvitia.MelvitiaDatabase;
using TestSupport;

namespace MelvitiaDatabase.Tests;

// The setup's database library on net10.0 against the SQL Server stand-in, in the order the setup uses it.
public sealed class CdbTests : IDisposable
{
    private readonly SqlStandIn _server = new();
    private static string SetupFile(string path) => Path.Combine(SqlStandIn.RepoRoot, "006_MelvitiaSetup", path);

    public void Dispose() => _server.Dispose();

    private ConnPars Sa(string? database = "dldb", string password = SqlStandIn.SaPassword) => new()
    {
        ServerType = ServerTypeEnum.Mssql, Server = $"127.0.0.1,{_server.Port}", User = "sa", Password = password, Database = database
    };

    /// <summary>Creates and fills the database as DatabaseInstaller does.</summary>
    private void CreateDatabase(string name)
    {
        new Cdb(Sa(null)).ExecuteStoreCommand($"CREATE DATABASE {name}\nON\n( NAME = {name},\n    FILENAME = 'C:\\data\\{name}.mdf')\nLOG ON\n( NAME = {name}_log,\n    FILENAME = 'C:\\data\\{name}_log.ldf')");
        var cdb = new Cdb(Sa(name));
        Assert.Equal(CheckMelvitiaDatabaseResultEnum.Empty, cdb.CheckMelvitiaDatabase());
        var sb = new System.Text.StringBuilder();
        foreach (var line in File.ReadAllLines(SetupFile("SYSTEM/dldb_mssql_script.sql")))
        {
            if (line.ToLower().Trim() == "go")
            {
                if (sb.ToString().Trim() != "") cdb.ExecuteStoreCommand(sb.ToString().Trim());
                sb.Clear();
            }
            else sb.AppendLine(line);
        }
        cdb.ExecuteStoreCommand($"INSERT INTO keyDbIdentification (db_guid) VALUES ('{Guid.NewGuid():B}')");
    }

    [Fact]
    public void MissingDatabaseIsCreatedFilledAndThenOk()
    {
        Assert.Equal(CheckConnectionToSqlServerResultEnum.OkForSkipCreateDb, new Cdb(Sa(null)).CheckConnectionToSqlServer());
        Assert.Equal(CheckConnectionToDatabaseResultEnum.DatabaseDoesntExists, new Cdb(Sa()).CheckConnectionToDatabase());
        CreateDatabase("dldb");
        Assert.Equal(CheckConnectionToDatabaseResultEnum.Ok, new Cdb(Sa()).CheckConnectionToDatabase());
        Assert.Equal(CheckMelvitiaDatabaseResultEnum.Ok, new Cdb(Sa()).CheckMelvitiaDatabase());
        Assert.Equal(CheckConnectionToDatabaseResultEnum.DatabaseIsSystem, new Cdb(Sa("master")).CheckConnectionToDatabase());
    }

    [Fact]
    public void OlderDatabaseIsBackedUpAndUpgraded()
    {
        CreateDatabase("dldb");
        // What version 22.0 lacked.
        new Cdb(Sa()).ExecuteStoreCommand("DROP INDEX IX_Samples_channel_time ON dbo.Samples; UPDATE dbo.keyVersion SET minor = 0");
        Assert.Equal(CheckMelvitiaDatabaseResultEnum.Older, new Cdb(Sa()).CheckMelvitiaDatabase());

        var backup = Path.Combine(_server.DataDir, "dldb.bak");
        var progress = new List<double>();
        new Cdb(Sa()).BackupDatabase(backup, "dldb", progress.Add);
        Assert.True(new FileInfo(backup).Length > 0);
        Assert.Equal(100, progress.Last());

        using (var context = Cdb.CreateCdbContext(Sa(), true))
        {
            context.Database.Connection.Open();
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
        CreateDatabase("dldb");
        new Cdb(Sa()).ExecuteStoreCommand("INSERT INTO dbo.keyVersion (version_order, major, minor) VALUES (2, 23, 0)");
        Assert.Equal(CheckMelvitiaDatabaseResultEnum.Newer, new Cdb(Sa()).CheckMelvitiaDatabase());

        new Cdb(Sa(null)).ExecuteStoreCommand("CREATE DATABASE other");
        new Cdb(Sa("other")).ExecuteStoreCommand("CREATE TABLE dbo.Things (id int NOT NULL)");
        Assert.Equal(CheckMelvitiaDatabaseResultEnum.NotMelvitiaDb, new Cdb(Sa("other")).CheckMelvitiaDatabase());

        Assert.Equal(CheckConnectionToSqlServerResultEnum.CantLogin, new Cdb(Sa(null, "wrong")).CheckConnectionToSqlServer());
        var nowhere = Sa(null);
        nowhere.Server = $"127.0.0.1,{SqlStandIn.FreePort()}";
        Assert.Equal(CheckConnectionToSqlServerResultEnum.CantConnect, new Cdb(nowhere).CheckConnectionToSqlServer());
    }

    [Fact]
    public void AccountsFromTheTemplatesHaveTheirRights()
    {
        CreateDatabase("dldb");
        var resources = XDocument.Load(SetupFile("src/Properties/Resources.resx")).Root!.Elements("data")
            .ToDictionary(d => (string)d.Attribute("name")!, d => d.Element("value")!.Value);
        foreach (var (template, account, pwd) in new[] { ("SQL_CREATE_READER", "t_reader", "r'pwd"), ("SQL_CREATE_WRITER", "t_writer", "wpwd"), ("SQL_CREATE_RESTRICTED_WRITER", "reader_extra", "xpwd") })
            new Cdb(Sa(null)).ExecuteStoreCommand(string.Format(resources[template], account, pwd.Replace("'", "''"), "dldb"), true);

        var cdb = new Cdb(Sa());
        Assert.True(cdb.ExistsUserAsReader("t_reader"));
        Assert.False(cdb.ExistsUserAsWriter("t_reader"));
        Assert.True(cdb.ExistsUserAsWriter("t_writer"));
        Assert.True(cdb.IsUserAndInRole("reader_extra", "dldb_restricted_writer"));
        Assert.False(cdb.IsUserAndInRole("t_reader", "dldb_restricted_writer"));

        ConnPars As(string user, string pwd) { var p = Sa(); p.User = user; p.Password = pwd; return p; }
        Assert.Equal(CheckServiceabilityResult.Reader, new Cdb(As("t_reader", "r'pwd")).CheckServiceability());
        Assert.Equal(CheckServiceabilityResult.Writer, new Cdb(As("t_writer", "wpwd")).CheckServiceability());
        Assert.Equal(CheckServiceabilityResult.Reader, new Cdb(As("reader_extra", "xpwd")).CheckServiceability());
        Assert.Equal(CheckServiceabilityResult.CantConnect, new Cdb(As("t_writer", "bad")).CheckServiceability());
        Assert.Equal(CheckConnectionToDatabaseResultEnum.ReadOnlyRightsForCheckingProperties, new Cdb(As("t_reader", "r'pwd")).CheckConnectionToDatabase());
    }
}
