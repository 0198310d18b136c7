namespace CdbIngestService.Helpers;

public static class StringHelper
{
    /// <summary>
    /// True when the first character that is not whitespace is c and stands within the first n
    /// characters, e.g. "  [1]" with n = 10 and '['.
    /// </summary>
    public static bool StartsWithCharIgnoringLeadingWhitespaceWithinN(string? s, int n, char c)
    {
        if (s == null)
            return false;
        for (int i = 0; i < s.Length && i < n; i++)
        {
            if (!char.IsWhiteSpace(s[i]))
                return s[i] == c;
        }
        return false;
    }
}
