// Part of the SQL Server STAND-IN (see Program.cs): runs T-SQL statements for one session.
// Control flow (IF, TRY/CATCH, RETURN, THROW, transactions, variables, procedures) is run
// here; queries and expressions are translated and run by SQLite.
using System.Globalization;
using System.Text.Json;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>Where results go: the TDS session writes them as tokens.</summary>
public interface IResultSink
{
    void ResultSet(List<(string Name, TdsType Type)> columns, List<object[]> rows);
    void Done(long? count, bool inProc, bool select = false);
    void Info(string message);
    void DatabaseChanged(string newDb, string oldDb);
}

public sealed record ProcArg(string Name, object Value, bool IsOutput, TdsType Type);

public sealed class Engine : IDisposable
{
    private sealed class ReturnSignal(object value) : Exception
    {
        public object Value { get; } = value;
    }

    private sealed class Variable
    {
        public object Value;
        public string Type;
    }

    private readonly Server _server;
    private readonly Login _login;
    private readonly IResultSink _sink;
    private Dictionary<string, Variable> _vars = new(StringComparer.OrdinalIgnoreCase);
    private SqliteConnection _cn;
    private bool _noCount;
    private int _tranCount;
    private TSqlError _caught;
    private bool _inProc;

    public string Database { get; private set; }

    public Engine(Server server, Login login, string database, IResultSink sink)
    {
        _server = server;
        _login = login;
        _sink = sink;
        SwitchDatabase(database);
    }

    public void Dispose() => _cn?.Dispose();

    /// <summary>RESETCONNECTION: back to the login's database and default options.</summary>
    public void Reset(string database)
    {
        if (_tranCount > 0) Raw("ROLLBACK");
        _tranCount = 0;
        _noCount = false;
        _vars.Clear();
        if (!database.Equals(Database, StringComparison.OrdinalIgnoreCase)) SwitchDatabase(database);
    }

    private void SwitchDatabase(string database)
    {
        if (!_server.Exists(database))
            throw new TSqlError(911, $"Database '{database}' does not exist. Make sure that the name is entered correctly.");
        if (!_server.HasAccess(database, _login))
            throw new TSqlError(916, $"The server principal \"{_login.Name}\" is not able to access the database \"{database}\" under the current security context.", 14);
        _cn?.Dispose();
        _cn = _server.Open(database);
        Database = Server.SystemDatabases.Contains(database, StringComparer.OrdinalIgnoreCase) ? database.ToLowerInvariant() : database;
        RegisterFunctions();
    }

    private void RegisterFunctions()
    {
        // Only ProductVersion gives a value in this stub. Any other property name, including ones
        // valid in SQL Server such as Edition, gives null.
        _cn.CreateFunction("serverproperty", (string p) => p.Equals("ProductVersion", StringComparison.OrdinalIgnoreCase) ? Server.ProductVersion : null);
        _cn.CreateFunction("has_dbaccess", (string db) => _server.Exists(db) ? (_server.HasAccess(db, _login) ? 1L : 0L) : (long?)null);
        // Only sysadmin is checked here: any other server role gives 0, where SQL Server checks
        // the login's actual membership.
        _cn.CreateFunction("is_srvrolemember", (string role) => role.Equals("sysadmin", StringComparison.OrdinalIgnoreCase) && _login.Sysadmin ? 1L : 0L);
        _cn.CreateFunction("is_member", (string role) => _server.IsMember(_cn, _login, role) ? 1L : 0L);
        _cn.CreateFunction("is_rolemember", (string role, string member) =>
            Server.Scalar(_cn, "SELECT 1 FROM __role_members WHERE role = @r AND member = @m", ("@r", role), ("@m", member)) != null ? 1L : 0L);
        // Gives only 1 or 0. SQL Server's XACT_STATE also returns -1 for an uncommittable
        // transaction, which this stub never reports.
        _cn.CreateFunction("xact_state", () => _tranCount > 0 ? 1L : 0L);
        _cn.CreateFunction("getutcdate", () => Values.FormatDateTime(DateTime.UtcNow), false);
        _cn.CreateFunction("datediff", (string part, object a, object b) =>
            a == null || b == null ? (long?)null : DateDiff(part, Values.ParseDateTime(a), Values.ParseDateTime(b)));
        _cn.CreateFunction("dateadd", (string part, long n, object d) => d == null ? null : Values.FormatDateTime(DateAdd(part, n, Values.ParseDateTime(d))));
        // Only types P and U are looked up, so views, functions and other types give null. Only
        // the last part of the name is used, so a schema prefix makes no difference here.
        _cn.CreateFunction("object_id", (string name, string type) => ObjectId(name, type));
    }

