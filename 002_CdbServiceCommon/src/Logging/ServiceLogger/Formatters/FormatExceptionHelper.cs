/*
 * Turns an exception into text, either through its ToString output with stack traces or as a
 * compact tree of type names and messages.
 */
using System.Text;

namespace CdbService.Common.Logging.ServiceLogger.Formatters
{
	public class FormatExceptionHelper
	{
		public static string FormatException(Exception exception, bool includeStackTrace)
		{
			if (includeStackTrace) {
				return exception.ToString();
			} else {
				var sb = new StringBuilder();
				AppendExceptionWithoutStackTrace(sb, exception, 0);
				return sb.ToString().TrimEnd();
			}
		}

		/// <summary>
		/// Each nesting level indents by two more spaces. An AggregateException lists every inner
		/// exception, numbered from 1, while any other exception follows only its InnerException
		/// chain. For example, an InvalidOperationException wrapping an IOException gives the outer
		/// line, an "---&gt; Inner exception:" marker, and the IOException line indented by two
		/// spaces.
		/// </summary>
		private static void AppendExceptionWithoutStackTrace(StringBuilder sb, Exception exception, int level)
		{
			string indentation = new string(' ', level * 2);
			sb.Append(indentation);
			sb.Append(exception.GetType().FullName);
			sb.Append(": ");
			sb.AppendLine(exception.Message);

			if (exception is AggregateException aggregate) {
				for (int i = 0; i < aggregate.InnerExceptions.Count; i++) {
					sb.Append(indentation);
					sb.AppendLine($"---> Inner exception #{i + 1}:");
					AppendExceptionWithoutStackTrace(sb, aggregate.InnerExceptions[i], level + 1);
				}
			} else if (exception.InnerException != null) {
				sb.Append(indentation);
				sb.AppendLine("---> Inner exception:");
				AppendExceptionWithoutStackTrace(sb, exception.InnerException, level + 1);
			}
		}
	}
}
