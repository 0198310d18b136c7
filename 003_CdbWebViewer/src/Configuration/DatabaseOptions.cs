using System.ComponentModel.DataAnnotations;

namespace CdbWebViewer.Configuration;

/// <summary>
/// WebApplicationBuilder service extensions to register application configuration options.
/// </summary>
internal static class DatabaseExtensions
{
    /// <summary>
    /// Registers database configuration options.
    /// </summary>
    /// <param name="services">Service collection.</param>
    /// <param name="configuration">Current configuration.</param>
    /// <returns>Service collection.</returns>
    public static IServiceCollection AddDatabaseOptions(this IServiceCollection services, IConfiguration configuration)
    {
        // Binds the DatabaseOptions configuration section and checks the Required attribute at
        // startup, so a missing connection string stops the service before the first request.
        services
            .AddOptions<DatabaseOptions>()
            .Bind(configuration.GetSection(nameof(DatabaseOptions)))
            .ValidateDataAnnotations()
            .ValidateOnStart();

        return services;
    }
}

/// <summary>
/// Configuration for application SQL Server connection.
/// </summary>
public class DatabaseOptions
{
    /// <summary>
    /// Gets the SQL Server connection string.
    /// </summary>
    [Required]
    public string SqlConnectionString { get; init; } = null!;
}
