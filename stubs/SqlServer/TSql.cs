// Stand-in for SQL Server: the T-SQL lexer and parser. Control flow (DECLARE, SET, IF/ELSE,
// WHILE, BEGIN/END, EXEC, RETURN, CREATE PROCEDURE/FUNCTION, transactions) becomes nodes that
// Interpreter runs; every other statement is kept as its tokens and rewritten for SQLite.
using System.Text;

namespace SqlServerStandIn;

enum K { Word, Quoted, Var, Str, Num, Op, LP, RP, Comma, Semi, Dot }

class Tok
{
    public K Kind;
    public string Text;
    public string Upper => Kind == K.Word ? Text.ToUpperInvariant() : "";
    public Tok(K kind, string text) { Kind = kind; Text = text; }
    public bool Is(string word) => Kind == K.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
    public bool IsOp(string op) => Kind == K.Op && Text == op;
    public override string ToString() => Text;
}

class SqlError : Exception
{
    public int Number;
    public SqlError(int number, string message) : base(message) { Number = number; }
}

static class Lexer
{
    static bool IdStart(char c) => char.IsLetter(c) || c == '_' || c == '#' || c > 127;
    static bool IdPart(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$' || c == '@' || c > 127;

    public static List<Tok> Lex(string s)
    {
        var list = new List<Tok>();
        int i = 0;
        while (i < s.Length)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < s.Length && s[i + 1] == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < s.Length && s[i + 1] == '*')
            {
                int end = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = end < 0 ? s.Length : end + 2;
                continue;
            }
            if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\''))
            {
                if (c != '\'') i++;
                var sb = new StringBuilder();
                i++;
                while (true)
                {
                    if (i >= s.Length) throw new SqlError(105, "Unclosed quotation mark after the character string.");
                    if (s[i] == '\'')
                    {
                        if (i + 1 < s.Length && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                        i++;
                        break;
                    }
                    sb.Append(s[i++]);
                }
                list.Add(new Tok(K.Str, sb.ToString()));
                continue;
            }
            if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                var sb = new StringBuilder();
                i++;
                while (i < s.Length)
                {
                    if (s[i] == close)
                    {
                        if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i += 2; continue; }
                        break;
                    }
                    sb.Append(s[i++]);
                }
                i++;
                list.Add(new Tok(K.Quoted, sb.ToString()));
                continue;
            }
            if (c == '@')
            {
                int st = i++;
                while (i < s.Length && IdPart(s[i])) i++;
                list.Add(new Tok(K.Var, s.Substring(st, i - st)));
                continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
            {
                int st = i;
                if (c == '0' && i + 1 < s.Length && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                {
                    i += 2;
                    while (i < s.Length && Uri.IsHexDigit(s[i])) i++;
                }
                else
                {
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < s.Length && (s[i] == 'e' || s[i] == 'E') && i + 1 < s.Length && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
                    {
                        i += 2;
                        while (i < s.Length && char.IsDigit(s[i])) i++;
                    }
                }
                list.Add(new Tok(K.Num, s.Substring(st, i - st)));
                continue;
            }
            if (IdStart(c))
            {
                int st = i;
                while (i < s.Length && IdPart(s[i])) i++;
                list.Add(new Tok(K.Word, s.Substring(st, i - st)));
                continue;
            }
            switch (c)
            {
                case '(': list.Add(new Tok(K.LP, "(")); i++; continue;
                case ')': list.Add(new Tok(K.RP, ")")); i++; continue;
                case ',': list.Add(new Tok(K.Comma, ",")); i++; continue;
                case ';': list.Add(new Tok(K.Semi, ";")); i++; continue;
                case '.': list.Add(new Tok(K.Dot, ".")); i++; continue;
            }
            string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
            if (two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" or "+=" or "-=" or "*=" or "/=" or "||")
            {
                list.Add(new Tok(K.Op, two == "!<" ? ">=" : two == "!>" ? "<=" : two));
                i += 2;
                continue;
            }
            list.Add(new Tok(K.Op, c.ToString()));
            i++;
        }
        return list;
    }
}

