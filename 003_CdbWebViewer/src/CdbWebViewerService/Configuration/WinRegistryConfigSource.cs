/*
 * Reads service settings from the 32-bit view of the local machine registry and maps them onto
 * configuration keys used elsewhere: the SQL connection string, the Kestrel HTTP endpoint URL and
 * the frontend's C++ server URL. The source builds a new provider, and its Load fills all three
 * keys in one pass.
 */
using CdbService.Common.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Win32;

namespace CdbWebViewerService.Configuration;

public sealed class WinRegistryConfigSource : IConfigurationSource
{
    public IConfigurationProvider Build(IConfigurationBuilder builder) => new WinRegistryConfigProvider();
}

public sealed class WinRegistryConfigProvider : ConfigurationProvider
{
    public override void Load()
    {
        // Keys match case-insensitively, as configuration lookups expect.
        Dictionary<string, string?> sourceData = new(StringComparer.OrdinalIgnoreCase);

        using RegistryConfReader reader = new(RegistryHive.LocalMachine, RegistryView.Registry32,
            @"SOFTWARE\MelvitiaLoggers\CdbWebViewerService");

        using RegistryConfReader.SecReader dbSec = reader.OpenSec("DbConnPars");
        sourceData["DatabaseOptions:SqlConnectionString"] =
            RegistryConfReaderDbHelper.CreateConnectionString(dbSec);

        using RegistryConfReader.SecReader httpSec = reader.OpenSec("HttpServer");
        // The wildcard host makes Kestrel listen on every interface at the registry port.
        sourceData["Kestrel:Endpoints:Http:Url"] =
            $"http://*:{httpSec.RegGetIntRequired("Port")}";

        using RegistryConfReader.SecReader cppServerSec = reader.OpenSec("CppServer");
        sourceData["FrontendConfig:CppServerUrl"] =
            $"http://localhost:{cppServerSec.RegGetIntRequired("Port")}";

        Data = sourceData;
    }
}
