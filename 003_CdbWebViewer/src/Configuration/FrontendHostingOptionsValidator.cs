/*
 * Validates the frontend hosting options by resolving RootPath against the host's content root and
 * requiring the result to name an existing directory. Any problem becomes a named failure message
 * instead of an exception.
 */
using System;
using System.IO;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

namespace CdbWebViewer.Configuration;

internal sealed class FrontendHostingOptionsValidator(IHostEnvironment environment) : IValidateOptions<FrontendHostingOptions>
{
    public ValidateOptionsResult Validate(string? name, FrontendHostingOptions options)
    {
        string resolvedPath;
        // Invalid characters or unsupported path formats throw during resolution, so only these
        // exception types are turned into a validation failure.
        try
        {
            resolvedPath = options.GetFullRootPath(environment.ContentRootPath);
        }
        catch (Exception exception) when (exception is ArgumentException or NotSupportedException or IOException or System.Security.SecurityException)
        {
            return ValidateOptionsResult.Fail($"{FrontendHostingOptions.SectionName}:RootPath contains an invalid path: {exception.Message}");
        }

        // A missing directory is the main failure mode the startup check should catch.
        if (!Directory.Exists(resolvedPath))
        {
            // Directory.Exists also returns false when the process lacks permission to see the
            // directory, hence the wording.
            return ValidateOptionsResult.Fail(
                $"The {FrontendHostingOptions.SectionName}:RootPath directory does not exist or is not accessible: {resolvedPath}");
        }

        return ValidateOptionsResult.Success;
    }
}
