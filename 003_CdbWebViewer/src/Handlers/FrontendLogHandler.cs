using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;

namespace CdbWebViewer.Handlers;

/// <summary>Frontend log payload sent to the REST API endpoint.</summary>
/// <param name="Level">Log level sent by frontend log utility.</param>
/// <param name="Message">Log message.</param>
/// <param name="Type">Optional client-side type name.</param>
/// <param name="Stack">Optional client-side stack trace.</param>
/// <param name="Path">Optional client-side current path/URL.</param>
public sealed record FrontendLog(string Level, string Message, string Type, string Stack, string Path);

/// <summary>Handler writing frontend log messages to the .NET service log.</summary>
public class FrontendLogHandler
{
    /// <summary>Handles frontend log reports.</summary>
    public static IResult Handle(FrontendLog report, ILogger<FrontendLogHandler> logger)
    {
        // Level matching ignores case; a null or unknown level maps to null and is rejected below.
        var level = report.Level?.ToUpperInvariant() switch {
            "INFO" => LogLevel.Information,
            "WARNING" => LogLevel.Warning,
            "ERROR" => LogLevel.Error,
            _ => (LogLevel?)null
        };

        if (level == null)
        {
            return Results.BadRequest(new { error = "Allowed log levels are Info, Warning and Error." });
        }

        if (string.IsNullOrWhiteSpace(report.Message))
        {
            return Results.BadRequest(new { error = "Log message is required." });
        }

        // Each field is trimmed and length-limited before logging, and missing optional fields
        // become empty strings.
        var message = Clip(report.Message, 2000);
        var stack = Clip(report.Stack, 8000);
        var type = Clip(report.Type, 80);
        var path = Clip(report.Path, 500);

        logger.Log(
            level.Value,
            "Frontend log: Type={ClientType}; Path={ClientPath}; Message={ClientMessage}; Stack={ClientStack}",
            type,
            path,
            message,
            stack);

        return Results.NoContent();
    }

    private static string Clip(string? input, int maxLength)
    {
        if (string.IsNullOrEmpty(input))
        {
            return string.Empty;
        }

        input = input.Trim();

        // Trimming happens before the length check, so surrounding whitespace does not count
        // toward the limit.
        return input.Length > maxLength ? input[..maxLength] : input;
    }
}
