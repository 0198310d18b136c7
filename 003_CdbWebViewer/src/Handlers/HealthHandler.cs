using Microsoft.AspNetCore.Http.HttpResults;

namespace CdbWebViewer.Handlers;

/// <summary>Handler serving the HTTP health endpoint.</summary>
public static class HealthHandler
{
    /// <summary>Returns a simple service health response.</summary>
    public static IResult Handle() => Results.Ok(new { status = "ok" });
}
