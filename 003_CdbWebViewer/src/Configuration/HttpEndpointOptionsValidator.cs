using Microsoft.Extensions.Options;

namespace CdbWebViewer.Configuration;

[OptionsValidator]
internal sealed partial class HttpEndpointOptionsValidator : IValidateOptions<HttpEndpointOptions>
{
}
