/*
 * Checks the database diagnostics HTML and the CdbDiagHelper checks against one SqlStandIn server
 * shared by the whole class, which holds the dldb database and an extra database created without
 * the system's objects. VersionManager accepts exactly one major and minor pair, so each test
 * decides whether the database's version counts as supported. The connections vary the account,
 * the database, the password and the port, and each case is matched to its HTML item or enum
 * result.
 */
using CdbService.Common.Diagnostics;
using TestSupport;

namespace CdbServiceCommon.Tests;

/// <summary>
/// The class fixture builds one server for all tests in the class; the tests only read from it.
/// </summary>
public sealed class DatabaseDiagnosticsTests : IClassFixture<DatabaseDiagnosticsTests.StandIn>
{
    public sealed class StandIn : IDisposable
    {
        public SqlStandIn Server { get; } = new($"dldb={SqlStandIn.SystemScript}");

        public StandIn()
        {
            // A database without the system's objects.
            using var cn = new Microsoft.Data.SqlClient.SqlConnection(Server.ConnectionString("sa", SqlStandIn.SaPassword, "master"));
            // Connects to master because otherdb does not exist yet.
            cn.Open();
            using var cmd = cn.CreateCommand();
            cmd.CommandText = "CREATE DATABASE otherdb";
            cmd.ExecuteNonQuery();
        }

        public void Dispose() => Server.Dispose();
    }

    /// <summary>
    /// IsVerSupported is true only for the pair given to the constructor; for example, (22, 1)
    /// accepts 22.1 and rejects 22.0 and 22.2.
    /// </summary>
    private sealed class VersionManager(int major, int minor) : IDbVersionManager
    {
        public bool IsVerSupported(int ma, int mi) => ma == major && mi == minor;
    }

    private readonly SqlStandIn _server;

    public DatabaseDiagnosticsTests(StandIn fixture) => _server = fixture.Server;

    [Fact]
    public void EveryItemPassesAgainstTheCreatedDatabase()
    {
        var html = DatabaseDiagnostics.GetDiagHtmlDbDiagnostics(
            _server.ConnectionString("writer", SqlStandIn.WriterPassword), new VersionManager(22, 1), out var dbVer);

        // The version read from the database comes back through the out parameter.
        Assert.Equal("22.1", dbVer);
        // The search is case-sensitive, so it matches the class="failed" of a failed item.
        Assert.DoesNotContain("failed", html);
        Assert.Contains("<li class=\"passed\">OK Connection to database established</li>", html);
        Assert.Contains("OK Used database account has sufficient rights.", html);
        Assert.Contains("OK The database is verified and supported by this version of service.", html);
    }

    [Fact]
    public void ReaderHasReadRightsOnly()
    {
        var cs = _server.ConnectionString("reader", SqlStandIn.ReaderPassword);
        Assert.Equal(CdbDiagHelper.DbAccessibilityTestResult.ReadAccessible, CdbDiagHelper.TestAccessibility(cs));
        // The reader account passes the connection checks but fails the rights item while write
        // access is required, which is the default.
        Assert.Contains("Failed: Used DB account has readonly rights.", DatabaseDiagnostics.GetDiagHtmlDbDiagnostics(cs, new VersionManager(22, 1), out _));
        // With requireWriteAccess false, the same account passes every item.
        Assert.DoesNotContain("failed", DatabaseDiagnostics.GetDiagHtmlDbDiagnostics(cs, new VersionManager(22, 1), out _, requireWriteAccess: false));
        // master is reported as a system database, and a database that does not exist gives
        // DbNotExistsOrNoRights.
        Assert.Equal(CdbDiagHelper.DbAccessibilityTestResult.DbIsSystem,
            CdbDiagHelper.TestAccessibility(_server.ConnectionString("sa", SqlStandIn.SaPassword, "master")));
        Assert.Equal(CdbDiagHelper.DbAccessibilityTestResult.DbNotExistsOrNoRights,
            CdbDiagHelper.TestAccessibility(_server.ConnectionString("sa", SqlStandIn.SaPassword, "nodb")));
    }

    [Fact]
    public void FailuresAreReported()
    {
        var badPassword = DatabaseDiagnostics.GetDiagHtmlDbDiagnostics(_server.ConnectionString("writer", "wrong"), new VersionManager(22, 1), out var ver);
        Assert.Contains("<li class=\"failed\">Failed: Bad username or password.</li>", badPassword);
        // When the login fails no version can be read, and the out value is "?".
        Assert.Equal("?", ver);

        // A free port with nothing listening, plus a three-second connect timeout, produces the
        // unreachable-server item quickly.
        var nothing = DatabaseDiagnostics.GetDiagHtmlDbDiagnostics(
            $"Server=\"127.0.0.1,{SqlStandIn.FreePort()}\";Database=dldb;User Id=writer;Password=x;Encrypt=True;Connect Timeout=3",
            new VersionManager(22, 1), out _);
        Assert.Contains("Failed: Server unreachable.", nothing);

        var notOurs = DatabaseDiagnostics.GetDiagHtmlDbDiagnostics(_server.ConnectionString("sa", SqlStandIn.SaPassword, "otherdb"), new VersionManager(22, 1), out _);
        // A database without the system's objects is reported as not being the storage database,
        // and VerifyDbIsCdb returns UnknownDb.
        Assert.Contains("Failed: Used database is not storage system database.", notOurs);
        Assert.Equal(CdbDiagHelper.VerifyDbIsCdbResult.UnknownDb,
            CdbDiagHelper.VerifyDbIsCdb(_server.ConnectionString("sa", SqlStandIn.SaPassword, "otherdb"), 22, 1));

        var unsupported = DatabaseDiagnostics.GetDiagHtmlDbDiagnostics(_server.ConnectionString("writer", SqlStandIn.WriterPassword), new VersionManager(22, 0), out ver);
        // Version 22.1 is read, but a manager accepting only 22.0 rejects it; the out value still
        // carries the version that was read.
        Assert.Contains("Failed: Database version 22.1 is not supported by the service.", unsupported);
        Assert.Equal("22.1", ver);
    }

    [Fact]
    public void VersionComparisonFollowsTheProcedure()
    {
        var cs = _server.ConnectionString("writer", SqlStandIn.WriterPassword);
        // The last two arguments are compared with the database's 22.1: an equal pair gives IsCdb,
        // 22.2 gives ApiVerGreaterThanDb and 21.9 gives ApiVerLowerThanDb.
        Assert.Equal(CdbDiagHelper.VerifyDbIsCdbResult.IsCdb, CdbDiagHelper.VerifyDbIsCdb(cs, 22, 1));
        Assert.Equal(CdbDiagHelper.VerifyDbIsCdbResult.IsCdbApiVerGreaterThanDb, CdbDiagHelper.VerifyDbIsCdb(cs, 22, 2));
        Assert.Equal(CdbDiagHelper.VerifyDbIsCdbResult.IsCdbApiVerLowerThanDb, CdbDiagHelper.VerifyDbIsCdb(cs, 21, 9));
        Assert.Equal(CdbDiagHelper.ConnTestResult.Ok, CdbDiagHelper.TestConnection(cs));
    }
}
