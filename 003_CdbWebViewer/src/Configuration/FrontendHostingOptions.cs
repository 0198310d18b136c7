using System.IO;

namespace CdbWebViewer.Configuration;

public sealed class FrontendHostingOptions
{
    public const string SectionName = "FrontendHosting";

    /// <summary>
    /// Relative values resolve against the content root; absolute paths are kept as given.
    /// </summary>
    public string RootPath { get; init; } = "wwwroot";

    // Resolves RootPath against the content root; used by the options validator.
    internal string GetFullRootPath(string contentRootPath)
    {
        // Fall back to "wwwroot" when RootPath is empty or whitespace.
        var configuredRootPath = string.IsNullOrWhiteSpace(this.RootPath) ? "wwwroot" : this.RootPath;
        // Path.GetFullPath with a base path normalises segments such as "..", for example "../web"
        // under "/app/bin" becomes "/app/web".
        return Path.GetFullPath(configuredRootPath, contentRootPath);
    }
}
