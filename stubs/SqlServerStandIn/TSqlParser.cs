// Part of the SQL Server STAND-IN (see Program.cs): splits T-SQL into tokens and statements.
// It knows the statement forms this project sends and its database script holds, no more.
using System.Text;

namespace SqlServerStandIn;

public enum Tok { Word, Ident, Str, Num, Var, Sym }

public sealed record Token(Tok Kind, string Text)
{
    public bool Is(string word) => Kind == Tok.Word && Text.Equals(word, StringComparison.OrdinalIgnoreCase);
    public bool IsSym(string s) => Kind == Tok.Sym && Text == s;
    public string Upper => Text.ToUpperInvariant();
    public override string ToString() => Text;
}

public abstract record Stmt;
public sealed record SimpleStmt(List<Token> Tokens) : Stmt;
public sealed record BlockStmt(List<Stmt> Body) : Stmt;
public sealed record IfStmt(List<Token> Condition, Stmt Then, Stmt Else) : Stmt;
public sealed record TryCatchStmt(List<Stmt> Try, List<Stmt> Catch) : Stmt;

public static class TSqlParser
{
    public static List<Token> Tokenize(string sql)
    {
        var list = new List<Token>();
        int i = 0;
        while (i < sql.Length)
        {
            char c = sql[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
            {
                while (i < sql.Length && sql[i] != '\n') i++;
                continue;
            }
            if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
            {
                int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = end < 0 ? sql.Length : end + 2;
                continue;
            }
            if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\''))
            {
                if (c != '\'') i++;
                var sb = new StringBuilder();
                i++;
                while (true)
                {
                    if (i >= sql.Length) throw new TSqlError(105, "Unclosed quotation mark after the character string.");
                    if (sql[i] == '\'')
                    {
                        if (i + 1 < sql.Length && sql[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                        i++;
                        break;
                    }
                    sb.Append(sql[i++]);
                }
                list.Add(new Token(Tok.Str, sb.ToString()));
                continue;
            }
            // Double quotes always delimit an identifier here, as with QUOTED_IDENTIFIER ON; the
            // OFF setting, under which SQL Server reads them as strings, is not honoured.
            if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                var sb = new StringBuilder();
                i++;
                while (i < sql.Length)
                {
                    if (sql[i] == close)
                    {
                        if (i + 1 < sql.Length && sql[i + 1] == close) { sb.Append(close); i += 2; continue; }
                        break;
                    }
                    sb.Append(sql[i++]);
                }
                // An identifier with no closing delimiter takes the rest of the batch and no error
                // is raised, where SQL Server rejects the batch.
                i++;
                list.Add(new Token(Tok.Ident, sb.ToString()));
                continue;
            }
            if (c == '@')
            {
                int start = i++;
                while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#')) i++;
                list.Add(new Token(Tok.Var, sql.Substring(start, i - start)));
                continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < sql.Length && char.IsDigit(sql[i + 1])))
            {
                int start = i;
                while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.' || sql[i] == 'e' || sql[i] == 'E'
                    || ((sql[i] == '-' || sql[i] == '+') && (sql[i - 1] == 'e' || sql[i - 1] == 'E')))) i++;
                list.Add(new Token(Tok.Num, sql.Substring(start, i - start)));
                continue;
            }
            if (char.IsLetter(c) || c == '_' || c == '#')
            {
                int start = i;
                while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '#' || sql[i] == '$')) i++;
                list.Add(new Token(Tok.Word, sql.Substring(start, i - start)));
                continue;
            }
            string two = i + 1 < sql.Length ? sql.Substring(i, 2) : null;
            if (two is "<>" or "<=" or ">=" or "!=" or "||" or "+=" or "-=")
            {
                list.Add(new Token(Tok.Sym, two));
                i += 2;
                continue;
            }
            list.Add(new Token(Tok.Sym, c.ToString()));
            i++;
        }
        return list;
    }

    /// <summary>
    /// Only these words start a new statement when no semicolon comes first; a statement beginning
    /// with any other word, such as EXEC or WHILE, runs on into the statement before it, whereas
    /// SQL Server needs no semicolon there.
    /// </summary>
    private static readonly HashSet<string> Starters = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "INSERT", "UPDATE", "DELETE", "SET", "DECLARE", "IF", "ELSE", "BEGIN", "END", "COMMIT", "ROLLBACK", "RETURN",
        "THROW", "USE", "CREATE", "ALTER", "DROP", "GRANT", "BACKUP"
    };

    public static List<Stmt> Parse(List<Token> tokens)
    {
        int i = 0;
        var list = new List<Stmt>();
        while (true)
        {
            SkipSemicolons(tokens, ref i);
            if (i >= tokens.Count) return list;
            list.Add(ParseStatement(tokens, ref i));
        }
    }

    private static void SkipSemicolons(List<Token> t, ref int i)
    {
        while (i < t.Count && t[i].IsSym(";")) i++;
    }

    private static Stmt ParseStatement(List<Token> t, ref int i)
    {
        SkipSemicolons(t, ref i);
        if (i >= t.Count) throw new TSqlError(102, "Incorrect syntax near the end of the batch.");
        var first = t[i];
        if (first.Is("IF"))
        {
            i++;
            var cond = Collect(t, ref i, condition: true);
            var then = ParseStatement(t, ref i);
            int save = i;
            SkipSemicolons(t, ref i);
            if (i < t.Count && t[i].Is("ELSE"))
            {
                i++;
                return new IfStmt(cond, then, ParseStatement(t, ref i));
            }
            i = save;
            return new IfStmt(cond, then, null);
        }
        if (first.Is("BEGIN"))
        {
            var next = i + 1 < t.Count ? t[i + 1] : null;
            if (next != null && (next.Is("TRAN") || next.Is("TRANSACTION")))
                return new SimpleStmt(Collect(t, ref i, condition: false));
            if (next != null && next.Is("TRY"))
            {
                i += 2;
                var tryBody = ParseUntilEnd(t, ref i, "TRY");
                if (!(i + 1 < t.Count && t[i].Is("BEGIN") && t[i + 1].Is("CATCH")))
                    throw new TSqlError(102, "BEGIN CATCH expected after END TRY.");
                i += 2;
                return new TryCatchStmt(tryBody, ParseUntilEnd(t, ref i, "CATCH"));
            }
            i++;
            return new BlockStmt(ParseUntilEnd(t, ref i, null));
        }
        return new SimpleStmt(Collect(t, ref i, condition: false));
    }

    private static List<Stmt> ParseUntilEnd(List<Token> t, ref int i, string kind)
    {
        var list = new List<Stmt>();
        while (true)
        {
            SkipSemicolons(t, ref i);
            if (i >= t.Count) throw new TSqlError(102, "END expected.");
            if (t[i].Is("END") && (kind == null || (i + 1 < t.Count && t[i + 1].Is(kind))))
            {
                i += kind == null ? 1 : 2;
                return list;
            }
            list.Add(ParseStatement(t, ref i));
        }
    }

    /// <summary>
    /// Collects the tokens of one statement (or of an IF condition) up to the next statement.
    /// </summary>
    private static List<Token> Collect(List<Token> t, ref int i, bool condition)
    {
        var list = new List<Token>();
        int depth = 0, caseDepth = 0;
        string head = condition ? null : t[i].Upper;
        bool seenSet = false, seenSelect = false;
        if (!condition)
            list.Add(t[i++]);
        for (; i < t.Count; i++)
        {
            var tok = t[i];
            if (tok.IsSym("(")) depth++;
            else if (tok.IsSym(")")) depth--;
            else if (depth == 0 && tok.IsSym(";")) { i++; break; }
            else if (tok.Is("CASE")) caseDepth++;
            else if (tok.Is("END") && caseDepth > 0) caseDepth--;
            else if (depth == 0 && caseDepth == 0 && tok.Kind == Tok.Word && Starters.Contains(tok.Text))
            {
                string w = tok.Upper;
                bool part = false;
                if (head == "GRANT")
                    part = w is "SELECT" or "INSERT" or "UPDATE" or "DELETE";
                else if (w == "SELECT")
                    part = head == "INSERT" && !seenSelect;
                else if (w == "SET")
                    part = head == "UPDATE" && !seenSet;
                else if (head is "BEGIN" or "COMMIT" or "ROLLBACK")
                    part = false;
                seenSet |= w == "SET";
                seenSelect |= w == "SELECT";
                if (!part) break;
            }
            list.Add(tok);
        }
        if (list.Count == 0) throw new TSqlError(102, "Incorrect syntax: statement expected.");
        return list;
    }

    /// <summary>Splits tokens on commas outside parentheses.</summary>
    public static List<List<Token>> SplitCommas(List<Token> tokens)
    {
        var parts = new List<List<Token>> { new() };
        int depth = 0;
        foreach (var tok in tokens)
        {
            if (tok.IsSym("(")) depth++;
            if (tok.IsSym(")")) depth--;
            if (depth == 0 && tok.IsSym(",")) { parts.Add(new()); continue; }
            parts[^1].Add(tok);
        }
        return parts;
    }

    /// <summary>Index of the first token at depth 0 that is the given word, or -1.</summary>
    public static int IndexOfWord(List<Token> tokens, string word, int start = 0)
    {
        int depth = 0;
        for (int i = start; i < tokens.Count; i++)
        {
            if (tokens[i].IsSym("(")) depth++;
            else if (tokens[i].IsSym(")")) depth--;
            else if (depth == 0 && tokens[i].Is(word)) return i;
        }
        return -1;
    }

    /// <summary>The object name starting at i (with an optional schema), advancing i past it.</summary>
    public static string ReadName(List<Token> t, ref int i)
    {
        string name = t[i++].Text;
        // Only the last part of a dotted name is kept, so dbo.T, other.T and db.dbo.T all give T,
        // whereas SQL Server resolves the schema and database too.
        while (i + 1 < t.Count && t[i].IsSym(".") && (t[i + 1].Kind is Tok.Word or Tok.Ident))
        {
            name = t[i + 1].Text;
            i += 2;
        }
        return name;
    }
}
