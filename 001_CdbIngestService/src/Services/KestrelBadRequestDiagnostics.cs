/*
 * Logs requests that Kestrel rejects before they reach the ASP.NET Core pipeline. While the host
 * runs, it subscribes to the DiagnosticListener for the Kestrel BadRequest event, takes the
 * IBadRequestExceptionFeature from the event payload and logs its exception as a warning. The
 * subscription is created in StartAsync and released in StopAsync or Dispose.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CdbIngestService.Services;

public sealed class KestrelBadRequestDiagnostics : IHostedService, IObserver<KeyValuePair<string, object>>, IDisposable
{
    private readonly DiagnosticListener _diagnosticListener;
    private readonly ILogger<KestrelBadRequestDiagnostics> _logger;
    private IDisposable _subscription;

    public KestrelBadRequestDiagnostics(DiagnosticListener diagnosticListener, ILogger<KestrelBadRequestDiagnostics> logger)
    {
        _diagnosticListener = diagnosticListener;
        _logger = logger;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        // The name filter limits delivery to the BadRequest event, so OnNext sees no other
        // listener traffic.
        _subscription = _diagnosticListener.Subscribe(this, eventName => eventName == "Microsoft.AspNetCore.Server.Kestrel.BadRequest");
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _subscription?.Dispose();
        _subscription = null;
        return Task.CompletedTask;
    }

    public void OnNext(KeyValuePair<string, object> value)
    {
        // Payloads that are not a feature collection, or features without an error, are ignored
        // without logging.
        if (value.Value is not IFeatureCollection features)
            return;

        var badRequestFeature = features.Get<IBadRequestExceptionFeature>();
        if (badRequestFeature?.Error is null)
            return;

        _logger.LogWarning(
            badRequestFeature.Error,
            "Kestrel rejected HTTP request before it reached ASP.NET Core pipeline.");
    }

    /// <summary>
    /// Listener errors and completion are ignored; logging stops only when the subscription is
    /// disposed.
    /// </summary>
    public void OnError(Exception error)
    {
    }

    public void OnCompleted()
    {
    }

    public void Dispose()
    {
        _subscription?.Dispose();
    }
}
