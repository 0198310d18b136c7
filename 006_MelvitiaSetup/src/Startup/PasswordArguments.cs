/*
 * Reads the four password options from the command line into a dictionary keyed by option name,
 * ignoring case. Only arguments of the form name=value with a recognized name are kept.
 */
using System;
using System.Collections.Generic;

namespace Melvitia.Setup.Startup
{
    static class PasswordArguments
    {
        public const string Sa = "--sa-password";
        public const string Writer = "--writer-password";
        public const string Reader = "--reader-password";
        public const string ReaderExtra = "--reader-extra-password";

        public static Dictionary<string, string> Read(IEnumerable<string> arguments)
        {
            var passwords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var arg in arguments)
            {
                // The split is at the first '=', so values may contain '=': "--sa-password=a=b"
                // gives the value "a=b"; arguments without '=' are skipped and an empty value is
                // kept.
                int equalPos = arg.IndexOf('=');

                if (equalPos >= 0)
                {
                    string name = arg.Substring(0, equalPos);
                    string value = arg.Substring(equalPos + 1);

                    if (name.ToLowerInvariant() == Sa ||
                        name.ToLowerInvariant() == Writer ||
                        name.ToLowerInvariant() == Reader ||
                        name.ToLowerInvariant() == ReaderExtra)
                    {
                        // A repeated option overwrites the earlier value, and because the
                        // dictionary ignores case, "--SA-PASSWORD" and "--sa-password" share one
                        // entry.
                        passwords[name] = value;
                    }
                }
            }

            return passwords;
        }
    }
}
