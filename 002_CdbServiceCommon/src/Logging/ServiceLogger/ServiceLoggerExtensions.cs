/*
 * Registers ServiceLogger with a logging builder. It binds options for the file and event-log
 * sinks and for two formatters, and adds three sinks and two formatters as singletons. It then
 * registers the provider and its ServiceLoggerOptions. The first overload binds from the
 * configuration in the service container. The second binds from a configuration object passed in,
 * so logging can be built without a host, as StartupLogger does.
 */
using CdbService.Common.Logging.ServiceLogger.Formatters;
using CdbService.Common.Logging.ServiceLogger.Sinks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging.Configuration;
using Microsoft.Extensions.Logging;

namespace CdbService.Common.Logging.ServiceLogger;
public static class ServiceLoggerExtensions
{
	public static ILoggingBuilder AddServiceLogger(this ILoggingBuilder builder)
	{
		builder.Services.AddOptions<FileSinkOptions>()
				.BindConfiguration("ServiceLogger:Sinks:File");

		builder.Services.AddOptions<ResourceBasedEventLogSinkOptions>()
				.BindConfiguration("ServiceLogger:Sinks:ResourceBasedEventLog");

		builder.Services.AddSingleton<ISink, FileSink>();
		builder.Services.AddSingleton<ISink, ConsoleSink>();
		builder.Services.AddSingleton<ISink, ResourceBasedEventLogSink>();

		builder.Services.AddOptions<SimpleTextFormatterOptions>()
				.BindConfiguration("ServiceLogger:Formatters:SimpleTextFormatter");

		builder.Services.AddOptions<EventLogFormatterOptions>()
				.BindConfiguration("ServiceLogger:Formatters:EventLogFormatter");

		builder.Services.AddSingleton<IFormatter, SimpleTextFormatter>();
		builder.Services.AddSingleton<IFormatter, EventLogFormatter>();

		// Enables the logging configuration section, which filters by provider alias and feeds the
		// provider options bound below.
		builder.AddConfiguration();

		// Binds ServiceLoggerOptions from the provider's section of the logging configuration,
		// found under its "ServiceLogger" alias.
		LoggerProviderOptions.RegisterProviderOptions<ServiceLoggerOptions, ServiceLoggerProvider>(builder.Services);

		// TryAddEnumerable keeps a repeated call from adding a second provider. The sinks and
		// formatters above are still added again, and ServiceLogger then picks the last of each
		// type.
		builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<ILoggerProvider, ServiceLoggerProvider>());

		return builder;
	}

	public static ILoggingBuilder AddServiceLogger(this ILoggingBuilder builder, IConfiguration configuration)
	{
		ArgumentNullException.ThrowIfNull(builder);
		ArgumentNullException.ThrowIfNull(configuration);

		builder.Services.AddOptions<FileSinkOptions>().Bind(configuration.GetSection("ServiceLogger:Sinks:File"));
		builder.Services.AddOptions<ResourceBasedEventLogSinkOptions>().Bind(configuration.GetSection("ServiceLogger:Sinks:ResourceBasedEventLog"));

		builder.Services.AddOptions<SimpleTextFormatterOptions>().Bind(configuration.GetSection("ServiceLogger:Formatters:SimpleTextFormatter"));
		builder.Services.AddOptions<EventLogFormatterOptions>().Bind(configuration.GetSection("ServiceLogger:Formatters:EventLogFormatter"));

		// Only the "Logging" section of the given configuration drives the filters and
		// ServiceLoggerOptions here.
		builder.AddConfiguration(configuration.GetSection("Logging"));

		builder.Services.AddSingleton<ISink, FileSink>();
		builder.Services.AddSingleton<ISink, ConsoleSink>();
		builder.Services.AddSingleton<ISink, ResourceBasedEventLogSink>();

		builder.Services.AddSingleton<IFormatter, SimpleTextFormatter>();
		builder.Services.AddSingleton<IFormatter, EventLogFormatter>();

		LoggerProviderOptions.RegisterProviderOptions<ServiceLoggerOptions, ServiceLoggerProvider>(builder.Services);

		builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<ILoggerProvider, ServiceLoggerProvider>());

		return builder;
	}
}
