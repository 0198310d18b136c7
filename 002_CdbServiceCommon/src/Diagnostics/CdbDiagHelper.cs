/*
 * Runs diagnostic checks against a SQL Server database through Microsoft.Data.SqlClient, and
 * reports each outcome as an enum value instead of throwing, except TestAccessibility, which wraps
 * and rethrows. TestConnection checks that the server is reachable, that the login works and that
 * the server version is new enough. TestAccessibility checks whether the database exists, is a
 * system database, and whether the caller holds read or write role membership. VerifyDbIsCdb runs
 * the database's own verification procedure and falls back on TryGetVersion and CompareDbVersions
 * when the procedure leaves the version comparison open. Every method opens and disposes its own
 * connection, so no state is shared between calls.
 */
using System.Globalization;
using Microsoft.Data.SqlClient;

namespace CdbService.Common.Diagnostics
{
	public class CdbDiagHelper
	{
		public enum ConnTestResult : int
		{
			Ok,
			OldVersion,
			UnableToLogIn,
			ServerUnreachable
		}

		public enum DbAccessibilityTestResult : int
		{
			ReadWriteAccessible,
			ReadAccessible,
			AccessibleButInsufficientRights,
			DbIsSystem,
			DbNotExistsOrNoRights
		}

		/// <summary>
		/// A positive or negative version result means the API version passed in is higher or lower
		/// than the database's version, compared by major and then minor.
		/// </summary>
		public enum VerifyDbIsCdbResult : int
		{
			IsCdb,
			IsCdbApiVerGreaterThanDb,
			IsCdbApiVerLowerThanDb,
			CorruptedCdb,
			UnknownDb,
		}

		public static ConnTestResult TestConnection(string connectionString)
		{
			try {
				// The catalog is cleared so the connection goes to the login's default database,
				// and a missing target database cannot fail this test. A connection string that
				// cannot be parsed throws here and ends in the general catch as ServerUnreachable.
				SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder(connectionString) {
					InitialCatalog = string.Empty
				};

				using (SqlConnection cn = new SqlConnection(csb.ConnectionString)) {
					cn.Open();
					using (SqlCommand cmd = cn.CreateCommand()) {
						cmd.CommandText = "SELECT CAST(SERVERPROPERTY('ProductVersion') AS nvarchar(128))";
						object rawVersion = cmd.ExecuteScalar();
						if (rawVersion is null || rawVersion == DBNull.Value) {
							return ConnTestResult.OldVersion;
						}

						var productVersion = (string)rawVersion;
						// ProductVersion has the form "major.minor.build". For "10.50.1600.1",
						// dotIndex is 2 and the prefix "10" parses to 10. A missing or leading dot
						// gives OldVersion.
						int dotIndex = productVersion.IndexOf('.');
						if (dotIndex <= 0) {
							return ConnTestResult.OldVersion;
						}

						if (!int.TryParse(productVersion.Substring(0, dotIndex), NumberStyles.Integer, CultureInfo.InvariantCulture, out int majorVersion)) {
							return ConnTestResult.OldVersion;
						}

						// SqlServer 2008 = 10.0.
						if (majorVersion < 10) {
							return ConnTestResult.OldVersion;
						}
					}
				}
			} catch (SqlException ex) when (IsUnableToLogin(ex)) {
				return ConnTestResult.UnableToLogIn;
			} catch {
				return ConnTestResult.ServerUnreachable;
			}

			return ConnTestResult.Ok;
		}

