/*
 * Inserts the registry source at index 0, so every later source overrides its keys, unless
 * WinRegistryConfig:Enabled is false.
 */
using Microsoft.Extensions.Configuration;

namespace CdbWebViewerService.Configuration;

public static class WinRegistryConfigExtensions
{
    public static ConfigurationManager AddWinRegistryConfigWithLowestPriority(this ConfigurationManager configuration)
    {
        if (configuration.GetValue("WinRegistryConfig:Enabled", defaultValue: true))
            configuration.Sources.Insert(0, new WinRegistryConfigSource());

        return configuration;
    }
}
