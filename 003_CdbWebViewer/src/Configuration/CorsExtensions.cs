namespace CdbWebViewer.Configuration;

/// <summary>
/// Service collection extensions to register CORS.
/// </summary>
internal static class CorsExtensions
{
    /// <summary>
    /// Registers CORS allowing any origin, header and method.
    /// </summary>
    /// <param name="services">Service collection.</param>
    /// <returns>Service collection.</returns>
    public static IServiceCollection AddApplicationCors(this IServiceCollection services)
    {
        // Registers the default policy only; it takes effect where CORS middleware is added to the
        // pipeline.
        services.AddCors(
            options => {
                options.AddDefaultPolicy(
                    policy => {
                        // Any origin is allowed, so browser pages served from another host can
                        // call these endpoints.
                        policy
                            .AllowAnyOrigin()
                            .AllowAnyHeader()
                            .AllowAnyMethod();
                    });
            });

        return services;
    }
}
