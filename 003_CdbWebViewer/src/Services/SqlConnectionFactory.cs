/*
 * Creates a new, unopened SqlConnection on each call, which the caller must dispose. The
 * connection string is read once, at construction.
 */
using CdbWebViewer.Configuration;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;

namespace CdbWebViewer.Services;

public sealed class SqlConnectionFactory : ISqlConnectionFactory
{
    private readonly string _connectionString;

    public SqlConnectionFactory(IOptions<DatabaseOptions> options)
    {
        _connectionString = options.Value.SqlConnectionString;
    }

    public SqlConnection Create() => new(_connectionString);
}
