// STAND-IN for the Windows registry (Microsoft.Win32.RegistryKey) on systems that have none.
// It holds only the members this project calls and reads keys from a .reg text file (REGEDIT5
// format): the file named by the environment variable CDB_REGISTRY_FILE, else registry.reg beside
// the program. It reads string ("Name"="text") and dword:hhhhhhhh values and never writes.
// The 32-bit view of HKLM\SOFTWARE\X is HKLM\SOFTWARE\WOW6432Node\X, as on 64-bit Windows.
using System.Globalization;
using System.Text;

namespace Microsoft.Win32;

/// <summary>
/// Only these two hives exist here, unlike Microsoft.Win32.RegistryHive, which also has
/// ClassesRoot, Users, CurrentConfig and PerformanceData.
/// </summary>
public enum RegistryHive
{
    CurrentUser = unchecked((int)0x80000001),
    LocalMachine = unchecked((int)0x80000002),
}

public enum RegistryView
{
    Default = 0,
    Registry64 = 0x100,
    Registry32 = 0x200,
}

public sealed class RegistryKey : IDisposable
{
    public const string FileVariable = "CDB_REGISTRY_FILE";

    private static readonly Dictionary<RegistryHive, string> HiveNames = new()
    {
        [RegistryHive.CurrentUser] = "HKEY_CURRENT_USER",
        [RegistryHive.LocalMachine] = "HKEY_LOCAL_MACHINE",
    };

    // Full key path (without the hive) -> its values; names compare case-insensitively.
    private readonly Dictionary<string, Dictionary<string, object>> _keys;
    private readonly RegistryView _view;
    private readonly string _path;

    private RegistryKey(Dictionary<string, Dictionary<string, object>> keys, RegistryView view, string path)
    {
        _keys = keys;
        _view = view;
        _path = path;
    }

    public static RegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view)
    {
        var file = Environment.GetEnvironmentVariable(FileVariable);
        if (string.IsNullOrEmpty(file))
            file = Path.Combine(AppContext.BaseDirectory, "registry.reg");
        if (!File.Exists(file))
            throw new IOException($"Registry file '{file}' was not found (set {FileVariable}).");

        return new RegistryKey(Load(file, HiveNames[hKey] + "\\"), view, string.Empty);
    }

    public RegistryKey? OpenSubKey(string name)
    {
        var path = MapView(_path.Length == 0 ? name.Trim('\\') : _path + "\\" + name.Trim('\\'));
        bool exists = _keys.Keys.Any(k => k.Equals(path, StringComparison.OrdinalIgnoreCase)
            || k.StartsWith(path + "\\", StringComparison.OrdinalIgnoreCase));
        return exists ? new RegistryKey(_keys, RegistryView.Default, path) : null;
    }

    /// <summary>
    /// The writable flag is ignored and the key stays read-only in this stub, unlike the real
    /// OpenSubKey(name, true), which opens the key for writing.
    /// </summary>
    public RegistryKey? OpenSubKey(string name, bool writable) => OpenSubKey(name);

    public object? GetValue(string? name)
    {
        return _keys.TryGetValue(_path, out var values) && values.TryGetValue(name ?? "@", out var value) ? value : null;
    }

    /// <summary>
    /// Dispose does nothing here, while the real key closes its handle.
    /// </summary>
    public void Dispose()
    {
    }

    // HKLM\SOFTWARE\X of the 32-bit view is stored under SOFTWARE\WOW6432Node\X.
    private string MapView(string path)
    {
        const string software = "SOFTWARE\\";
        if (_view == RegistryView.Registry32 && path.StartsWith(software, StringComparison.OrdinalIgnoreCase)
            && !path.StartsWith(software + "WOW6432Node", StringComparison.OrdinalIgnoreCase))
            return software + "WOW6432Node\\" + path.Substring(software.Length);
        return path;
    }

    private static Dictionary<string, Dictionary<string, object>> Load(string file, string hivePrefix)
    {
        var keys = new Dictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, object>? current = null;
        foreach (var rawLine in File.ReadAllLines(file))
        {
            var line = rawLine.Trim();
            if (line.StartsWith('[') && line.EndsWith(']'))
            {
                var path = line[1..^1];
                current = null;
                if (path.StartsWith(hivePrefix, StringComparison.OrdinalIgnoreCase))
                {
                    path = path.Substring(hivePrefix.Length);
                    if (!keys.TryGetValue(path, out current))
                        keys[path] = current = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                }
                continue;
            }
            if (current == null || line.Length == 0 || line.StartsWith(';'))
                continue;

            int pos = 0;
            string name = line.StartsWith('@') ? "@" : ReadQuoted(line, ref pos);
            if (name == "@")
                pos = 1;
            var rest = line.Substring(pos).TrimStart();
            if (!rest.StartsWith('='))
                throw new FormatException($"Bad registry line: {rawLine}");
            rest = rest.Substring(1).Trim();
            if (rest.StartsWith('"'))
            {
                int p = 0;
                current[name] = ReadQuoted(rest, ref p);
            }
            else if (rest.StartsWith("dword:", StringComparison.OrdinalIgnoreCase))
            {
                current[name] = unchecked((int)uint.Parse(rest.Substring(6), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
            }
            else
            {
                // Only string and dword values are read. Hex, qword, multi-string and expandable
                // values throw FormatException here, whereas the real registry returns them.
                throw new FormatException($"Unsupported registry value: {rawLine}");
            }
        }
        return keys;
    }

    // Reads "text" from pos, with \\ and \" escapes, and leaves pos after the closing quote.
    private static string ReadQuoted(string line, ref int pos)
    {
        if (line[pos] != '"')
            throw new FormatException($"Quoted text expected: {line}");
        var sb = new StringBuilder();
        for (pos++; pos < line.Length; pos++)
        {
            char c = line[pos];
            if (c == '\\' && pos + 1 < line.Length)
                sb.Append(line[++pos]);
            else if (c == '"')
            {
                pos++;
                return sb.ToString();
            }
            else
                sb.Append(c);
        }
        throw new FormatException($"Unterminated text: {line}");
    }
}