abstract class Node { }
class BlockNode : Node { public List<Node> Items = new List<Node>(); }
class IfNode : Node { public List<Tok> Cond; public Node Then, Else; }
class WhileNode : Node { public List<Tok> Cond; public Node Body; }
class DeclareNode : Node { public List<(string name, string type, List<Tok> init)> Vars = new(); }
class SetNode : Node { public string Var, Op; public List<Tok> Expr; }
class SqlNode : Node { public List<Tok> Toks; }
class ReturnNode : Node { public List<Tok> Expr; }
class TranNode : Node { public string Op; }
class NoopNode : Node { }
class BreakNode : Node { public bool Continue; }
class ExecNode : Node
{
    public string RetVar, Proc;
    public List<Tok> Dynamic;
    public List<(string name, List<Tok> expr, bool output)> Args = new();
}
class Param { public string Name, Type; public List<Tok> Default; public bool Output; }
class ProcNode : Node
{
    public string Name;
    public bool IsFunction;
    public List<Param> Params = new();
    public Node Body;
    public List<Tok> InlineSelect;
}

class Parser
{
    static readonly HashSet<string> StatementWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "IF", "ELSE", "BEGIN", "END", "EXEC", "EXECUTE",
        "RETURN", "WHILE", "PRINT", "CREATE", "DROP", "ALTER", "TRUNCATE", "COMMIT", "ROLLBACK", "BREAK", "CONTINUE", "GO",
    };

    readonly List<Tok> t;
    int p;
    Parser(List<Tok> tokens) { t = tokens; }

    public static BlockNode Parse(string sql) => new Parser(Lexer.Lex(sql)).ParseBlockToEnd();

    Tok At(int i) => i < t.Count ? t[i] : null;
    bool AtWord(string w) => At(p)?.Is(w) == true;

    BlockNode ParseBlockToEnd()
    {
        var b = new BlockNode();
        while (p < t.Count)
        {
            if (t[p].Kind == K.Semi) { p++; continue; }
            b.Items.Add(ParseStatement());
        }
        return b;
    }

    Node ParseStatement()
    {
        while (At(p)?.Kind == K.Semi) p++;
        var tok = At(p) ?? throw new SqlError(102, "Incorrect syntax near the end of the batch.");
        switch (tok.Upper)
        {
            case "BEGIN":
                if (At(p + 1)?.Is("TRAN") == true || At(p + 1)?.Is("TRANSACTION") == true)
                {
                    p += 2;
                    if (At(p)?.Kind == K.Word && !StatementWords.Contains(At(p).Text)) p++;
                    return new TranNode { Op = "BEGIN" };
                }
                p++;
                // BEGIN TRY opens a plain BlockNode that keeps no mark of the TRY, so nothing here
                // can route an error to a CATCH block as SQL Server does, and END TRY is skipped
                // the same way.
                if (AtWord("TRY")) p++;
                var block = new BlockNode();
                while (p < t.Count && !AtWord("END"))
                {
                    if (t[p].Kind == K.Semi) { p++; continue; }
                    block.Items.Add(ParseStatement());
                }
                p++;
                if (AtWord("TRY")) p++;
                return block;
            case "IF":
            {
                p++;
                var node = new IfNode { Cond = ReadBody("IF") };
                node.Then = ParseStatement();
                while (At(p)?.Kind == K.Semi) p++;
                if (AtWord("ELSE")) { p++; node.Else = ParseStatement(); }
                return node;
            }
            case "WHILE":
            {
                p++;
                var node = new WhileNode { Cond = ReadBody("WHILE") };
                node.Body = ParseStatement();
                return node;
            }
            case "DECLARE": p++; return ParseDeclare(ReadBody("DECLARE"));
            case "SET":
                p++;
                if (At(p)?.Kind == K.Var && At(p + 1)?.Kind == K.Op)
                {
                    var set = new SetNode { Var = t[p].Text, Op = t[p + 1].Text };
                    p += 2;
                    set.Expr = ReadBody("SET");
                    return set;
                }
                // SET options such as SET NOCOUNT ON are read and dropped as a NoopNode, while SQL
                // Server applies them to the session.
                ReadBody("SET");
                return new NoopNode();
            case "EXEC": case "EXECUTE": p++; return ParseExec();
            case "RETURN": p++; return new ReturnNode { Expr = ReadBody("RETURN") };
            // PRINT text is discarded rather than sent to the client as an informational message
            // as in SQL Server. GO is skipped here, although SQL Server itself rejects it because
            // client tools split batches on it.
            case "PRINT": case "GO": p++; ReadBody("PRINT"); return new NoopNode();
            case "BREAK": case "CONTINUE": p++; return new BreakNode { Continue = tok.Is("CONTINUE") };
            case "COMMIT": case "ROLLBACK":
                p++;
                if (AtWord("TRAN") || AtWord("TRANSACTION") || AtWord("WORK")) p++;
                if (At(p)?.Kind == K.Word && !StatementWords.Contains(At(p).Text)) p++;
                return new TranNode { Op = tok.Upper };
            case "CREATE": case "ALTER":
            {
                int q = p + 1;
                if (At(q)?.Is("OR") == true) q += 2;
                var what = At(q);
                if (what != null && (what.Is("PROC") || what.Is("PROCEDURE") || what.Is("FUNCTION")))
                {
                    p = q + 1;
                    return ParseProc(what.Is("FUNCTION"));
                }
                if (what != null && (what.Is("VIEW") || what.Is("TRIGGER")))
                {
                    var rest = t.GetRange(p, t.Count - p);
                    p = t.Count;
                    return new SqlNode { Toks = rest };
                }
                return new SqlNode { Toks = ReadBody(null) };
            }
            case "SELECT": case "INSERT": case "UPDATE": case "DELETE": case "WITH": case "TRUNCATE": case "DROP": case "MERGE":
                return new SqlNode { Toks = ReadBody(null) };
        }
        // Any statement that starts with another word or a bracketed name runs as a procedure
        // call, whereas SQL Server lets EXEC be left out only for the first statement of a batch.
        if (tok.Kind == K.Word || tok.Kind == K.Quoted) return ParseExec();
        throw new SqlError(102, "Incorrect syntax near '" + tok.Text + "'.");
    }

    /// <summary>
    /// Reads one statement's tokens (from p, the head word included when head is null) up to where
    /// the next statement starts, a ';', an END or ELSE of the enclosing block.
    /// </summary>
    List<Tok> ReadBody(string head)
    {
        int start = p;
        if (head == null) head = t[p++].Upper;
        int depth = 0, cases = 0;
        bool sawSet = false, sawRows = false;
        for (; p < t.Count; p++)
        {
            var tok = t[p];
            if (tok.Kind == K.LP) { depth++; continue; }
            if (tok.Kind == K.RP) { if (--depth < 0) break; continue; }
            if (depth > 0) continue;
            if (tok.Kind == K.Semi) break;
            if (tok.Kind != K.Word) continue;
            string u = tok.Upper;
            if (u == "CASE") { cases++; continue; }
            if (u == "END") { if (cases > 0) { cases--; continue; } break; }
            if (cases > 0) continue;
            if (u == "VALUES") { sawRows = true; continue; }
            if (!StatementWords.Contains(u)) continue;
            var prev = p > start ? t[p - 1] : null;
            if (u == "SELECT" && prev != null && (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT"))) continue;
            if ((u == "SELECT" || u == "EXEC" || u == "EXECUTE") && head == "INSERT" && !sawRows) { sawRows = true; continue; }
            if (u == "SELECT" && head == "WITH" && !sawRows) { sawRows = true; continue; }
            if ((u == "INSERT" || u == "UPDATE" || u == "DELETE") && head == "WITH" && !sawRows) { sawRows = true; continue; }
            if (u == "SET" && head == "UPDATE" && !sawSet) { sawSet = true; continue; }
            if ((u == "DELETE" || u == "UPDATE") && prev != null && prev.Is("ON")) continue;
            break;
        }
        var body = t.GetRange(start, p - start);
        if (p < t.Count && t[p].Kind == K.Semi) p++;
        return body;
    }

    static List<List<Tok>> SplitCommas(List<Tok> toks)
    {
        var parts = new List<List<Tok>>();
        var cur = new List<Tok>();
        int depth = 0;
        foreach (var tok in toks)
        {
            if (tok.Kind == K.LP) depth++;
            if (tok.Kind == K.RP) depth--;
            if (tok.Kind == K.Comma && depth == 0) { parts.Add(cur); cur = new List<Tok>(); continue; }
            cur.Add(tok);
        }
        if (cur.Count > 0) parts.Add(cur);
        return parts;
    }

    /// <summary>A type such as int, varchar(20), decimal(18, 2) or varchar(max) at toks[i].</summary>
    static string ReadType(List<Tok> toks, ref int i)
    {
        string type = toks[i++].Text;
        if (i < toks.Count && toks[i].Kind == K.LP)
        {
            int close = toks.FindIndex(i, x => x.Kind == K.RP);
            type += "(" + string.Join("", toks.GetRange(i + 1, close - i - 1).Select(x => x.Text)) + ")";
            i = close + 1;
        }
        return type;
    }

    static DeclareNode ParseDeclare(List<Tok> toks)
    {
        var node = new DeclareNode();
        foreach (var part in SplitCommas(toks))
        {
            int i = 1;
            if (part.Count > 1 && part[1].Is("AS")) i++;
            // SQL Server supports DECLARE @t TABLE (...), but here it raises error 8016.
            if (part.Count > i && part[i].Is("TABLE")) throw new SqlError(8016, "The stand-in has no table variables.");
            string type = ReadType(part, ref i);
            List<Tok> init = null;
            if (i < part.Count && part[i].IsOp("=")) init = part.GetRange(i + 1, part.Count - i - 1);
            node.Vars.Add((part[0].Text, type, init));
        }
        return node;
    }

    Node ParseExec()
    {
        var node = new ExecNode();
        if (At(p)?.Kind == K.LP)
        {
            node.Dynamic = ReadBody("EXEC");
            return node;
        }
        if (At(p)?.Kind == K.Var && At(p + 1)?.IsOp("=") == true) { node.RetVar = t[p].Text; p += 2; }
        node.Proc = ReadName();
        foreach (var part in SplitCommas(ReadBody("EXEC")))
        {
            string name = null;
            var expr = part;
            bool output = false;
            if (expr.Count > 1 && expr[0].Kind == K.Var && expr[1].IsOp("=")) { name = expr[0].Text; expr = expr.GetRange(2, expr.Count - 2); }
            if (expr.Count > 1 && (expr[^1].Is("OUT") || expr[^1].Is("OUTPUT"))) { output = true; expr = expr.GetRange(0, expr.Count - 1); }
            node.Args.Add((name, expr, output));
        }
        return node;
    }

    /// <summary>Reads a one- to four-part object name and keeps its last part.</summary>
    string ReadName()
    {
        // Server, database and schema parts are dropped, so dbo.P and other.P name the same
        // procedure here, unlike SQL Server.
        string name = t[p++].Text;
        while (At(p)?.Kind == K.Dot)
        {
            p++;
            if (At(p)?.Kind == K.Dot) continue;
            name = t[p++].Text;
        }
        return name;
    }

    Node ParseProc(bool isFunction)
    {
        var node = new ProcNode { IsFunction = isFunction, Name = ReadName() };
        int end = p;
        int depth = 0;
        while (end < t.Count && !(depth == 0 && (t[end].Is("AS") || t[end].Is("RETURNS")))) { if (t[end].Kind == K.LP) depth++; if (t[end].Kind == K.RP) depth--; end++; }
        var head = t.GetRange(p, end - p);
        if (head.Count > 0 && head[0].Kind == K.LP) head = head.GetRange(1, head.Count - 2);
        foreach (var part in SplitCommas(head))
        {
            int i = 1;
            if (part.Count > 1 && part[1].Is("AS")) i++;
            var prm = new Param { Name = part[0].Text, Type = ReadType(part, ref i) };
            for (; i < part.Count; i++)
            {
                if (part[i].IsOp("=")) { prm.Default = new List<Tok> { part[i + 1] }; i++; }
                else if (part[i].Is("OUT") || part[i].Is("OUTPUT")) prm.Output = true;
            }
            node.Params.Add(prm);
        }
        p = end;
        bool inlineTable = false;
        if (AtWord("RETURNS"))
        {
            p++;
            inlineTable = AtWord("TABLE");
            // SQL Server accepts RETURNS @t TABLE functions, but this parser rejects them and
            // reads only scalar functions and inline ones declared with RETURNS TABLE.
            if (At(p)?.Kind == K.Var) throw new SqlError(8016, "The stand-in has no multi-statement table functions.");
            ReadType(t, ref p);
        }
        while (p < t.Count && !AtWord("AS")) p++;
        p++;
        if (inlineTable)
        {
            if (AtWord("RETURN")) p++;
            var sel = t.GetRange(p, t.Count - p);
            if (sel.Count > 0 && sel[0].Kind == K.LP && sel[^1].Kind == K.RP) sel = sel.GetRange(1, sel.Count - 2);
            node.InlineSelect = sel;
            p = t.Count;
            return node;
        }
        node.Body = ParseBlockToEnd();
        return node;
    }
}
