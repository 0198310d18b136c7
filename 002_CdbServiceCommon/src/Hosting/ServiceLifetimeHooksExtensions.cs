using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace CdbService.Common.Hosting
{
	public static class ServiceLifetimeHooksExtensions
	{
		/// <summary>
		/// Runs the registered hooks' HandleOnStart once the application has started and
		/// HandleOnStop when it is stopping.
		/// </summary>
		public static IServiceProvider RegisterServiceLifetimeHooks<T>(this IServiceProvider services)
			where T : ServiceLifetimeHooks
		{
			var hooks = services.GetRequiredService<T>();
			var lifetime = services.GetRequiredService<IHostApplicationLifetime>();
			lifetime.ApplicationStarted.Register(hooks.HandleOnStart);
			lifetime.ApplicationStopping.Register(hooks.HandleOnStop);
			return services;
		}
	}
}
