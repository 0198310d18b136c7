/*
 * Checks database reachability by running a trivial query; Dapper opens the connection, and any
 * connection or query failure surfaces as an exception instead of the "ok" text.
 */
using CdbWebViewer.Services;
using Dapper;

namespace CdbWebViewer.Handlers;

public static class DatabaseHealthHandler
{
    public static async Task<IResult> HandleAsync(
        ISqlConnectionFactory sqlConnectionFactory,
        CancellationToken cancellationToken)
    {
        await using var connection = sqlConnectionFactory.Create();

        await connection.QuerySingleAsync<int>(new CommandDefinition(
            commandText: "SELECT 42",
            cancellationToken: cancellationToken,
            flags: CommandFlags.Buffered));

        return Results.Text("ok");
    }
}