		public static DbAccessibilityTestResult TestAccessibility(string connectionString, bool requireWriteAccess = true)
		{
			try {
				var cs = new SqlConnectionStringBuilder(connectionString);
				var database = cs.InitialCatalog;
				var masterConnStrBuilder = new SqlConnectionStringBuilder(connectionString) {
					InitialCatalog = string.Empty
				};

				// The first query runs against the default database, so it can tell a missing or
				// inaccessible database apart from a system one before switching to the target.
				using (var cn = new SqlConnection(masterConnStrBuilder.ConnectionString)) {
					cn.Open();

					using (var cmd = cn.CreateCommand()) {
						// The query yields 1 for the four system databases, 2 when HAS_DBACCESS
						// allows access, and 0 otherwise. No row at all means the name is not in
						// sys.databases.
						cmd.CommandText = @"SELECT
  CASE WHEN NAME IN ('master', 'tempdb', 'model', 'msdb')
    THEN 1
    ELSE CASE WHEN HAS_DBACCESS(@DATABASE) = 1 THEN 2 ELSE 0 END
  END
FROM sys.databases
WHERE NAME = @DATABASE";
						cmd.Parameters.Add(new SqlParameter("@DATABASE", System.Data.SqlDbType.NVarChar, 128) { Value = database });

						using (var reader = cmd.ExecuteReader()) {
							if (!reader.Read()) {
								return DbAccessibilityTestResult.DbNotExistsOrNoRights;
							}

							int sysDbCheck = reader.GetInt32(0);
							if (sysDbCheck == 1) {
								return DbAccessibilityTestResult.DbIsSystem;
							}

							if (sysDbCheck != 2) {
								return DbAccessibilityTestResult.DbNotExistsOrNoRights;
							}
						}
					}

					using (var cmd = cn.CreateCommand()) {
						// A database name cannot be passed as a parameter to USE, so any closing
						// brackets in it are doubled to keep the name inside the bracketed
						// identifier.
						cmd.CommandText = "USE [" + EscapeSqlIdentifier(database) + "]";
						cmd.ExecuteNonQuery();
					}

					using (var cmd = cn.CreateCommand()) {
						cmd.CommandText = @"SELECT
  CASE WHEN (IS_SRVROLEMEMBER('sysadmin') = 1) OR (IS_MEMBER('db_owner') = 1) OR
            ( (IS_MEMBER('dldb_reader') = 1) AND (IS_MEMBER('db_denydatareader') = 0) )
    THEN 1 ELSE 0 END AS is_reader";

						// The is_writer column is added only when write access is requested.
						// Without it, isWriter stays false and the result can be at most
						// ReadAccessible.
						if (requireWriteAccess) {
							cmd.CommandText += @",
  CASE WHEN (IS_SRVROLEMEMBER('sysadmin') = 1) OR (IS_MEMBER('db_owner') = 1) OR
            ( (IS_MEMBER('dldb_reader') = 1) AND (IS_MEMBER('db_denydatareader') = 0) AND
              (IS_MEMBER('dldb_writer') = 1) AND (IS_MEMBER('db_denydatawriter') = 0) )
    THEN 1 ELSE 0 END AS is_writer";
						}

						using (var reader = cmd.ExecuteReader()) {
							if (!reader.Read()) {
								return DbAccessibilityTestResult.DbNotExistsOrNoRights;
							}

							bool isReader = reader.GetInt32(0) == 1;
							bool isWriter = requireWriteAccess && reader.GetInt32(1) == 1;

							if (isReader && isWriter) return DbAccessibilityTestResult.ReadWriteAccessible;
							if (isReader) return DbAccessibilityTestResult.ReadAccessible;
							return DbAccessibilityTestResult.AccessibleButInsufficientRights;
						}
					}
				}
			} catch (Exception ex) {
				throw new Exception("Verifysing database is accesible failed: " + ex.Message, ex);
			}
		}

