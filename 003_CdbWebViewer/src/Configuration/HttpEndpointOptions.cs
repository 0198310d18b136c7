/*
 * Maps the Url of Kestrel's HTTP endpoint, which must be present for options validation to pass.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Configuration;

namespace CdbWebViewer.Configuration;

public sealed class HttpEndpointOptions
{
    public const string SectionName = "Kestrel:Endpoints:Http";

    [Required(ErrorMessage = $"{SectionName}:Url is required.")]
    public required string Url { get; init; }
}
