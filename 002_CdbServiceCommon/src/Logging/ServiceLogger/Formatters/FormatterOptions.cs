/*
 * Switches shared by the formatters, with stack traces and scopes off by default.
 */
namespace CdbService.Common.Logging.ServiceLogger.Formatters
{
	public abstract class FormatterOptions
	{
		public bool IncludeExceptionStackTrace { get; set; }
		public bool IncludeScopes { get; set; } = false;
	}
}
