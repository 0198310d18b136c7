/*
 * Routes log calls through pipes, each pairing one sink with one formatter picked from the
 * injected sets by the options' logger definitions. The pipe array is rebuilt on each options
 * change and swapped in whole. Log reads one snapshot of it per call, so logging takes no lock.
 * Log filters by level, builds a single LogEntry with the message and captured scopes, then has
 * every pipe format and write that entry. Dispose ends the options-change subscription.
 */
using CdbService.Common.Logging.ServiceLogger.Formatters;
using CdbService.Common.Logging.ServiceLogger.Sinks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;

namespace CdbService.Common.Logging.ServiceLogger;
public sealed class ServiceLogger : ILogger, IDisposable
{
	/// <summary>
	/// A pipe is built only when both its sink and its formatter were found.
	/// </summary>
	public class LoggerPipe
	{
		public IFormatter Formatter { get; set; }
		public ISink Sink { get; set; }
	}

	private readonly string _categoryName;
	private readonly Func<IExternalScopeProvider> _getScopeProvider;
	private readonly IOptionsMonitor<ServiceLoggerOptions> _optionsMonitor;
	private readonly IDisposable _optionsChangeSubscription;
	private readonly IEnumerable<ISink> _sinks;
	private readonly IEnumerable<IFormatter> _formatters;
	// trade-off: using a volatile array allows lock-free reads and writes beats ReaderWriterLock accross all logging apps.
	private LoggerPipe[] _pipes = Array.Empty<LoggerPipe>();

	public ServiceLogger(string categoryName, Func<IExternalScopeProvider> getScopeProvider, IOptionsMonitor<ServiceLoggerOptions> optionsMonitor, IEnumerable<ISink> sinks, IEnumerable<IFormatter> formatters)
	{
		_categoryName = categoryName;
		_getScopeProvider = getScopeProvider;
		_optionsMonitor = optionsMonitor;
		_sinks = sinks;
		_formatters = formatters;

		// Rebuilds the pipes on every options reload; the subscription is kept so that Dispose can
		// end it.
		_optionsChangeSubscription = _optionsMonitor.OnChange(_ => InitializePipes());

		InitializePipes();
	}

	private void InitializePipes()
	{
		// Keeps only the last definition for each sink, ordered by where that sink first appears.
		// For example, File→SimpleText, Console→SimpleText, File→EventLog yields File→EventLog,
		// then Console→SimpleText.
		List<LoggerDef> loggerDefs = _optionsMonitor.CurrentValue.LoggerDefs
													.GroupBy(x => x.Sink)
													.Select(g => g.Last())
													.ToList();

		var list = new List<LoggerPipe>();

		foreach (var loggerDef in loggerDefs)
		{
			// If several registrations share a type, the last one wins. A definition whose sink or
			// formatter has no registration is dropped silently.
			var sink = _sinks.LastOrDefault(x => x.SinkType == loggerDef.Sink);
			var formatter = _formatters.LastOrDefault(x => x.FormatterType == loggerDef.Formatter);

			if (sink != null && formatter != null)
			{
				var pipe = new LoggerPipe
				{
					Formatter = formatter,
					Sink = sink,
				};

				list.Add(pipe);
			}
		}

		// Publishes a new array rather than changing the old one, so a Log call already holding
		// the old snapshot finishes with it.
		Volatile.Write(ref _pipes, list.ToArray());
	}

	public void Dispose()
	{
		_optionsChangeSubscription.Dispose();
	}

	public IDisposable BeginScope<TState>(TState state) where TState : notnull
	{
		return _getScopeProvider()!.Push(state);
	}

	public bool IsEnabled(LogLevel logLevel)
	{
		var options = _optionsMonitor.CurrentValue;

		// Options are read on each call, so a MinLevel change affects the next log at once.
		return logLevel != LogLevel.None && logLevel >= options.MinLevel;
	}

	public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
	{
		ArgumentNullException.ThrowIfNull(formatter);

		if (!IsEnabled(logLevel))
		{
			return;
		}

		LoggerPipe[] pipes = Volatile.Read(ref _pipes);
		if (pipes.Length == 0)
		{
			return;
		}

		var messageText = formatter(state, exception);

		// Message is REQUIRED; discard hollow caller-side log statements
		// (e.g. builder patterns writing key/value pairs separately)
		if (string.IsNullOrWhiteSpace(messageText) && exception is null)
		{
			return;
		}

		// Capture scopes once; formatters read from here, never from _getScopeProvider directly
		var scopeList = new List<string>();
		// Null scopes are kept as empty strings rather than skipped.
		_getScopeProvider()!.ForEachScope(
			static (scope, list) => list.Add(scope?.ToString() ?? string.Empty),
			scopeList);

		var entry = new LogEntry
		{
			Timestamp = DateTime.Now,
			LogLevel = logLevel,
			Category = _categoryName,
			EventId = eventId,
			Message = messageText,
			Exception = exception,
			Scopes = scopeList,
		};

		// Sinks are fully independent — each receives its own Formatter-rendered string.
		// Do NOT iterate sinks as formatters; do NOT chain sink output into other sinks.
		foreach (var pipe in pipes)
		{
			var rendered = pipe.Formatter.Format(entry);

			pipe.Sink.Write(entry, rendered);
		}
	}
}
