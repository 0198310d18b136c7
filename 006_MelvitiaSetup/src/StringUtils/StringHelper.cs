using System;
using System.Text;

namespace Melvitia.StringUtils
{
    public static class StringHelper
    {
        /// <summary>
        /// Type and message of the exception and of every inner exception, indented two spaces
        /// per level; aggregate exceptions list their inner exceptions numbered from 1.
        /// </summary>
        public static string ExceptionToDebugStr(Exception exception)
        {
            var sb = new StringBuilder();
            Append(sb, exception, 0);
            return sb.ToString().TrimEnd();
        }

        private static void Append(StringBuilder sb, Exception exception, int level)
        {
            string indentation = new string(' ', level * 2);
            sb.Append(indentation).Append(exception.GetType().FullName).Append(": ").AppendLine(exception.Message);
            if (exception is AggregateException aggregate)
            {
                for (int i = 0; i < aggregate.InnerExceptions.Count; i++)
                {
                    sb.Append(indentation).AppendLine($"---> Inner exception #{i + 1}:");
                    Append(sb, aggregate.InnerExceptions[i], level + 1);
                }
            }
            else if (exception.InnerException != null)
            {
                sb.Append(indentation).AppendLine("---> Inner exception:");
                Append(sb, exception.InnerException, level + 1);
            }
        }
    }
}
