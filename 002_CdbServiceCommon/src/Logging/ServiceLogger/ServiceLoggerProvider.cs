/*
 * Creates and caches one ServiceLogger per category name. All of them share the injected sinks,
 * formatters and options monitor. Each logger gets the scope provider through a lambda that reads
 * the field, so a later SetScopeProvider call reaches loggers created earlier. Dispose disposes
 * each cached logger and empties the cache.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using CdbService.Common.Logging.ServiceLogger;
using CdbService.Common.Logging.ServiceLogger.Formatters;
using CdbService.Common.Logging.ServiceLogger.Sinks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CdbService.Common.Logging.ServiceLogger;

[ProviderAlias("ServiceLogger")]
public sealed class ServiceLoggerProvider : ILoggerProvider, ISupportExternalScope
{
    private readonly IEnumerable<ISink> _sinks;
	private readonly IEnumerable<IFormatter> _formatters;
	/// <summary>
	/// Used until the logging factory supplies its own provider through SetScopeProvider.
	/// </summary>
	private IExternalScopeProvider _scopeProvider = new LoggerExternalScopeProvider();
    private IOptionsMonitor<ServiceLoggerOptions> _optionsMonitor;

    private readonly ConcurrentDictionary<string, ServiceLogger> _loggers = new();

    public ServiceLoggerProvider(IEnumerable<ISink> sinks, IEnumerable<IFormatter> formatters, IOptionsMonitor<ServiceLoggerOptions> optionsMonitor)
    {
        _sinks = sinks;
		_formatters = formatters;
        _optionsMonitor = optionsMonitor;
    }

    public ILogger CreateLogger(string categoryName)
    {
        // The same category name returns the cached instance.
        return _loggers.GetOrAdd(categoryName, name =>
        {
            return new ServiceLogger(
                name,
                () => _scopeProvider,
                _optionsMonitor,
                _sinks,
                _formatters);
        });
    }

    public void SetScopeProvider(IExternalScopeProvider scopeProvider)
    {
        _scopeProvider = scopeProvider;
    }

    public void Dispose()
    {
        foreach (var logger in _loggers.Values)
        {
            logger.Dispose();
        }

        _loggers.Clear();
    }
}
