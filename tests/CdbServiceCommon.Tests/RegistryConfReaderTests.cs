/*
 * Writes a .reg text to a temporary file and points the environment variable named by
 * RegistryKey.FileVariable at it, so RegistryConfReader reads its keys from that file. The reader
 * opens a base key, and OpenSec opens one named section below it. The Required getters throw with
 * the full value path when a value is missing or malformed, while the other getters fall back to
 * the default they are given. RegistryConfReaderDbHelper turns a section into a SQL connection
 * string with the stored password decoded.
 */
using CdbService.Common.Configuration;
using Microsoft.Data.SqlClient;
using Microsoft.Win32;

namespace CdbServiceCommon.Tests;

// Reads a .reg file through the registry stand-in, as the services do on this machine.
public sealed class RegistryConfReaderTests : IDisposable
{
    /// <summary>
    /// Has no WOW6432Node part: opened with RegistryView.Registry32, this path maps to the
    /// WOW6432Node keys written to the file.
    /// </summary>
    private const string Base = @"SOFTWARE\MelvitiaLoggers\DldbSoapServer";
    private readonly string _file = Path.GetTempFileName();

    public RegistryConfReaderTests()
    {
        // The setup stores the password XORed with 0xBA in a single-byte code page.
        var encodedPwd = new string("se;cr\"et".Select(c => (char)(c ^ 0xBA)).ToArray()).Replace("\\", "\\\\").Replace("\"", "\\\"");
        File.WriteAllText(_file, $$"""
            Windows Registry Editor Version 5.00

            [HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\MelvitiaLoggers\DldbSoapServer\DbConnPars]
            "Server"="127.0.0.1,14330"
            "OSAuthent"="No"
            "User_Name"="writer"
            "Password"="{{encodedPwd}}"
            "Database"="dldb"

            [HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\MelvitiaLoggers\DldbSoapServer\OsDb]
            "Server"="srv"
            "OSAuthent"="yes"
            "User_Name"=""
            "Password"=""
            "Database"="dldb"

            [HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\MelvitiaLoggers\DldbSoapServer\HttpServer]
            "Port"="18080"
            "Bad"="80a"
            "Flag"="1"
            "Off"=" 0 "
            "Word"="true"
            "Blank"="  "
            "Dword"=dword:00000050
            """);
        // The variable is process-wide and is set before any test creates a reader.
        Environment.SetEnvironmentVariable(RegistryKey.FileVariable, _file);
    }

    public void Dispose() => File.Delete(_file);

    [Fact]
    public void ReadsRequiredAndOptionalValues()
    {
        using var reader = new RegistryConfReader(RegistryHive.LocalMachine, RegistryView.Registry32, Base);
        using var sec = reader.OpenSec("HttpServer");

        // Integer values come back as strings, and the dword 0x50 is returned as "80".
        Assert.Equal("18080", sec.RegGetIntRequired("Port"));
        Assert.Equal("80", sec.RegGetIntRequired("Dword"));
        var missing = Assert.Throws<InvalidOperationException>(() => sec.RegGetIntRequired("PortSsl"));
        // The message names the hive and the full path of the missing value.
        Assert.Equal($@"Registry value 'LocalMachine\{Base}\HttpServer\PortSsl' was not found.", missing.Message);
        var notInt = Assert.Throws<InvalidOperationException>(() => sec.RegGetIntRequired("Bad"));
        Assert.EndsWith(@"\HttpServer\Bad' is not a valid integer.", notInt.Message);
        Assert.Throws<InvalidOperationException>(() => sec.RegGetStrRequired("Nope"));
        // A required string is returned as stored, whitespace included.
        Assert.Equal("  ", sec.RegGetStrRequired("Blank"));
    }

    [Fact]
    public void OptionalValuesFallBackToDefaults()
    {
        using var reader = new RegistryConfReader(RegistryHive.LocalMachine, RegistryView.Registry32, Base);
        using var sec = reader.OpenSec("HttpServer");

        // A missing or non-integer value gives the default, and a null default gives null.
        Assert.Equal("443", sec.RegGetInt("PortSsl", "443"));
        Assert.Equal("443", sec.RegGetInt("Bad", "443"));
        Assert.Null(sec.RegGetInt("PortSsl", null));
        // An optional string made only of whitespace counts as absent and gives the default.
        Assert.Equal("def", sec.RegGetStr("Blank", "def"));
        // RegGetStr does not check the content, so "80a" comes back unchanged.
        Assert.Equal("80a", sec.RegGetStr("Bad", "def"));
        Assert.True(sec.RegGetBool("Flag", false));
        // " 0 " reads as false despite its spaces, and the word "true" reads as true.
        Assert.False(sec.RegGetBool("Off", true));
        Assert.True(sec.RegGetBool("Word", true));
        Assert.False(sec.RegGetBool("Missing", false));
    }

    [Fact]
    public void BuildsConnectionStringsWithDecodedPassword()
    {
        using var reader = new RegistryConfReader(RegistryHive.LocalMachine, RegistryView.Registry32, Base);
        using (var sec = reader.OpenSec("DbConnPars"))
        {
            // The connection string is parsed back with SqlConnectionStringBuilder so each part
            // can be checked on its own.
            var csb = new SqlConnectionStringBuilder(RegistryConfReaderDbHelper.CreateConnectionString(sec));
            Assert.Equal("127.0.0.1,14330", csb.DataSource);
            Assert.Equal("dldb", csb.InitialCatalog);
            Assert.Equal("writer", csb.UserID);
            // The decoded password equals the text encoded in the constructor, quote and semicolon
            // included, so it survives the connection string's quoting.
            Assert.Equal("se;cr\"et", csb.Password);
            Assert.False(csb.IntegratedSecurity);
            // The built string always requires encryption in these cases.
            Assert.Equal(SqlConnectionEncryptOption.Mandatory, csb.Encrypt);
        }
        using (var sec = reader.OpenSec("OsDb"))
        {
            var csb = new SqlConnectionStringBuilder(RegistryConfReaderDbHelper.CreateConnectionString(sec));
            // OSAuthent "yes" in lower case turns on integrated security and leaves the user name
            // empty.
            Assert.True(csb.IntegratedSecurity);
            Assert.Equal("", csb.UserID);
        }
    }

    [Fact]
    public void MissingKeysThrow()
    {
        var ex = Assert.Throws<InvalidOperationException>(() =>
            new RegistryConfReader(RegistryHive.LocalMachine, RegistryView.Registry32, @"SOFTWARE\MelvitiaLoggers\Nothing"));
        // A missing base key throws in the constructor, and a missing section throws in OpenSec.
        Assert.Equal(@"Registry key 'LocalMachine\SOFTWARE\MelvitiaLoggers\Nothing' was not found.", ex.Message);

        using var reader = new RegistryConfReader(RegistryHive.LocalMachine, RegistryView.Registry32, Base);
        var sec = Assert.Throws<InvalidOperationException>(() => reader.OpenSec("CppServer"));
        Assert.Equal($@"Registry key 'LocalMachine\{Base}\CppServer' was not found.", sec.Message);
    }
}
