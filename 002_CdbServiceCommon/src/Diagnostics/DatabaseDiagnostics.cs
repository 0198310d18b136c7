/*
 * Builds the database section of the diagnostics page as an HTML fragment. It runs the connection,
 * access, version and identity checks in order; each adds one list item, and the run stops at the
 * first failure. The caller's IDbVersionManager decides which versions count as supported.
 */
using System.Net;
using System.Text;


namespace CdbService.Common.Diagnostics
{
    public static class DatabaseDiagnostics
    {
        /// <summary>
        /// These class names must stay in step with the .passed and .failed rules in the shared
        /// diagnostics stylesheet.
        /// </summary>
        private const string CssPassed = "passed";
        private const string CssFailed = "failed";

        /// <summary>
        /// Creates a diagnostic HTML page showing the status of the connection and access to the database.
        /// 
        /// Returns an HTML fragment containing a heading “Database diagnostics” followed by an unordered list (<ul>…</ul>). 
        /// At least one <li> is always emitted with either the “passed” or “failed” CSS class. 
        /// The list also includes connection results and, when allowed to continue, database readiness and version checks; 
        /// if connection fails, the list ends after the connection result; 
        /// if connection succeeds but access fails, the list ends after the access result; 
        /// if access succeeds, the method tries to read the version, verifies the version is supported by <c>dbVersionManager</c>,
        /// and finishes with the DB identity result.
        /// </summary>
        public static string GetDiagHtmlDbDiagnostics(string connectionString, IDbVersionManager dbVersionManager,
            out string dbVer, bool requireWriteAccess = true)
        {
            // Stays "?" unless the version read succeeds, so callers can still show a value when
            // an earlier check ends the run.
            dbVer = "?";
            var sb = new StringBuilder();

            // Every return goes through this local function, so the <ul> opened below is always
            // closed after the last list item.
            string Finish()
            {
                sb.Append("</ul>\r\n\r\n");
                return sb.ToString();
            }

            sb.Append("<h2>Database diagnostics</h2>\r\n");
            sb.Append("<ul>\r\n");

            // Any result other than Ok ends the list right after this item.
            var connResult = CdbDiagHelper.TestConnection(connectionString);
            sb.AppendFormat(
                "<li class=\"{0}\">{1}</li>\r\n",
                connResult == CdbDiagHelper.ConnTestResult.Ok ? CssPassed : CssFailed,
                GetConnectionMessage(connResult)
            );

            if (connResult != CdbDiagHelper.ConnTestResult.Ok)
            {
                return Finish();
            }

            var accessResult = CdbDiagHelper.TestAccessibility(connectionString, requireWriteAccess);

            // Read-only access passes only when writes are not required. With requireWriteAccess
            // false, ReadAccessible passes; with it true, only ReadWriteAccessible passes, and
            // ReadAccessible gets the read-only failure text.
            bool accessOk = 
                accessResult == CdbDiagHelper.DbAccessibilityTestResult.ReadWriteAccessible ||
                (!requireWriteAccess && accessResult == CdbDiagHelper.DbAccessibilityTestResult.ReadAccessible);

            // A fixed success text is used here, so an allowed ReadAccessible result never shows
            // the read-only failure message.
            sb.AppendFormat(
                "<li class=\"{0}\">{1}</li>\r\n",
                accessOk ? CssPassed : CssFailed,
                accessOk ? "OK Used database account has sufficient rights." : GetAccessibilityMessage(accessResult)
            );

            if (!accessOk)
            {
                return Finish();
            }

            // The error text is encoded because it is placed inside the HTML. The <br> in the
            // fixed part is left as markup.
            if (!CdbDiagHelper.TryGetVersion(connectionString, out var major, out var minor, out var error))
            {
                sb.AppendFormat(
                    "<li class=\"{0}\">{1}</li>\r\n",
                    CssFailed,
                    "Failed: Used database is not storage system database. Reconfigure service. <br> Cannot get version: Error message: " + HtmlEncode(error)
                );
                return Finish();
            }

            // Set before the support check, so an unsupported version still reaches the caller;
            // major 3 and minor 7 give "3.7".
            dbVer = $"{major}.{minor}";

            if (!dbVersionManager.IsVerSupported(major, minor))
            {
                sb.AppendFormat(
                    "<li class=\"{0}\">{1}</li>\r\n",
                    CssFailed,
                    $"Failed: Database version {major}.{minor} is not supported by the service."
                );
                return Finish();
            }

            var verifyResult = CdbDiagHelper.VerifyDbIsCdb(connectionString, major, minor);

            sb.AppendFormat(
                "<li class=\"{0}\">{1}</li>\r\n",
                verifyResult == CdbDiagHelper.VerifyDbIsCdbResult.IsCdb ? CssPassed : CssFailed,
                GetVerifyMessage(verifyResult)
            );

            return Finish();
        }

        private static string HtmlEncode(string value)
        {
            return WebUtility.HtmlEncode(value);
        }

        /// <summary>
        /// Maps a connection result to its list text. Any value not named here falls to the
        /// unreachable-server text.
        /// </summary>
        private static string GetConnectionMessage(CdbDiagHelper.ConnTestResult result)
        {
            return result switch
            {
                CdbDiagHelper.ConnTestResult.Ok
                    => "OK Connection to database established",
                CdbDiagHelper.ConnTestResult.OldVersion
                    => "Failed: Old MS SQL Server version.",
                CdbDiagHelper.ConnTestResult.UnableToLogIn
                    => "Failed: Bad username or password.",
                _
                    => "Failed: Server unreachable."
            };
        }

        /// <summary>
        /// Maps an access result to its failure text. Any value not listed is reported as a missing
        /// database or an account with no rights.
        /// </summary>
        private static string GetAccessibilityMessage(CdbDiagHelper.DbAccessibilityTestResult result)
        {
            return result switch
            {
                CdbDiagHelper.DbAccessibilityTestResult.ReadWriteAccessible
                    => "OK Used database account has sufficient rights ",
                CdbDiagHelper.DbAccessibilityTestResult.ReadAccessible
                    => "Failed: Used DB account has readonly rights. Reconfigure service.",
                CdbDiagHelper.DbAccessibilityTestResult.AccessibleButInsufficientRights
                    => "Failed: Used DB accound has insufficient rights. Reconfigure service",
                CdbDiagHelper.DbAccessibilityTestResult.DbIsSystem
                    => "Failed: Used database is system. Reconfigure service.",
                _
                    => "Failed: Database doesn`t exists or user with no rights. Reconfigure service."
            };
        }

        /// <summary>
        /// Only IsCdb yields an OK text. The two version-mismatch results say whether the database
        /// or the service needs upgrading, and any other result is reported as the database of a
        /// different project.
        /// </summary>
        private static string GetVerifyMessage(CdbDiagHelper.VerifyDbIsCdbResult result)
        {
            return result switch
            {
                CdbDiagHelper.VerifyDbIsCdbResult.IsCdb
                    => "OK The database is verified and supported by this version of service.",
                CdbDiagHelper.VerifyDbIsCdbResult.IsCdbApiVerGreaterThanDb
                    => "Failed: The database is of an lower version then supported by the service. Database upgrade needed.",
                CdbDiagHelper.VerifyDbIsCdbResult.IsCdbApiVerLowerThanDb
                    => "Failed: The database is of an newer version then supported by the service. Service upgrade needed.",
                CdbDiagHelper.VerifyDbIsCdbResult.CorruptedCdb
                    => "Failed: Database is corrupted.",
                _
                    => "Failed: Service configured to use the database of some different project. Reconfigure service."
            };
        }
    }
}