		public static VerifyDbIsCdbResult VerifyDbIsCdb(string connectionString, int major, int minor)
		{
			try {
				using (var cn = new SqlConnection(connectionString)) {
					cn.Open();

					bool succeeded;
					bool allExists;
					bool keysOk;
					int versionCheckResult;

					using (var cmd = cn.CreateCommand()) {
						// If the verification procedure is absent, the database is not treated as
						// this kind of database at all, and the result is UnknownDb rather than
						// CorruptedCdb.
						cmd.CommandText = "SELECT NULL\r\nFROM INFORMATION_SCHEMA.ROUTINES\r\nWHERE ROUTINE_TYPE = 'PROCEDURE'\r\n  AND ROUTINE_SCHEMA = 'dbo'\r\n  AND ROUTINE_NAME = 'procVerifyAllObjects'";

						using (var reader = cmd.ExecuteReader()) {
							if (!reader.Read()) {
								return VerifyDbIsCdbResult.UnknownDb;
							}
						}
					}

					using (var cmd = cn.CreateCommand()) {
						cmd.CommandType = System.Data.CommandType.StoredProcedure;
						cmd.CommandText = "dbo.procVerifyAllObjects";
						cmd.Parameters.Add(new SqlParameter("@version_major", System.Data.SqlDbType.Int) { Value = major });
						cmd.Parameters.Add(new SqlParameter("@version_minor", System.Data.SqlDbType.Int) { Value = minor });

						var allExistsParam = new SqlParameter("@all_exists", System.Data.SqlDbType.Bit) { Direction = System.Data.ParameterDirection.Output };
						cmd.Parameters.Add(allExistsParam);

						var keysOkParam = new SqlParameter("@keys_ok", System.Data.SqlDbType.Bit) { Direction = System.Data.ParameterDirection.Output };
						cmd.Parameters.Add(keysOkParam);

						var versionCheckResultParam = new SqlParameter("@version_check_result", System.Data.SqlDbType.Int) { Direction = System.Data.ParameterDirection.Output };
						cmd.Parameters.Add(versionCheckResultParam);

						var returnParam = new SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int) { Direction = System.Data.ParameterDirection.ReturnValue };
						cmd.Parameters.Add(returnParam);

						cmd.ExecuteNonQuery();

						// A DBNull output value makes these conversions throw, and the outer catch
						// then turns that into UnknownDb.
						int returnValue = Convert.ToInt32(returnParam.Value, CultureInfo.InvariantCulture);
						succeeded = returnValue == 0;
						allExists = Convert.ToBoolean(allExistsParam.Value, CultureInfo.InvariantCulture);
						keysOk = Convert.ToBoolean(keysOkParam.Value, CultureInfo.InvariantCulture);
						versionCheckResult = Convert.ToInt32(versionCheckResultParam.Value, CultureInfo.InvariantCulture);
					}

					// A version_check_result of 0 leaves the comparison to this code. The newest
					// keyVersion row is read and compared here, and if that read fails the
					// database counts as corrupted.
					if (versionCheckResult == 0) {
						if (!TryGetVersion(connectionString, out var dbMajor, out var dbMinor, out _)) {
							succeeded = false;
						} else {
							versionCheckResult = CompareDbVersions(major, minor, dbMajor, dbMinor);
						}
					}

					// The order of the checks decides what is reported. A failed procedure wins
					// over a version mismatch, and a version mismatch wins over missing objects or
					// bad keys, so those two checks matter only when versions match.
					if (!succeeded) {
						return VerifyDbIsCdbResult.CorruptedCdb;
					}

					if (versionCheckResult > 0) {
						return VerifyDbIsCdbResult.IsCdbApiVerGreaterThanDb;
					}

					if (versionCheckResult < 0) {
						return VerifyDbIsCdbResult.IsCdbApiVerLowerThanDb;
					}

					if (!(allExists & keysOk)) {
						return VerifyDbIsCdbResult.CorruptedCdb;
					}

					return VerifyDbIsCdbResult.IsCdb;
				}
			} catch {
				return VerifyDbIsCdbResult.UnknownDb;
			}
		}

		/// <summary>
		/// Reads the major and minor version from the keyVersion row with the highest
		/// version_order. The outputs are zero and the message is empty unless a value is found. It
		/// returns false when there is no row, when the row does not have two columns, when more
		/// than one row shares the highest order, or when any exception occurs, including a non-int
		/// column.
		/// </summary>
		public static bool TryGetVersion(string connectionString, out int major, out int minor, out string errorMessage)
		{
			major = 0;
			minor = 0;
			errorMessage = string.Empty;

			try {
				using (var cn = new SqlConnection(connectionString)) {
					cn.Open();

					using (var cmd = cn.CreateCommand()) {
						cmd.CommandText = "SELECT major, minor\r\nFROM keyVersion\r\nWHERE version_order = (SELECT MAX(version_order) FROM keyVersion)";

						using (var reader = cmd.ExecuteReader()) {
							if (!reader.Read()) {
								errorMessage = "No version row found.";
								return false;
							}

							if (reader.FieldCount != 2) {
								errorMessage = "FieldCount <> 2";
								return false;
							}

							major = reader.GetInt32(0);
							minor = reader.GetInt32(1);

							if (reader.Read()) {
								errorMessage = "RecordCount <> 1";
								return false;
							}

							return true;
						}
					}
				}
			} catch (Exception ex) {
				errorMessage = "Obtaining DBAPI version from database failed: " + ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Majors are compared first, and minors only when the majors are equal. API 3.2 against
		/// database 3.5 gives 2.CompareTo(5), which is negative, while API 4.0 against database 3.9
		/// is positive because of the majors.
		/// </summary>
		private static int CompareDbVersions(int apiMajor, int apiMinor, int dbMajor, int dbMinor)
		{
			if (apiMajor != dbMajor) {
				return apiMajor.CompareTo(dbMajor);
			}

			return apiMinor.CompareTo(dbMinor);
		}

		/// <summary>
		/// Any error in the exception's collection that matches one of the listed numbers is enough
		/// to classify the exception as a login failure.
		/// </summary>
		private static bool IsUnableToLogin(SqlException ex)
		{
			foreach (SqlError error in ex.Errors) {
				if (error.Number == 18456 || error.Number == 4064) {
					return true;
				}
			}

			return false;
		}

		private static string EscapeSqlIdentifier(string value)
		{
			return value.Replace("]", "]]", StringComparison.Ordinal);
		}
	}
}
