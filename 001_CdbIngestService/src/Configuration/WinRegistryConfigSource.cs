/*
 * Loads service settings from one fixed registry key into the configuration system. The source
 * only creates the provider. The provider's Load reads two subkeys and builds the database
 * connection string and the HTTP server values. It stores them under section-prefixed keys such as
 * HttpServer:Port so that options binding finds them.
 */
using System;
using System.Collections.Generic;
using CdbIngestService.Hosting;
using CdbService.Common.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Win32;

namespace CdbIngestService.Configuration;

public sealed class WinRegistryConfigSource : IConfigurationSource
{
    public IConfigurationProvider Build(IConfigurationBuilder builder)
    {
        return new WinRegistryConfigProvider();
    }
}

public sealed class WinRegistryConfigProvider : ConfigurationProvider
{
    public override void Load()
    {
        // Registry32 selects the 32-bit registry view, so on 64-bit Windows the key is read from
        // the redirected 32-bit branch.
        using var confReader = new RegistryConfReader(RegistryHive.LocalMachine, RegistryView.Registry32, @"SOFTWARE\MelvitiaLoggers\DldbSoapServer");

        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        using (var dbConnSec = confReader.OpenSec("DbConnPars"))
        {
            map["StoreService:DbConStr"] = RegistryConfReaderDbHelper.CreateConnectionString(dbConnSec);
        }

        using (var httpSec = confReader.OpenSec("HttpServer"))
        {
            // A fresh HttpServerOptions supplies the fallbacks, so missing registry entries bind
            // to the values the options class starts with.
            var defaults = new HttpServerOptions();

            map["HttpServer:Port"] = httpSec.RegGetIntRequired("Port");
            map["HttpServer:PortSsl"] = httpSec.RegGetInt("PortSsl", null);
            map["HttpServer:CaCertWS2"] = httpSec.RegGetStr("CaCertWS2", defaults.CaCertWS2);
            map["HttpServer:CaCertWifiSens"] = httpSec.RegGetStr("CaCertWifiSens", defaults.CaCertWifiSens);
            map["HttpServer:CaCertULogger"] = httpSec.RegGetStr("CaCertULogger", defaults.CaCertULogger);
            // Configuration values are strings, so booleans are stored as True or False text,
            // which the binder parses back.
            map["HttpServer:HttpsRequiredWS2"] = httpSec.RegGetBool("HttpsRequiredWS2", defaults.HttpsRequiredWS2).ToString();
            map["HttpServer:HttpsRequiredWifiSens"] = httpSec.RegGetBool("HttpsRequiredWifiSens", defaults.HttpsRequiredWifiSens).ToString();
            map["HttpServer:HttpsRequiredULogger"] = httpSec.RegGetBool("HttpsRequiredULogger", defaults.HttpsRequiredULogger).ToString();
        }

        Data = map;
    }
}
