/*
 * Adds the registry-backed configuration source to a configuration builder and returns the builder
 * for chaining.
 */
using Microsoft.Extensions.Configuration;

namespace CdbIngestService.Configuration;

public static class WinRegistryConfigExtensions
{
    public static IConfigurationBuilder AddWinRegistryConfig(this IConfigurationBuilder builder)
    {
        return builder.Add(new WinRegistryConfigSource());
    }
}
