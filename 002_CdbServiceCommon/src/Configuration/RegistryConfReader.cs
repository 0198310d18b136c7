using System;
using Microsoft.Win32;
using System.Runtime.Versioning;

namespace CdbService.Common.Configuration;
/// <summary>
/// Holds one open registry key under the chosen hive and view. Dispose closes it.
/// </summary>
[SupportedOSPlatform("windows")]
public class RegistryConfReader : IDisposable
{
    private readonly RegistryHive hive;
    private readonly RegistryKey baseKey;
    private readonly string basePath;
    public RegistryConfReader(RegistryHive hive, RegistryView view, string basePath)
    {
        this.hive = hive;
        this.basePath = basePath;
        // The root key is needed only to open basePath and is released right away. The subkey
        // stays open.
        using (var baseRootKey = RegistryKey.OpenBaseKey(
            hive,
            view
        ))
        {
            baseKey = baseRootKey.OpenSubKey(
                basePath
            ) ?? throw new InvalidOperationException(
                $"Registry key '{hive}\\{basePath}' was not found."
            );
        }
    }

    public void Dispose()
    {
        baseKey.Dispose();
    }

    public SecReader OpenSec(string sec)
        => new SecReader(this, sec);

    /// <summary>
    /// Reads values from one subkey under the base key. Each SecReader owns its own key handle and
    /// must be disposed separately.
    /// </summary>
    public class SecReader: IDisposable
    {
        private readonly RegistryKey secKey;
        private readonly string secPath;

        public SecReader(RegistryConfReader registryConfReader, string sec)
        {
            // Used only to build error messages, for example "LocalMachine\Base\Db".
            this.secPath = $"{registryConfReader.hive}\\{registryConfReader.basePath}\\{sec}";
            this.secKey = registryConfReader.baseKey.OpenSubKey(
                sec
            ) ?? throw new InvalidOperationException(
                $"Registry key '{secPath}' was not found."
            );
        }
        public void Dispose()
        {
            secKey.Dispose();
        }
        /// <summary>
        /// Reads a required integer value from the registry.
        /// Throws an exception if the value is missing or invalid.
        /// </summary>
        public string RegGetIntRequired(string key)
        {
            var raw = secKey.GetValue(key)?.ToString();

            if (raw == null)
                throw new InvalidOperationException(
                    $"Registry value '{secPath}\\{key}' was not found."
                );

            if (!int.TryParse(raw, out _))
                throw new InvalidOperationException(
                    $"Registry value '{secPath}\\{key}' is not a valid integer."
                );

            return raw;
        }
        /// <summary>
        /// Reads an optional integer value from the registry.
        /// If the value is missing or invalid, the default value is returned.
        /// </summary>
        public string RegGetInt(string key, string defaultValue)
        {
            // A present but non-numeric value also falls back to defaultValue, so a bad entry
            // never throws here.
            var raw = secKey.GetValue(key)?.ToString()
                      ?? defaultValue;

            if (!int.TryParse(raw, out _))
                return defaultValue;

            return raw;
        }
        /// <summary>
        /// Reads a required string value from the registry.
        /// Throws an exception if the value is missing.
        /// </summary>
        public string RegGetStrRequired(string key)
        {
            var raw = secKey.GetValue(key)?.ToString();

            if (raw == null)
                throw new InvalidOperationException(
                    $"Registry value '{secPath}\\{key}' was not found."
                );

            return raw;
        }
        /// <summary>
        /// Reads a string value from the registry.
        /// If the value is missing or empty, the default value is returned.
        /// </summary>
        public string RegGetStr(string key, string defaultValue)
        {
            var raw = secKey.GetValue(key)?.ToString();

            // Whitespace-only text is treated as missing, unlike in RegGetStrRequired, which
            // returns it unchanged.
            if (string.IsNullOrWhiteSpace(raw))
                return defaultValue;

            return raw;
        }

        /// <summary>
        /// Reads a boolean-like value from the registry.
        /// Supported stored formats: "1" = true, "0" = false.
        /// Kept as string to simplify comparisons and avoid bool parsing noise.
        /// </summary>
        public bool RegGetBool(string key, bool defaultValue)
        {
            // Surrounding whitespace is ignored. Anything other than "1" or "0", including "true",
            // gives defaultValue.
            var raw = secKey.GetValue(key)?.ToString()?.Trim() ?? string.Empty;

            if (raw == "1")
                return true;

            if (raw == "0")
                return false;

            return defaultValue;
        }
    }
}
