/*
 * Works the setup's SQL Server tasks: checking the server, the database and the account's rights,
 * running scripts and backups, and upgrading. Each instance method opens its own connection from
 * the ConnPars given to the constructor and disposes of it before returning, so calls share no
 * connection. CheckConnectionToDatabase ends by calling CheckServiceability on a second
 * connection. The static methods work on a CdbContext or a ConnPars passed in instead.
 */
using System;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Melvitia.MelvitiaDatabase
{
    public enum CheckConnectionToSqlServerResultEnum { OkForSkipCreateDb, OldNotSupported, CantLogin, CantConnect }

    public enum CheckConnectionToDatabaseResultEnum { Ok, DatabaseDoesntExists, DatabaseIsSystem, NotEnoughRightsForCheckingProperties, ReadOnlyRightsForCheckingProperties }

    public enum CheckMelvitiaDatabaseResultEnum { Ok, Empty, Older, Newer, Corrupt, NotMelvitiaDb }

    /// <summary>
    /// What the account of the connection may do in its database.
    /// </summary>
    public enum CheckServiceabilityResult { CantConnect, NoRights, Reader, Writer }

    /// <summary>
    /// The system's database as the setup creates, checks, backs up and upgrades it. The checks
    /// follow the services' database diagnostics (version 22.1; procVerifyAllObjects).
    /// </summary>
    public class Cdb
    {
        /// <summary>
        /// Sent to procVerifyAllObjects; CheckMelvitiaDatabase reports Older or Newer according to
        /// how the procedure compares the database with these numbers.
        /// </summary>
        public const int VersionMajor = 22, VersionMinor = 1;

        /// <summary>
        /// Every instance method builds its connection string from this.
        /// </summary>
        private readonly ConnPars connPars;

        public Cdb(ConnPars connPars)
        {
            this.connPars = connPars;
        }

        /// <summary>
        /// OSAuth selects integrated security; otherwise a null user or password is sent as an
        /// empty string. With withDatabase false, or an empty Database, InitialCatalog stays unset,
        /// so the login's default database is used.
        /// </summary>
        private static string ConnectionString(ConnPars p, bool withDatabase = true)
        {
            var csb = new SqlConnectionStringBuilder { DataSource = p.Server, IntegratedSecurity = p.OSAuth };
            if (!p.OSAuth)
            {
                csb.UserID = p.User ?? "";
                csb.Password = p.Password ?? "";
            }
            if (withDatabase && !string.IsNullOrEmpty(p.Database))
                csb.InitialCatalog = p.Database;
            return csb.ConnectionString;
        }

        /// <summary>
        /// The caller owns and disposes of the returned connection; a failed open throws here.
        /// </summary>
        private SqlConnection Open(bool withDatabase = true)
        {
            var cn = new SqlConnection(ConnectionString(connPars, withDatabase));
            cn.Open();
            return cn;
        }

        /// <summary>
        /// ExecuteScalar gives null when there is no row and DBNull when the first column is NULL,
        /// so callers check for the case they expect.
        /// </summary>
        private static object Scalar(SqlConnection cn, string sql, params SqlParameter[] parameters)
        {
            using (var cmd = new SqlCommand(sql, cn))
            {
                cmd.Parameters.AddRange(parameters);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Closes idle pooled connections in every pool of the process, so the next Open logs in
        /// afresh.
        /// </summary>
        public static void ClearConnectionPool()
        {
            SqlConnection.ClearAllPools();
        }

        /// <summary>
        /// Logs in without a database and reads the server's version; SQL Server 2008 (10) and later are supported.
        /// </summary>
        public CheckConnectionToSqlServerResultEnum CheckConnectionToSqlServer()
        {
            try
            {
                using (var cn = Open(withDatabase: false))
                {
                    // The version text starts with the major number and a dot.
                    var version = Convert.ToString(Scalar(cn, "SELECT CAST(SERVERPROPERTY('ProductVersion') AS nvarchar(128))"), CultureInfo.InvariantCulture);
                    int dot = version?.IndexOf('.') ?? -1;
                    int major;
                    // For example, "15.0.2000.5" gives 15 and so OkForSkipCreateDb, while
                    // "9.00.5000" gives 9. A null version, one without a dot, or a non-numeric
                    // prefix also gives OldNotSupported.
                    if (dot <= 0 || !int.TryParse(version.Substring(0, dot), NumberStyles.Integer, CultureInfo.InvariantCulture, out major) || major < 10)
                        return CheckConnectionToSqlServerResultEnum.OldNotSupported;
                    return CheckConnectionToSqlServerResultEnum.OkForSkipCreateDb;
                }
            }
            catch (SqlException ex) when (ex.Errors.Cast<SqlError>().Any(e => e.Number == 18456 || e.Number == 4064))
            {
                // Only a SqlException carrying one of the two listed error numbers counts as a
                // failed login. Anything else, including an unreachable server, gives CantConnect.
                return CheckConnectionToSqlServerResultEnum.CantLogin;
            }
            catch (Exception)
            {
                return CheckConnectionToSqlServerResultEnum.CantConnect;
            }
        }

        /// <summary>
        /// Whether the database exists, is not a system one, and the account may read and write in it.
        /// </summary>
        public CheckConnectionToDatabaseResultEnum CheckConnectionToDatabase()
        {
            // Connects without the database, so the check works even when it is missing or cannot
            // be opened. Exceptions here are not caught.
            using (var cn = Open(withDatabase: false))
            {
                // Gives no row when no database has that name, 1 for the four system databases, 2
                // when HAS_DBACCESS is 1, and 0 otherwise.
                var access = Scalar(cn, @"SELECT
  CASE WHEN NAME IN ('master', 'tempdb', 'model', 'msdb')
    THEN 1
    ELSE CASE WHEN HAS_DBACCESS(@DATABASE) = 1 THEN 2 ELSE 0 END
  END
FROM sys.databases
WHERE NAME = @DATABASE", new SqlParameter("@DATABASE", SqlDbType.NVarChar, 128) { Value = connPars.Database });
                if (access == null || access == DBNull.Value)
                    return CheckConnectionToDatabaseResultEnum.DatabaseDoesntExists;
                if (Convert.ToInt32(access, CultureInfo.InvariantCulture) == 1)
                    return CheckConnectionToDatabaseResultEnum.DatabaseIsSystem;
                if (Convert.ToInt32(access, CultureInfo.InvariantCulture) != 2)
                    return CheckConnectionToDatabaseResultEnum.NotEnoughRightsForCheckingProperties;
            }
            // CantConnect and NoRights both become NotEnoughRightsForCheckingProperties.
            switch (CheckServiceability())
            {
                case CheckServiceabilityResult.Writer: return CheckConnectionToDatabaseResultEnum.Ok;
                case CheckServiceabilityResult.Reader: return CheckConnectionToDatabaseResultEnum.ReadOnlyRightsForCheckingProperties;
                default: return CheckConnectionToDatabaseResultEnum.NotEnoughRightsForCheckingProperties;
            }
        }

        /// <summary>
        /// Empty for a database without tables and procedures, NotMelvitiaDb without
        /// procVerifyAllObjects; otherwise the procedure's verdict against version 22.1.
        /// </summary>
        public CheckMelvitiaDatabaseResultEnum CheckMelvitiaDatabase()
        {
            // Opens inside the database with no try block, so a missing or inaccessible database
            // throws to the caller.
            using (var cn = Open())
            {
                // Counts the tables and views plus the routines that the account can see; zero
                // means Empty.
                int objects = Convert.ToInt32(Scalar(cn, "SELECT (SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES) + (SELECT COUNT(*) FROM INFORMATION_SCHEMA.ROUTINES)"), CultureInfo.InvariantCulture);
                if (objects == 0)
                    return CheckMelvitiaDatabaseResultEnum.Empty;
                if (Scalar(cn, "SELECT 1 FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_TYPE = 'PROCEDURE' AND ROUTINE_SCHEMA = 'dbo' AND ROUTINE_NAME = 'procVerifyAllObjects'") == null)
                    return CheckMelvitiaDatabaseResultEnum.NotMelvitiaDb;

                // Parameters are bound by name, and the output values can be read only after
                // ExecuteNonQuery.
                using (var cmd = new SqlCommand("dbo.procVerifyAllObjects", cn) { CommandType = CommandType.StoredProcedure })
                {
                    cmd.Parameters.Add(new SqlParameter("@version_major", SqlDbType.Int) { Value = VersionMajor });
                    cmd.Parameters.Add(new SqlParameter("@version_minor", SqlDbType.Int) { Value = VersionMinor });
                    var allExists = cmd.Parameters.Add(new SqlParameter("@all_exists", SqlDbType.Bit) { Direction = ParameterDirection.Output });
                    var keysOk = cmd.Parameters.Add(new SqlParameter("@keys_ok", SqlDbType.Bit) { Direction = ParameterDirection.Output });
                    var versionCheck = cmd.Parameters.Add(new SqlParameter("@version_check_result", SqlDbType.Int) { Direction = ParameterDirection.Output });
                    var ret = cmd.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Int) { Direction = ParameterDirection.ReturnValue });
                    cmd.ExecuteNonQuery();

                    // A non-zero return value is checked first and gives Corrupt without looking
                    // at the other outputs.
                    if (Convert.ToInt32(ret.Value, CultureInfo.InvariantCulture) != 0)
                        return CheckMelvitiaDatabaseResultEnum.Corrupt;
                    int versionResult = Convert.ToInt32(versionCheck.Value, CultureInfo.InvariantCulture);
                    // The sign alone decides: positive gives Older and negative gives Newer. Only
                    // 0 goes on to the object and key checks.
                    if (versionResult > 0)
                        return CheckMelvitiaDatabaseResultEnum.Older;
                    if (versionResult < 0)
                        return CheckMelvitiaDatabaseResultEnum.Newer;
                    // Both flags must be true; either one false gives Corrupt.
                    if (!(Convert.ToBoolean(allExists.Value, CultureInfo.InvariantCulture) && Convert.ToBoolean(keysOk.Value, CultureInfo.InvariantCulture)))
                        return CheckMelvitiaDatabaseResultEnum.Corrupt;
                    return CheckMelvitiaDatabaseResultEnum.Ok;
                }
            }
        }

        /// <summary>
        /// Logs in with the connection's account to its database and reads its role memberships.
        /// </summary>
        public CheckServiceabilityResult CheckServiceability()
        {
            // Only SqlException is turned into CantConnect; a missing database or a failed login
            // lands there too.
            try
            {
                using (var cn = Open())
                using (var cmd = new SqlCommand(@"SELECT
  CASE WHEN (IS_SRVROLEMEMBER('sysadmin') = 1) OR (IS_MEMBER('db_owner') = 1) OR
            ( (IS_MEMBER('dldb_reader') = 1) AND (IS_MEMBER('db_denydatareader') = 0) )
    THEN 1 ELSE 0 END AS is_reader,
  CASE WHEN (IS_SRVROLEMEMBER('sysadmin') = 1) OR (IS_MEMBER('db_owner') = 1) OR
            ( (IS_MEMBER('dldb_reader') = 1) AND (IS_MEMBER('db_denydatareader') = 0) AND
              (IS_MEMBER('dldb_writer') = 1) AND (IS_MEMBER('db_denydatawriter') = 0) )
    THEN 1 ELSE 0 END AS is_writer", cn))
                using (var reader = cmd.ExecuteReader())
                {
                    // A SELECT without FROM returns exactly one row, so Read's result is not
                    // checked. Column 1 is is_writer and column 0 is is_reader, and the writer
                    // condition includes the reader one.
                    reader.Read();
                    if (reader.GetInt32(1) == 1)
                        return CheckServiceabilityResult.Writer;
                    return reader.GetInt32(0) == 1 ? CheckServiceabilityResult.Reader : CheckServiceabilityResult.NoRights;
                }
            }
            catch (SqlException)
            {
                return CheckServiceabilityResult.CantConnect;
            }
        }

        /// <summary>
        /// Whether the database has the user and the user is a member of the role.
        /// </summary>
        public bool IsUserAndInRole(string user, string role)
        {
            using (var cn = Open())
            {
                // IS_ROLEMEMBER gives NULL when the role or the user does not exist in the
                // database; ISNULL turns that into 0, so only 1 means a member.
                return Convert.ToInt32(Scalar(cn, "SELECT ISNULL(IS_ROLEMEMBER(@role, @user), 0)",
                    new SqlParameter("@role", SqlDbType.NVarChar, 128) { Value = role },
                    new SqlParameter("@user", SqlDbType.NVarChar, 128) { Value = user }), CultureInfo.InvariantCulture) == 1;
            }
        }

        public bool ExistsUserAsReader(string user)
        {
            return IsUserAndInRole(user, "dldb_reader");
        }

        public bool ExistsUserAsWriter(string user)
        {
            // Needs both roles and opens two connections, one for each check.
            return IsUserAndInRole(user, "dldb_reader") && IsUserAndInRole(user, "dldb_writer");
        }

        /// <summary>
        /// Runs one batch, by default without a transaction, as SQL Server runs a batch on its own:
        /// CREATE DATABASE may not run inside one (error 226).
        /// </summary>
        public void ExecuteStoreCommand(string sql, bool withoutTransaction = true)
        {
            using (var cn = Open())
            {
                // With a transaction, an exception before Commit leaves it uncommitted, and
                // disposing of the connection rolls it back.
                SqlTransaction tx = withoutTransaction ? null : cn.BeginTransaction();
                // The text runs as a single batch, so go separator lines must be split off by the
                // caller, as UpgradeDB does.
                using (var cmd = new SqlCommand(sql, cn, tx))
                    cmd.ExecuteNonQuery();
                tx?.Commit();
            }
        }

        /// <summary>
        /// BACKUP DATABASE to a file, reporting the server's "N percent processed." messages as progress.
        /// </summary>
        public void BackupDatabase(string file, string dbName, Action<double> progress)
        {
            // Connects without a database; the statement names the database to back up.
            using (var cn = Open(withDatabase: false))
            {
                // Attached before the command runs so that the STATS messages arrive while the
                // backup is in progress. Messages that do not match are ignored.
                cn.InfoMessage += (sender, e) =>
                {
                    foreach (SqlError message in e.Errors)
                    {
                        // For example, "30 percent processed." reports 30.0. STATS = 10 makes the
                        // server send these in steps of about ten.
                        var m = Regex.Match(message.Message, @"^(\d+) percent processed");
                        if (m.Success)
                            progress(double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture));
                    }
                };
                // The name goes inside brackets with any ] doubled, so a]b becomes [a]]b]. The
                // file path goes in as a parameter. INIT overwrites the file's existing backup
                // sets, and a CommandTimeout of 0 removes the time limit.
                using (var cmd = new SqlCommand($"BACKUP DATABASE [{dbName.Replace("]", "]]")}] TO DISK = @file WITH INIT, STATS = 10", cn) { CommandTimeout = 0 })
                {
                    cmd.Parameters.Add(new SqlParameter("@file", SqlDbType.NVarChar, 4000) { Value = file });
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public static CdbContext CreateCdbContext(ConnPars connPars, bool contextOwnsConnection)
        {
            // The connection is created unopened, with the database set as in Open.
            return new CdbContext(new SqlConnection(ConnectionString(connPars)), contextOwnsConnection);
        }

        public static void ExecuteStoreCommand(CdbContext context, string sql)
        {
            // DoNotEnsureTransaction keeps Entity Framework from wrapping the command in a
            // transaction of its own.
            context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, sql);
        }

        /// <summary>
        /// Runs an upgrade script batch by batch (split on go lines, as the setup splits the
        /// creation script); progress gets the share of batches done and the current batch's share.
        /// </summary>
        public static void UpgradeDB(CdbContext context, Stream script, Action<double, double> progress)
        {
            string text;
            // leaveOpen keeps the caller's stream open, and a byte order mark, if present,
            // overrides UTF-8.
            using (var reader = new StreamReader(script, Encoding.UTF8, true, 4096, leaveOpen: true))
                text = reader.ReadToEnd();
            // Splits on any line holding only go, in any case and with optional spaces, and
            // removes that line. "A\nGO\nB" gives "A\n" and "\nB"; a word go inside a line does
            // not split. Blank pieces are dropped.
            var batches = Regex.Split(text, @"^\s*go\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase)
                .Where(b => !string.IsNullOrWhiteSpace(b)).ToList();
            // With 4 batches, the second batch reports (25, 0) before it runs and (50, 100) after.
            // Batches run without a transaction, so a failing batch throws and the batches before
            // it are not rolled back here.
            for (int i = 0; i < batches.Count; i++)
            {
                progress(100.0 * i / batches.Count, 0);
                context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, batches[i]);
                progress(100.0 * (i + 1) / batches.Count, 100);
            }
        }
    }
}
