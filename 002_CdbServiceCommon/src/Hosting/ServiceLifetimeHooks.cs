/*
 * Logs service start and stop and records the start time in UTC. ServiceStartedAtUtc stays null
 * until HandleOnStart has run, and HandleOnStop leaves it unchanged.
 */
using Microsoft.Extensions.Logging;

namespace CdbService.Common.Hosting
{
	/// <summary>
	/// Hooks for logging service lifetime events (start/stop).
	/// </summary>
	public class ServiceLifetimeHooks
	{
		private readonly ILogger _logger;

		public ServiceLifetimeHooks(ILogger<ServiceLifetimeHooks> logger)
			: this((ILogger)logger)
		{
		}

		protected ServiceLifetimeHooks(ILogger logger)
		{
			_logger = logger;
		}

		public DateTimeOffset? ServiceStartedAtUtc { get; private set; }

		public virtual void HandleOnStart()
		{
			ServiceStartedAtUtc = DateTimeOffset.UtcNow;
			_logger.LogInformation("Service has started.");
		}

		public virtual void HandleOnStop()
		{
			_logger.LogInformation("Service is stopping.");
		}
	}
}
