/*
 * Registers HttpEndpointOptions so its Url is bound from configuration and checked by
 * HttpEndpointOptionsValidator and the data annotations while the host starts, making bad settings
 * fail at startup rather than on first use.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace CdbWebViewer.Configuration;

internal static class HttpEndpointExtensions
{
    public static IServiceCollection AddHttpEndpointOptions(this IServiceCollection services, IConfiguration configuration)
    {
        // Bound from the standard Kestrel:Endpoints configuration section.
        services.AddOptionsWithValidateOnStart<HttpEndpointOptions, HttpEndpointOptionsValidator>()
            .Bind(configuration.GetSection(HttpEndpointOptions.SectionName))
            .ValidateDataAnnotations();

        return services;
    }
}
