// Part of the SQL Server STAND-IN (see Program.cs): turns T-SQL expressions, queries and table
// definitions into SQLite. Only the forms this project uses are translated.
using System.Text;

namespace SqlServerStandIn;

public static class Translator
{
    private static readonly Dictionary<string, string> CatalogViews = new(StringComparer.OrdinalIgnoreCase)
    {
        ["sys.databases"] = "(SELECT value AS name, value AS NAME FROM json_each(@__databases))",
        ["INFORMATION_SCHEMA.ROUTINES"] = "(SELECT 'PROCEDURE' AS ROUTINE_TYPE, 'dbo' AS ROUTINE_SCHEMA, name AS ROUTINE_NAME FROM __procs)",
        ["INFORMATION_SCHEMA.TABLES"] = "(SELECT 'BASE TABLE' AS TABLE_TYPE, 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME FROM sqlite_master WHERE type = 'table' AND name NOT LIKE '\\_\\_%' ESCAPE '\\' AND name <> 'sqlite_sequence')",
    };

    private static readonly Dictionary<string, string> Functions = new(StringComparer.OrdinalIgnoreCase)
    {
        ["ISNULL"] = "IFNULL", ["SCOPE_IDENTITY"] = "last_insert_rowid",
    };

    private static readonly HashSet<string> DateParts = new(StringComparer.OrdinalIgnoreCase)
    {
        "DATEDIFF", "DATEADD"
    };

    /// <summary>The SQLite text of T-SQL tokens; names the variables it uses.</summary>
    public static string Translate(List<Token> tokens, ISet<string> variables = null)
    {
        var sb = new StringBuilder();
        var limits = new Dictionary<int, string>();
        int depth = 0, castDepth = -1;
        for (int i = 0; i < tokens.Count; i++)
        {
            var t = tokens[i];
            if ((t.Kind is Tok.Word or Tok.Ident) && t.Text.Equals("dbo", StringComparison.OrdinalIgnoreCase)
                && i + 1 < tokens.Count && tokens[i + 1].IsSym("."))
            {
                i++;
                continue;
            }
            if (t.Kind == Tok.Word && i + 2 < tokens.Count && tokens[i + 1].IsSym(".")
                && CatalogViews.TryGetValue(t.Text + "." + tokens[i + 2].Text, out var view))
            {
                Append(sb, view);
                variables?.Add("@__databases");
                i += 2;
                continue;
            }
            switch (t.Kind)
            {
                case Tok.Ident:
                    Append(sb, "\"" + t.Text.Replace("\"", "\"\"") + "\"");
                    continue;
                case Tok.Str:
                    Append(sb, "'" + t.Text.Replace("'", "''") + "'");
                    continue;
                case Tok.Var:
                    variables?.Add(t.Text);
                    Append(sb, t.Text);
                    continue;
                case Tok.Sym:
                    if (t.Text == "(") depth++;
                    if (t.Text == ")")
                    {
                        if (limits.Remove(depth, out var limit)) Append(sb, "LIMIT " + limit);
                        if (castDepth == depth) castDepth = -1;
                        depth--;
                    }
                    Append(sb, t.Text);
                    continue;
            }
            // words
            if (t.Is("TOP") && i > 0 && tokens[i - 1].Is("SELECT"))
            {
                var limitTokens = new List<Token>();
                if (tokens[i + 1].IsSym("("))
                {
                    int d = 0, j = i + 1;
                    for (; j < tokens.Count; j++)
                    {
                        if (tokens[j].IsSym("(")) d++;
                        if (tokens[j].IsSym(")") && --d == 0) break;
                        if (j > i + 1) limitTokens.Add(tokens[j]);
                    }
                    i = j;
                }
                else
                {
                    limitTokens.Add(tokens[++i]);
                }
                limits[depth] = Translate(limitTokens, variables);
                continue;
            }
            if (t.Is("CAST") && i + 1 < tokens.Count && tokens[i + 1].IsSym("("))
            {
                castDepth = depth + 1;
            }
            if (t.Is("AS") && castDepth == depth && i + 1 < tokens.Count)
            {
                Append(sb, "AS " + SqliteType(tokens[++i].Text));
                if (i + 1 < tokens.Count && tokens[i + 1].IsSym("("))
                    while (!tokens[i].IsSym(")")) i++;
                continue;
            }
            if (DateParts.Contains(t.Text) && i + 2 < tokens.Count && tokens[i + 1].IsSym("(") && tokens[i + 2].Kind == Tok.Word)
            {
                Append(sb, t.Text + "('" + tokens[i + 2].Text.ToLowerInvariant() + "'");
                depth++;
                i += 2;
                continue;
            }
            Append(sb, Functions.TryGetValue(t.Text, out var f) && i + 1 < tokens.Count && tokens[i + 1].IsSym("(") ? f : t.Text);
        }
        if (limits.Remove(0, out var topLimit)) Append(sb, "LIMIT " + topLimit);
        return sb.ToString();
    }