    /// <summary>
    /// Only the second datepart is accepted. Every other part, including minute, hour and day,
    /// which SQL Server's DATEDIFF supports, raises error 155.
    /// </summary>
    private static long DateDiff(string part, DateTime a, DateTime b) => part switch
    {
        "second" => (long)Math.Floor((b - a).TotalSeconds) + (b.Millisecond < a.Millisecond && b > a ? 1 : 0),
        _ => throw new TSqlError(155, $"'{part}' is not a recognized datediff option.")
    };

    /// <summary>
    /// Only minute is accepted here; SQL Server's DATEADD also takes second, hour, day and the
    /// other dateparts.
    /// </summary>
    private static DateTime DateAdd(string part, long n, DateTime d) => part switch
    {
        "minute" => d.AddMinutes(n),
        _ => throw new TSqlError(155, $"'{part}' is not a recognized dateadd option.")
    };

    private long? ObjectId(string name, string type)
    {
        var parts = name.Split('.').Select(p => p.Trim('[', ']')).ToArray();
        var obj = parts[^1];
        if (type.Trim().Equals("P", StringComparison.OrdinalIgnoreCase))
            if (Server.Scalar(_cn, "SELECT rowid FROM __procs WHERE name = @n", ("@n", obj)) is long p) return 1_000_000 + p;
        if (type.Trim().Equals("U", StringComparison.OrdinalIgnoreCase))
            if (Server.Scalar(_cn, "SELECT rowid FROM sqlite_master WHERE type = 'table' AND name = @n COLLATE NOCASE", ("@n", obj)) is long t) return t;
        return null;
    }

    // ---------------------------------------------------------------- batches and procedures

    /// <summary>Runs a batch; an error that no CATCH takes ends the batch and rolls back an open transaction.</summary>
    public void ExecuteBatch(string sql) => AbortTransactionOnError(() =>
    {
        try
        {
            var tokens = TSqlParser.Tokenize(sql);
            if (tokens.Count >= 2 && tokens[0].Is("CREATE") && tokens[1].Is("PROCEDURE"))
            {
                StoreProcedure(tokens, sql);
                _sink.Done(null, false);
                return 0;
            }
            foreach (var stmt in TSqlParser.Parse(tokens))
                Exec(stmt);
        }
        catch (ReturnSignal)
        {
        }
        return 0;
    });

    private T AbortTransactionOnError<T>(Func<T> body)
    {
        try
        {
            return body();
        }
        catch (SqliteException e)
        {
            AbortTransaction();
            throw TSqlError.From(e);
        }
        catch (TSqlError)
        {
            AbortTransaction();
            throw;
        }
    }

    private void AbortTransaction()
    {
        if (_tranCount > 0)
        {
            try { Raw("ROLLBACK"); } catch (SqliteException) { }
            _tranCount = 0;
        }
    }

    /// <summary>Variables and SET options made inside a procedure or sp_executesql end with it.</summary>
    private T ProcScope<T>(Func<T> body)
    {
        var savedVars = _vars;
        bool savedInProc = _inProc, savedNoCount = _noCount;
        _vars = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
        _inProc = true;
        try
        {
            return body();
        }
        finally
        {
            _vars = savedVars;
            _inProc = savedInProc;
            _noCount = savedNoCount;
        }
    }

