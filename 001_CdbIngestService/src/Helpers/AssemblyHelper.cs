using System.Reflection;

namespace CdbIngestService.Helpers;

public static class AssemblyHelper
{
    /// <summary>
    /// The program's informational version without build metadata, e.g. "1.4.2" of "1.4.2+abc123".
    /// </summary>
    public static string GetCurrentExeVersion()
    {
        var assembly = Assembly.GetEntryAssembly() ?? typeof(AssemblyHelper).Assembly;
        var version = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        return version?.Split('+')[0] ?? assembly.GetName().Version?.ToString(3) ?? "?";
    }
}