    private static void Append(StringBuilder sb, string s)
    {
        if (sb.Length > 0 && s != "," && s != ")" && s != "." && sb[^1] != '(' && sb[^1] != '.') sb.Append(' ');
        sb.Append(s);
    }

    /// <summary>
    /// Any CAST target other than bit or int becomes TEXT in this stub, unlike SQL Server, which
    /// converts to the named type such as datetime or decimal.
    /// </summary>
    private static string SqliteType(string type) => type.ToLowerInvariant() is "bit" or "int" ? "INTEGER" : "TEXT";

    /// <summary>
    /// CREATE TABLE: an IDENTITY column becomes SQLite's INTEGER PRIMARY KEY AUTOINCREMENT (and its
    /// own primary key constraint goes), (max) lengths go and text columns compare case-insensitively.
    /// </summary>
    public static string TranslateCreateTable(List<Token> tokens)
    {
        int open = tokens.FindIndex(t => t.IsSym("("));
        int close = tokens.FindLastIndex(t => t.IsSym(")"));
        var segments = TSqlParser.SplitCommas(tokens.GetRange(open + 1, close - open - 1));
        string identity = null;
        foreach (var seg in segments)
            if (seg.Any(t => t.Is("IDENTITY"))) identity = seg[0].Text;

        var parts = new List<string>();
        foreach (var seg in segments)
        {
            if (identity != null && seg[0].Text == identity)
            {
                // The whole IDENTITY column definition is replaced, so its seed and increment are
                // lost. SQLite AUTOINCREMENT starts at 1 in an empty table and steps by 1, unlike
                // SQL Server, which honours IDENTITY(seed, increment).
                parts.Add("\"" + identity + "\" INTEGER PRIMARY KEY AUTOINCREMENT");
                continue;
            }
            int pk = TSqlParser.IndexOfWord(seg, "PRIMARY");
            if (identity != null && pk >= 0 && (seg[0].Is("CONSTRAINT") || seg[0].Is("PRIMARY"))
                && seg.Count(t => t.Kind is Tok.Word or Tok.Ident) == (seg[0].Is("CONSTRAINT") ? 5 : 3)
                && seg.Any(t => t.Text == identity && t != seg[0]))
                continue;
            var outTokens = new List<Token>();
            int i = 0;
            bool column = !(seg[0].Is("CONSTRAINT") || seg[0].Is("PRIMARY") || seg[0].Is("UNIQUE") || seg[0].Is("FOREIGN") || seg[0].Is("CHECK"));
            if (column && seg.Count > 1)
            {
                outTokens.Add(seg[0]);
                outTokens.Add(seg[1]);
                i = 2;
                if (i + 2 < seg.Count && seg[i].IsSym("("))
                {
                    int closeLen = seg.FindIndex(i, x => x.IsSym(")"));
                    // Lengths other than max are kept, but SQLite does not enforce them, unlike
                    // SQL Server, which enforces the declared length.
                    if (!seg[i + 1].Is("max")) outTokens.AddRange(seg.GetRange(i, closeLen - i + 1));
                    i = closeLen + 1;
                }
                if (IsText(seg[1])) outTokens.Add(new Token(Tok.Word, "COLLATE NOCASE"));
            }
            outTokens.AddRange(seg.Skip(i));
            parts.Add(Translate(outTokens));
        }
        var head = Translate(tokens.GetRange(0, open));
        return head + " (" + string.Join(", ", parts) + ")";
    }

