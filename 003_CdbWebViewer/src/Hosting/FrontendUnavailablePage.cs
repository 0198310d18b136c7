/*
 * Holds a self-contained HTML page and writes it with status 503 whenever the frontend files
 * cannot be found.
 */
namespace CdbWebViewer.Hosting;

internal static class FrontendUnavailablePage
{
    /// <summary>
    /// The empty href on Try again reloads the current URL, which repeats the request that failed.
    /// </summary>
    private const string Html = """
<!doctype html>
<html lang="en">
<head>
  <meta charset="utf-8">
  <meta name="viewport" content="width=device-width, initial-scale=1">
  <title>CdbWebViewer – frontend unavailable</title>
  <style>
    :root { font-family: "Segoe UI", Arial, sans-serif; color: #162236; background: #f5f7fb; }
    * { box-sizing: border-box; }
    body { margin: 0; min-height: 100vh; display: grid; place-items: center; padding: 24px; }
    main { max-width: 600px; padding: 40px; background: white; border: 1px solid #e5eaf2; border-radius: 16px; }
    .brand { color: #285fc3; font-weight: 600; letter-spacing: .08em; }
    h1 { font-size: 30px; line-height: 1.25; margin: 20px 0; }
    p { color: #4e5c70; line-height: 1.6; }
    a { display: inline-block; margin-top: 12px; padding: 12px 20px; border-radius: 8px;
        background: #245fc9; color: white; text-decoration: none; font-weight: 600; }
    a:hover { background: #184aa4; }
    a:focus-visible { outline: 3px solid #162236; outline-offset: 3px; }
  </style>
</head>
<body>
  <main>
    <div class="brand">CdbWebViewer</div>
    <h1>Frontend is not available yet</h1>
    <p>The CdbWebViewer service is running, but the frontend files could not be found.
      Please contact your administrator.</p>
    <a href="">Try again</a>
  </main>
</body>
</html>
""";

    public static Task WriteAsync(HttpContext context)
    {
        // no-store keeps browsers and proxies from caching the error page, so the real frontend
        // appears once its files are deployed.
        context.Response.Headers.CacheControl = "no-store";
        // Results.Content sets the status and content type and writes the body. The caller checks
        // HasStarted first, because headers cannot change once writing begins.
        return Results.Content(
            Html,
            "text/html; charset=utf-8",
            statusCode: StatusCodes.Status503ServiceUnavailable).ExecuteAsync(context);
    }
}
