/*
 * Renders database diagnostics as HTML by passing the StoreService connection string and a new
 * CdbIngestServiceDbVersionManager to the shared DatabaseDiagnostics helper, which also returns
 * the database version through dbVer.
 */
using CdbService.Common.Diagnostics;
using CdbIngestService.Infrastructure;
using Microsoft.Extensions.Options;


namespace CdbIngestService.Services;

public sealed class DatabaseDiagnosticsService
{
    private readonly StoreServiceOptions _options;

    public DatabaseDiagnosticsService(IOptions<StoreServiceOptions> options)
    {
        _options = options.Value;
    }

    public string GetDiagHtmlDbDiagnostics(out string dbVer)
        => DatabaseDiagnostics.GetDiagHtmlDbDiagnostics(_options.DbConStr, new CdbIngestServiceDbVersionManager(), out dbVer);
}