    private static bool IsText(Token t) => t != null && t.Kind == Tok.Word
        && t.Upper is "NVARCHAR";

    /// <summary>
    /// UPDATE alias SET ... FROM a x JOIN b alias ON ... WHERE ... becomes SQLite's
    /// UPDATE b AS alias SET ... FROM a x WHERE (on conditions) AND (where).
    /// </summary>
    public static List<Token> RewriteUpdateFrom(List<Token> t)
    {
        int from = TSqlParser.IndexOfWord(t, "FROM");
        if (from < 0) return t;
        int where = TSqlParser.IndexOfWord(t, "WHERE", from);
        var target = t[1].Text;
        var fromTokens = t.GetRange(from + 1, (where < 0 ? t.Count : where) - from - 1);

        // Items: table [AS] alias [ON cond], joined by [INNER] JOIN or commas.
        var items = new List<(List<Token> Table, string Alias, List<Token> On)>();
        var cur = new List<Token>();
        void Flush()
        {
            if (cur.Count == 0) return;
            int on = TSqlParser.IndexOfWord(cur, "ON");
            var head = on < 0 ? cur : cur.GetRange(0, on);
            var cond = on < 0 ? null : cur.GetRange(on + 1, cur.Count - on - 1);
            head = head.Where(x => !x.Is("AS")).ToList();
            string alias = head[^1].Text;
            var table = head.Count > 1 && !(head.Count == 3 && head[1].IsSym(".")) ? head.GetRange(0, head.Count - 1) : head;
            items.Add((table, alias, cond));
            cur = new List<Token>();
        }
        int depth = 0;
        foreach (var tok in fromTokens)
        {
            if (tok.IsSym("(")) depth++;
            if (tok.IsSym(")")) depth--;
            if (depth == 0 && (tok.Is("INNER") || tok.Is("JOIN") || tok.IsSym(","))) { Flush(); continue; }
            cur.Add(tok);
        }
        Flush();

        var targetItem = items.FirstOrDefault(x => x.Alias.Equals(target, StringComparison.OrdinalIgnoreCase));
        if (targetItem.Table == null) return t;
        var conditions = items.Where(x => x.On != null).Select(x => x.On).ToList();
        var rest = items.Where(x => x.Alias != targetItem.Alias).ToList();

        var result = new List<Token> { t[0] };
        result.AddRange(targetItem.Table);
        result.Add(new Token(Tok.Word, "AS"));
        result.Add(new Token(Tok.Word, target));
        // SET list: qualified column names lose their alias.
        for (int i = 2; i < from; i++)
        {
            if (i + 2 < from && t[i + 1].IsSym(".") && t[i].Text.Equals(target, StringComparison.OrdinalIgnoreCase)
                && (t[i - 1].Is("SET") || t[i - 1].IsSym(",")))
            {
                i++;
                continue;
            }
            result.Add(t[i]);
        }
        if (rest.Count > 0)
        {
            result.Add(new Token(Tok.Word, "FROM"));
            for (int k = 0; k < rest.Count; k++)
            {
                if (k > 0) result.Add(new Token(Tok.Sym, ","));
                result.AddRange(rest[k].Table);
                result.Add(new Token(Tok.Word, rest[k].Alias));
            }
        }
        var whereParts = conditions.Select(c => c).ToList();
        if (where >= 0) whereParts.Add(t.GetRange(where + 1, t.Count - where - 1));
        if (whereParts.Count > 0)
        {
            result.Add(new Token(Tok.Word, "WHERE"));
            for (int k = 0; k < whereParts.Count; k++)
            {
                if (k > 0) result.Add(new Token(Tok.Word, "AND"));
                result.Add(new Token(Tok.Sym, "("));
                result.AddRange(whereParts[k]);
                result.Add(new Token(Tok.Sym, ")"));
            }
        }
        return result;
    }
}
