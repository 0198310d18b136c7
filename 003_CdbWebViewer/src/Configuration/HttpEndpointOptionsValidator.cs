using Microsoft.Extensions.Options;

namespace CdbWebViewer.Configuration;

sealed internal partial class HttpEndpointOptionsValidator : IValidateOptions<HttpEndpointOptions>
{
}