    /// <summary>Runs a stored procedure (or sp_executesql); returns its return status and sets output values.</summary>
    public int ExecuteProcedure(string name, List<ProcArg> args, Dictionary<string, object> outputs) => AbortTransactionOnError(() => ProcScope(() =>
    {
        if (!name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            return CallStored(name, args, outputs);
        // The parameter declaration string in the second argument is skipped, so these variables
        // get no type. Values are therefore not converted to the declared types, as SQL Server
        // would convert them.
        foreach (var a in args.Skip(2))
            _vars[a.Name] = new Variable { Value = a.Value };
        ExecuteBatch(args[0].Value?.ToString() ?? "");
        foreach (var a in args.Skip(2).Where(a => a.IsOutput))
            outputs[a.Name] = _vars[a.Name].Value;
        return 0;
    }));

    private sealed record ProcParam(string Name, string Type, List<Token> Default, bool IsOutput);
    private sealed record ProcDef(string Name, List<ProcParam> Params, List<Stmt> Body);
    private static readonly Dictionary<string, ProcDef> ProcCache = new();

    private ProcDef LoadProc(string name)
    {
        var text = (string)Server.Scalar(_cn, "SELECT definition FROM __procs WHERE name = @n", ("@n", name))
            ?? throw new TSqlError(2812, $"Could not find stored procedure '{name}'.");
        lock (ProcCache)
        {
            if (ProcCache.TryGetValue(text, out var cached)) return cached;
        }
        var t = TSqlParser.Tokenize(text);
        int i = 2;
        var procName = TSqlParser.ReadName(t, ref i);
        int asIdx = TSqlParser.IndexOfWord(t, "AS", i);
        var header = t.GetRange(i, asIdx - i);
        if (header.Count > 0 && header[0].IsSym("(") && header[^1].IsSym(")")) header = header.GetRange(1, header.Count - 2);
        var ps = new List<ProcParam>();
        if (header.Count > 0)
        {
            foreach (var part in TSqlParser.SplitCommas(header))
            {
                int eq = part.FindIndex(x => x.IsSym("="));
                bool output = part.Any(x => x.Is("OUTPUT") || x.Is("OUT"));
                var typeEnd = eq >= 0 ? eq : part.FindIndex(x => x.Is("OUTPUT") || x.Is("OUT"));
                if (typeEnd < 0) typeEnd = part.Count;
                var def = eq < 0 ? null : part.GetRange(eq + 1, part.Count - eq - 1).Where(x => !x.Is("OUTPUT") && !x.Is("OUT")).ToList();
                ps.Add(new ProcParam(part[0].Text, string.Join(" ", part.GetRange(1, typeEnd - 1)), def, output));
            }
        }
        var proc = new ProcDef(procName, ps, TSqlParser.Parse(t.GetRange(asIdx + 1, t.Count - asIdx - 1)));
        lock (ProcCache) ProcCache[text] = proc;
        return proc;
    }

    private int CallStored(string name, List<ProcArg> args, Dictionary<string, object> outputs)
    {
        var proc = LoadProc(name);
        for (int k = 0; k < proc.Params.Count; k++)
        {
            var p = proc.Params[k];
            var arg = args.FirstOrDefault(a => a.Name != null && a.Name.Equals(p.Name, StringComparison.OrdinalIgnoreCase))
                ?? (k < args.Count && args[k].Name == null ? args[k] : null);
            object value;
            if (arg != null) value = arg.Value;
            else if (p.Default != null) value = EvalScalar(p.Default);
            else throw new TSqlError(201, $"Procedure or function '{proc.Name}' expects parameter '{p.Name}', which was not supplied.");
            _vars[p.Name] = new Variable { Value = Coerce(value, p.Type), Type = p.Type };
        }
        foreach (var a in args.Where(a => a.Name != null && !proc.Params.Any(p => p.Name.Equals(a.Name, StringComparison.OrdinalIgnoreCase))))
            throw new TSqlError(8145, $"{a.Name} is not a parameter for procedure {proc.Name}.");

        object ret = 0L;
        try
        {
            foreach (var stmt in proc.Body) Exec(stmt);
        }
        catch (ReturnSignal r)
        {
            ret = r.Value ?? 0L;
        }
        // Output parameters are written whether or not the caller marked the argument as output.
        // SQL Server returns values only for arguments passed as OUTPUT.
        foreach (var p in proc.Params.Where(p => p.IsOutput))
            outputs[p.Name] = _vars[p.Name].Value;
        return (int)Values.ToLong(ret);
    }

    private void StoreProcedure(List<Token> tokens, string sql)
    {
        int i = 2;
        var name = TSqlParser.ReadName(tokens, ref i);
        if (Server.Scalar(_cn, "SELECT 1 FROM __procs WHERE name = @n", ("@n", name)) != null)
            throw new TSqlError(2714, $"There is already an object named '{name}' in the database.");
        Server.Exec(_cn, "INSERT INTO __procs (name, definition) VALUES (@n, @d)", ("@n", name), ("@d", sql));
    }

    // ---------------------------------------------------------------- statements

    private void Exec(Stmt stmt)
    {
        switch (stmt)
        {
            case BlockStmt b:
                foreach (var s in b.Body) Exec(s);
                break;
            case IfStmt f:
                if (EvalBool(f.Condition)) Exec(f.Then);
                else if (f.Else != null) Exec(f.Else);
                break;
            case TryCatchStmt tc:
                try
                {
                    foreach (var s in tc.Try) Exec(s);
                }
                catch (Exception e) when (e is TSqlError or SqliteException)
                {
                    var saved = _caught;
                    _caught = e as TSqlError ?? TSqlError.From((SqliteException)e);
                    try
                    {
                        foreach (var s in tc.Catch) Exec(s);
                    }
                    finally
                    {
                        _caught = saved;
                    }
                }
                break;
            case SimpleStmt s:
                try
                {
                    ExecSimple(s.Tokens);
                }
                catch (SqliteException e)
                {
                    throw TSqlError.From(e);
                }
                break;
        }
    }

    private void ExecSimple(List<Token> t)
    {
        string head = t[0].Upper;
        switch (head)
        {
            case "SET":
                if (t[1].Kind == Tok.Var)
                {
                    var v = Var(t[1].Text);
                    v.Value = Coerce(EvalScalar(t.GetRange(3, t.Count - 3)), v.Type);
                }
                else if (t[1].Is("NOCOUNT"))
                {
                    _noCount = t[2].Is("ON");
                }
                // Any SET option other than NOCOUNT, such as XACT_ABORT or ANSI_NULLS, is accepted
                // and ignored, unlike SQL Server, which applies it.
                return;
            case "DECLARE":
                foreach (var part in TSqlParser.SplitCommas(t.GetRange(1, t.Count - 1)))
                {
                    int eq = part.FindIndex(x => x.IsSym("="));
                    var type = string.Join(" ", part.GetRange(1, (eq < 0 ? part.Count : eq) - 1));
                    var value = eq < 0 ? null : EvalScalar(part.GetRange(eq + 1, part.Count - eq - 1));
                    _vars[part[0].Text] = new Variable { Value = Coerce(value, type), Type = type };
                }
                return;
            case "SELECT":
                if (t.Count > 2 && t[1].Kind == Tok.Var && t[2].IsSym("=")) SelectAssign(t);
                else Query(t);
                return;
            case "INSERT":
            case "DELETE":
                NonQuery(t);
                return;
            case "UPDATE":
                NonQuery(Translator.RewriteUpdateFrom(t));
                return;
            case "BEGIN":
                // IMMEDIATE takes the write lock at once, so concurrent sessions queue here
                // instead of failing on a stale snapshot later.
                if (_tranCount++ == 0) Raw("BEGIN IMMEDIATE");
                return;
            case "COMMIT":
                if (_tranCount == 0) throw new TSqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                if (--_tranCount == 0) Raw("COMMIT");
                return;
            case "ROLLBACK":
                if (_tranCount == 0) throw new TSqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                _tranCount = 0;
                Raw("ROLLBACK");
                return;
            case "RETURN":
                throw new ReturnSignal(t.Count > 1 ? EvalScalar(t.GetRange(1, t.Count - 1)) : 0L);
            case "THROW":
                // Arguments after THROW are ignored. THROW 50000, 'text', 1 rethrows the caught
                // error or raises 10704, where SQL Server raises the given error number and
                // message.
                throw _caught ?? new TSqlError(10704, "To rethrow an error, a THROW statement must be used inside a CATCH block.");
            case "USE":
            {
                var old = Database;
                SwitchDatabase(t[1].Text);
                _sink.DatabaseChanged(Database, old);
                return;
            }
            case "GRANT":
                // GRANT records no permission in this stub; it only reports completion.
                _sink.Done(null, _inProc);
                return;
            case "CREATE":
            case "ALTER":
            case "DROP":
                Ddl(t);
                _sink.Done(null, _inProc);
                return;
            case "BACKUP":
                Backup(t);
                return;
        }
        throw new TSqlError(156, $"Incorrect syntax near the keyword '{t[0].Text}' (not supported by the SQL Server stand-in).", 15);
    }

    private void Raw(string sql) => Server.Exec(_cn, sql);

    private Variable Var(string name) => _vars.TryGetValue(name, out var v) ? v
        : throw new TSqlError(137, $"Must declare the scalar variable \"{name}\".", 15);

    private static object Coerce(object value, string type)
    {
        if (value == null || type == null) return value;
        var ty = type.ToLowerInvariant();
        if (ty.StartsWith("bit")) return Values.ToLong(value) != 0 ? 1L : 0L;
        // No range check is made: a tinyint variable holds any 64-bit value, where SQL Server
        // raises an arithmetic overflow above 255.
        if (ty.StartsWith("int") || ty.StartsWith("bigint") || ty.StartsWith("smallint") || ty.StartsWith("tinyint")) return Values.ToLong(value);
        // Decimal and numeric values become doubles, losing the exact precision and scale SQL
        // Server keeps.
        if (ty.StartsWith("float") || ty.StartsWith("real") || ty.StartsWith("decimal") || ty.StartsWith("numeric")) return Values.ToDouble(value);
        // Character values are not cut to their declared length. A varchar(3) variable set to
        // 'abcdef' keeps all six characters, where SQL Server keeps 'abc'.
        if (ty.Contains("char")) return Values.ToText(value);
        return value;
    }

    private SqliteCommand Command(List<Token> tokens, string prefix = "", string suffix = "")
    {
        var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var cmd = _cn.CreateCommand();
        cmd.CommandText = prefix + Translator.Translate(tokens, used) + suffix;
        foreach (var name in used)
        {
            object value = name.ToLowerInvariant() switch
            {
                "@__databases" => JsonSerializer.Serialize(_server.DatabaseNames()),
                _ => Var(name).Value
            };
            cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
        }
        return cmd;
    }

    private object EvalScalar(List<Token> tokens)
    {
        using var cmd = Command(tokens, "SELECT ");
        return Values.Normalize(cmd.ExecuteScalar());
    }

    private bool EvalBool(List<Token> tokens)
    {
        using var cmd = Command(tokens, "SELECT CASE WHEN ", " THEN 1 ELSE 0 END");
        return Values.ToLong(cmd.ExecuteScalar()) == 1;
    }

    private void NonQuery(List<Token> tokens)
    {
        using var cmd = Command(tokens);
        long count = cmd.ExecuteNonQuery();
        _sink.Done(_noCount ? null : count, _inProc);
    }

    private void SelectAssign(List<Token> t)
    {
        int end = new[] { "FROM", "WHERE", "ORDER", "GROUP" }.Select(w => TSqlParser.IndexOfWord(t, w)).Where(x => x > 0).DefaultIfEmpty(t.Count).Min();
        var items = TSqlParser.SplitCommas(t.GetRange(1, end - 1));
        var query = new List<Token> { t[0] };
        for (int k = 0; k < items.Count; k++)
        {
            if (k > 0) query.Add(new Token(Tok.Sym, ","));
            query.AddRange(items[k].Skip(2));
        }
        query.AddRange(t.Skip(end));
        using var cmd = Command(query);
        using var r = cmd.ExecuteReader();
        while (r.Read())
        {
            for (int k = 0; k < items.Count; k++)
            {
                var v = Var(items[k][0].Text);
                v.Value = Coerce(Values.Normalize(r.GetValue(k)), v.Type);
            }
        }
    }

    private void Query(List<Token> t)
    {
        using var cmd = Command(t);
        using var r = cmd.ExecuteReader();
        var rows = new List<object[]>();
        var declared = new string[r.FieldCount];
        while (r.Read())
        {
            if (rows.Count == 0)
                for (int k = 0; k < r.FieldCount; k++) declared[k] = r.GetDataTypeName(k);
            var row = new object[r.FieldCount];
            for (int k = 0; k < row.Length; k++) row[k] = Values.Normalize(r.GetValue(k));
            rows.Add(row);
        }
        var columns = new List<(string, TdsType)>();
        for (int k = 0; k < r.FieldCount; k++)
            columns.Add((r.GetName(k), ColumnType(declared[k], rows.Select(x => x[k]).Where(x => x != null).ToList())));
        _sink.ResultSet(columns, rows);
        _sink.Done(_noCount ? null : rows.Count, _inProc, select: true);
    }

    /// <summary>The SQL Server type of a result column: the declared type where SQLite knows it, else what the values are.</summary>
    private static TdsType ColumnType(string declared, List<object> values)
    {
        var d = (declared ?? "").ToLowerInvariant();
        bool storageName = declared is null or "INTEGER" or "REAL" or "TEXT" or "BLOB";
        if (!storageName)
        {
            if (d.StartsWith("bit")) return TdsType.Bool;
            if (d.StartsWith("tinyint")) return TdsType.Int(1);
            if (d.StartsWith("smallint")) return TdsType.Int(2);
            if (d.StartsWith("bigint")) return TdsType.Int(8);
            if (d.StartsWith("int")) return TdsType.Int(4);
            if (d.StartsWith("float")) return TdsType.Float;
            if (d.StartsWith("date")) return TdsType.DateTime2;
            if (d.StartsWith("uniqueidentifier")) return TdsType.UniqueIdentifier;
        }
        if (values.Count == 0) return TdsType.Text;
        if (values.All(v => v is long)) return values.All(v => (long)v is >= int.MinValue and <= int.MaxValue) ? TdsType.Int(4) : TdsType.Int(8);
        if (values.All(v => v is long or double)) return TdsType.Float;
        if (values.All(v => v is string s && Values.LooksLikeDateTime(s))) return TdsType.DateTime2;
        return TdsType.Text;
    }

    private void AddRoleMember(string role, string member)
    {
        if (Server.Scalar(_cn, "SELECT 1 FROM __roles WHERE name = @r", ("@r", role)) == null && !role.StartsWith("db_", StringComparison.OrdinalIgnoreCase))
            throw new TSqlError(15151, $"Cannot alter the role '{role}', because it does not exist or you do not have permission.");
        Server.Exec(_cn, "INSERT OR IGNORE INTO __role_members (role, member) VALUES (@r, @m)", ("@r", role), ("@m", member));
    }

    private void RequireSysadmin()
    {
        if (!_login.Sysadmin) throw new TSqlError(262, "Permission denied in database.", 14);
    }

    private void Ddl(List<Token> t)
    {
        string what = t[1].Upper;
        string verb = t[0].Upper;
        switch (verb, what)
        {
            case ("CREATE", "TABLE"):
                Raw(Translator.TranslateCreateTable(t));
                return;
            case ("DROP", "INDEX"):
                Raw("DROP INDEX \"" + t[2].Text + "\"");
                return;
            case ("CREATE", "INDEX"):
                Raw(Translator.Translate(t));
                return;
            case ("CREATE", "ROLE"):
                Server.Exec(_cn, "INSERT INTO __roles (name) VALUES (@n)", ("@n", t[2].Text));
                return;
            case ("ALTER", "ROLE"):
                // The sixth token is taken as the member whatever the action word. ALTER ROLE r
                // DROP MEMBER m therefore adds m instead of removing it, as SQL Server would.
                AddRoleMember(t[2].Text, t[5].Text);
                return;
            case ("CREATE", "LOGIN"):
            {
                RequireSysadmin();
                int pwd = t.FindIndex(x => x.Is("PASSWORD"));
                if (_server.FindLogin(t[2].Text) != null)
                    throw new TSqlError(15025, $"The server principal '{t[2].Text}' already exists.");
                _server.SetLogin(t[2].Text, t[pwd + 2].Text, false);
                return;
            }
            case ("CREATE", "USER"):
            {
                int loginIdx = t.FindIndex(x => x.Is("LOGIN"));
                var loginName = loginIdx > 0 ? t[loginIdx + 1].Text : t[2].Text;
                if (_server.FindLogin(loginName) == null)
                    throw new TSqlError(15007, $"'{loginName}' is not a valid login or you do not have permission.");
                Server.Exec(_cn, "INSERT INTO __users (name, login) VALUES (@n, @l)", ("@n", t[2].Text), ("@l", loginName));
                return;
            }
            case ("CREATE", "DATABASE"):
                RequireSysadmin();
                if (_tranCount > 0) throw new TSqlError(226, "CREATE DATABASE statement not allowed within multi-statement transaction.");
                _server.CreateDatabase(t[2].Text);
                return;
        }
        throw new TSqlError(156, $"Incorrect syntax near '{t[1].Text}' (not supported by the SQL Server stand-in).", 15);
    }

    /// <summary>BACKUP DATABASE [x] TO DISK = 'file': a copy of the database file, with progress messages.</summary>
    private void Backup(List<Token> t)
    {
        RequireSysadmin();
        var db = t[2].Text;
        int disk = t.FindIndex(x => x.Is("DISK"));
        var file = t[disk + 2].Kind == Tok.Var ? Var(t[disk + 2].Text).Value?.ToString() : t[disk + 2].Text;
        if (!_server.Exists(db)) throw new TSqlError(911, $"Database '{db}' does not exist.");
        if (File.Exists(file)) File.Delete(file);
        using (var source = _server.Open(db))
            Server.Exec(source, "VACUUM INTO @f", ("@f", file));
        foreach (var pct in new[] { 10, 20, 30, 40, 50, 60, 70, 80, 90, 100 })
            _sink.Info($"{pct} percent processed.");
        _sink.Info($"BACKUP DATABASE successfully processed {new FileInfo(file).Length / 8192} pages.");
        _sink.Done(null, _inProc);
    }
}
