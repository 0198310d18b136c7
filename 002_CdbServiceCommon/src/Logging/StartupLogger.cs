/*
 * Builds a standalone logger factory, with ServiceLogger as its only provider, from
 * appsettings.json and an environment-specific file. This provides a logger for T before the
 * host's own logging exists. Dispose releases the factory first, then the configuration.
 */
using System;
using CdbService.Common.Logging.ServiceLogger;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CdbService.Common.Logging;
public sealed class StartupLogger<T> : IDisposable
{
	private readonly IConfigurationRoot _configuration;
	private readonly ILoggerFactory _loggerFactory;

	public StartupLogger(IHostEnvironment environment)
	{
		_configuration = new ConfigurationBuilder().SetBasePath(environment.ContentRootPath)
													.AddJsonFile("appsettings.json")
														.AddJsonFile("appsettings." + environment.EnvironmentName + ".json", optional: true)
													.Build();

		try
		{
			_loggerFactory = LoggerFactory.Create(logging =>
			{
				logging.ClearProviders();

				logging.AddServiceLogger(_configuration);
			});

			Logger = _loggerFactory.CreateLogger<T>();
		}
		catch
		{
			// Releases whatever was built before the failure, then rethrows the original
			// exception.
			_loggerFactory?.Dispose();

			(_configuration as IDisposable)?.Dispose();

			throw;
		}
	}

	public ILogger<T> Logger { get; }

	public void Dispose()
	{
		try
		{
			_loggerFactory.Dispose();
		}
		finally
		{
			(_configuration as IDisposable)?.Dispose();
		}
	}
}
