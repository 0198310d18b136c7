/*
 * Holds the frontend's CppServerUrl setting, which validation rejects as missing when it is
 * absent.
 */
using System.ComponentModel.DataAnnotations;

namespace CdbWebViewer.Configuration;

public sealed class FrontendConfigOptions
{
    public const string SectionName = "FrontendConfig";

    [Required(ErrorMessage = $"{SectionName}:CppServerUrl is required.")]
    public required string CppServerUrl { get; init; }
}
