using Microsoft.Extensions.Options;

namespace CdbWebViewer.Configuration;

[OptionsValidator]
sealed internal partial class HttpEndpointOptionsValidator : IValidateOptions<HttpEndpointOptions>
{
}
