using System;
using System.Text;

using System.Runtime.Versioning;

namespace CdbService.Common.Configuration;
[SupportedOSPlatform("windows")]
public static class RegistryConfReaderDbHelper
{
    /// <summary>
    /// All five values are required even when OS authentication is used, so a missing user name or
    /// password still throws.
    /// </summary>
    public static string CreateConnectionString(
        RegistryConfReader.SecReader dbSec)
    {
        var server = QuoteValue(dbSec.RegGetStrRequired("Server"));
        var osAuthent = dbSec.RegGetStrRequired("OSAuthent");
        var userId = QuoteValue(dbSec.RegGetStrRequired("User_Name"));
        var password = QuoteValue(DecryptPwd(dbSec.RegGetStrRequired("Password")));
        var databaseName = QuoteValue(dbSec.RegGetStrRequired("Database"));

        // Any OSAuthent value other than "Yes", compared case-insensitively, selects SQL login
        // with user and password.
        if (osAuthent.Equals("Yes", StringComparison.OrdinalIgnoreCase))
        {
            return $"Server={server};Database={databaseName};Integrated Security=True;Encrypt=True;";
        }
        else
        {
            return $"Server={server};Database={databaseName};User Id={userId};Password={password};Encrypt=True;";
        }
    }

    /// <summary>
    /// Wraps the value in double quotes and doubles any embedded quotes, so ';' or '=' inside a
    /// value cannot start a new connection-string key.
    /// </summary>
    private static string QuoteValue(string value)
    {
        return "\"" + value.Replace("\"", "\"\"") + "\"";
    }

    // hard coded password protection is kept here intentionally
    private static string DecryptPwd(string encryptedPwd)
    {
        if (string.IsNullOrEmpty(encryptedPwd))
            return string.Empty;

        // The provider must be registered before GetEncoding(0) or 28591 can resolve code-page
        // encodings on .NET.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        // Db registry password is stored as raw/codepage bytes, not necessarily as
        // the process' current UTF-16 .NET string. Prefer the legacy ANSI/OEM
        // encoding instead of assuming single-byte can be converted blindly.
        var encoding = Encoding.GetEncoding(0);
        // A multi-byte ANSI code page would not map each character to exactly one byte, so Latin-1
        // (28591) is used instead.
        if (!encoding.IsSingleByte)
            encoding = Encoding.GetEncoding(28591);

        var src = encoding.GetBytes(encryptedPwd);
        var dest = new byte[src.Length];

        // Each byte is XORed with the same constant, so the same routine both hides and reveals
        // the text, and the length does not change.
        for (var i = 0; i < src.Length; i++)
        {
            dest[i] = (byte)(src[i] ^ 0xBA); // 186
        }

        return encoding.GetString(dest);
    }
}
