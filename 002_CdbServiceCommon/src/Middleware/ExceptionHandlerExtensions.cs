/*
 * Adds an exception handler that logs the unhandled request exception through ILogger<T> from
 * request services. It then answers with status 500 and writes no body.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace CdbService.Common.Middleware;

public static class ExceptionHandlerExtensions
{
	public static IApplicationBuilder UseServiceExceptionHandler<T>(this IApplicationBuilder app)
	{
		return app.UseExceptionHandler(errorApp =>
		{
			errorApp.Run(context =>
			{
				var exceptionHandlerFeature = context.Features.Get<Microsoft.AspNetCore.Diagnostics.IExceptionHandlerFeature>();
				// Error is null when the feature is absent; the entry is still logged, without an
				// exception.
				var exception = exceptionHandlerFeature?.Error;
                var logger = context.RequestServices.GetRequiredService<ILogger<T>>();
                logger.LogError(exception, "An unhandled exception occurred in the HTTP request pipeline.");

				context.Response.StatusCode = StatusCodes.Status500InternalServerError;
				return Task.CompletedTask;
			});
		});
	}
}
