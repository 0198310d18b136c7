// Part of the SQL Server STAND-IN (see Program.cs): the server's catalog. Each database is a SQLite
// file <data>/<name>.db holding the database's tables plus the stand-in's own tables __procs
// (procedure texts), __roles, __users and __role_members. Logins live in master.db (__logins).
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public sealed class TSqlError : Exception
{
    public int Number { get; }
    public byte Severity { get; }

    public TSqlError(int number, string message, byte severity = 16) : base(message)
    {
        Number = number;
        Severity = severity;
    }

    /// <summary>SQLite's errors as SQL Server numbers them.</summary>
    public static TSqlError From(SqliteException e)
    {
        string m = e.Message;
        if (m.Contains("UNIQUE constraint failed"))
            return new TSqlError(2627, "Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key. " + m, 14);
        if (m.Contains("NOT NULL constraint failed")) return new TSqlError(515, "Cannot insert the value NULL into column. " + m);
        if (m.Contains("FOREIGN KEY constraint failed")) return new TSqlError(547, "The statement conflicted with the FOREIGN KEY constraint. " + m);
        if (m.Contains("no such table")) return new TSqlError(208, "Invalid object name. " + m);
        if (m.Contains("no such column")) return new TSqlError(207, "Invalid column name. " + m);
        if (m.Contains("already exists")) return new TSqlError(2714, "There is already an object with that name in the database. " + m);
        // Any SQLite error not matched above comes back as number 50000 with SQLite's own text,
        // where SQL Server would raise its specific error number.
        return new TSqlError(50000, m);
    }
}

public sealed record Login(string Name, string Password, bool Sysadmin);

public sealed class Server
{
    public static readonly string[] SystemDatabases = { "master", "tempdb", "model", "msdb" };
    /// <summary>
    /// A fixed version string is reported whatever the host, where SQL Server reports the build
    /// that is actually installed.
    /// </summary>
    public const string ProductVersion = "16.0.1000.6";

    private readonly object _sync = new();
    public string DataDir { get; }

    public Server(string dataDir)
    {
        DataDir = dataDir;
        Directory.CreateDirectory(dataDir);
        using var master = Open("master");
        Exec(master, "CREATE TABLE IF NOT EXISTS __logins (name TEXT PRIMARY KEY COLLATE NOCASE, password TEXT, sysadmin INTEGER)");
    }

    public string DbPath(string name) => Path.Combine(DataDir, name.ToLowerInvariant() + ".db");

    public bool Exists(string name) => SystemDatabases.Contains(name, StringComparer.OrdinalIgnoreCase) || File.Exists(DbPath(name));

    public List<string> DatabaseNames() => SystemDatabases
        .Concat(Directory.GetFiles(DataDir, "*.db").Select(Path.GetFileNameWithoutExtension)
            .Where(n => !SystemDatabases.Contains(n, StringComparer.OrdinalIgnoreCase)))
        .ToList();

    /// <summary>Opens a database file, creating the stand-in's own tables on first use.</summary>
    public SqliteConnection Open(string name)
    {
        // tempdb, model and msdb all open master.db here, so they share one file and its tables,
        // unlike SQL Server, where each system database is separate.
        var file = SystemDatabases.Contains(name, StringComparer.OrdinalIgnoreCase) ? DbPath("master") : DbPath(name);
        var cn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, DefaultTimeout = 30, Pooling = false }.ToString());
        cn.Open();
        Exec(cn, "PRAGMA journal_mode=WAL; PRAGMA foreign_keys=ON;");
        Exec(cn, "CREATE TABLE IF NOT EXISTS __procs (name TEXT PRIMARY KEY COLLATE NOCASE, definition TEXT);" +
            "CREATE TABLE IF NOT EXISTS __roles (name TEXT PRIMARY KEY COLLATE NOCASE);" +
            "CREATE TABLE IF NOT EXISTS __users (name TEXT PRIMARY KEY COLLATE NOCASE, login TEXT COLLATE NOCASE);" +
            "CREATE TABLE IF NOT EXISTS __role_members (role TEXT COLLATE NOCASE, member TEXT COLLATE NOCASE, PRIMARY KEY (role, member));");
        return cn;
    }

    public void CreateDatabase(string name)
    {
        lock (_sync)
        {
            if (Exists(name))
                throw new TSqlError(1801, $"Database '{name}' already exists. Choose a different database name.");
            using var cn = Open(name);
        }
    }

    public static void Exec(SqliteConnection cn, string sql, params (string, object)[] args)
    {
        using var cmd = cn.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (n, v) in args) cmd.Parameters.AddWithValue(n, v ?? DBNull.Value);
        cmd.ExecuteNonQuery();
    }

    public static object Scalar(SqliteConnection cn, string sql, params (string, object)[] args)
    {
        using var cmd = cn.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (n, v) in args) cmd.Parameters.AddWithValue(n, v ?? DBNull.Value);
        var r = cmd.ExecuteScalar();
        return r is DBNull ? null : r;
    }

    public Login FindLogin(string name)
    {
        using var master = Open("master");
        using var cmd = master.CreateCommand();
        cmd.CommandText = "SELECT name, password, sysadmin FROM __logins WHERE name = @n";
        cmd.Parameters.AddWithValue("@n", name);
        using var r = cmd.ExecuteReader();
        return r.Read() ? new Login(r.GetString(0), r.GetString(1), r.GetInt64(2) != 0) : null;
    }

    public void SetLogin(string name, string password, bool sysadmin)
    {
        using var master = Open("master");
        Exec(master, "INSERT INTO __logins (name, password, sysadmin) VALUES (@n, @p, @s) ON CONFLICT (name) DO UPDATE SET password = @p, sysadmin = @s",
            ("@n", name), ("@p", password), ("@s", sysadmin ? 1 : 0));
    }

    /// <summary>The database user of a login; sysadmins are dbo everywhere.</summary>
    public string UserOf(SqliteConnection db, Login login) => login.Sysadmin ? "dbo"
        : (string)Scalar(db, "SELECT name FROM __users WHERE login = @l", ("@l", login.Name));

    public bool HasAccess(string database, Login login)
    {
        if (!Exists(database)) return false;
        if (login.Sysadmin || SystemDatabases.Contains(database, StringComparer.OrdinalIgnoreCase)) return true;
        using var db = Open(database);
        return UserOf(db, login) != null;
    }

    public bool IsMember(SqliteConnection db, Login login, string role)
    {
        if (role.Equals("public", StringComparison.OrdinalIgnoreCase)) return true;
        if (login.Sysadmin) return role.Equals("db_owner", StringComparison.OrdinalIgnoreCase);
        var user = UserOf(db, login);
        return user != null && Scalar(db, "SELECT 1 FROM __role_members WHERE role = @r AND member = @m", ("@r", role), ("@m", user)) != null;
    }

    /// <summary>Creates the login, its user in the database and its role memberships, as the setup's templates do.</summary>
    public void GrantLogin(string database, string login, IEnumerable<string> roles)
    {
        using var db = Open(database);
        Exec(db, "INSERT OR IGNORE INTO __users (name, login) VALUES (@n, @n)", ("@n", login));
        foreach (var role in roles)
            Exec(db, "INSERT OR IGNORE INTO __role_members (role, member) VALUES (@r, @m)", ("@r", role), ("@m", login));
    }
}
