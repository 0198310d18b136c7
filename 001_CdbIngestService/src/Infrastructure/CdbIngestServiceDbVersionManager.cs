/*
 * Accepts only database schema version 22.1: SupportedVersions reports it as text, and
 * IsVerSupported compares major and minor exactly.
 */
using CdbService.Common.Diagnostics;

namespace CdbIngestService.Infrastructure;

public sealed class CdbIngestServiceDbVersionManager : IDbVersionManager
{
    public string SupportedVersions => "22.1";

    // Exact match only (major == 22 AND minor == 1).
    public bool IsVerSupported(int major, int minor) => major == 22 && minor == 1;
}
