// Stand-in for SQL Server: runs parsed T-SQL over SQLite. Variables, procedures and functions
// live here; each plain statement is rewritten token by token into SQLite's dialect (dbo. and
// database prefixes, table hints, TOP, ISNULL, GETDATE, CONVERT/CAST, DATEADD, '+' between strings,
// DELETE/INSERT without FROM/INTO) with the variables bound as SQLite parameters.
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>
/// Runs T-SQL on SQLite, so values follow SQLite's storage where the two differ: decimals and money
/// are held as doubles and lose exactness, and datetimes are held as formatted text. No assignment
/// cuts a string to its declared length or checks an integer against its type's range, where SQL
/// Server truncates the string and raises an arithmetic overflow.
/// </summary>
class Variable
{
    public string Type;
    public object Value;
    public Variable(string type, object value) { Type = type; Value = value; }
}

enum ColType { Int, BigInt, Bit, Float, Decimal, DateTime, NVarChar, Binary }

class Column
{
    public string Name;
    public ColType Type;
    public int Scale;
}

class ReturnSignal : Exception { public object Value; }
class LoopSignal : Exception { public bool Continue; }

partial class Session : IDisposable
{
    readonly Store store;
    readonly SqliteConnection db;
    int tranCount, functionVersion = -1;
    long rowCount;

    public Session(Store s)
    {
        store = s;
        db = new SqliteConnection("Data Source=" + s.Path + ";Pooling=False");
        db.Open();
        // SQL Server waits for a lock without limit by default; here a blocked statement fails
        // after 15 seconds with SQLite's busy error, which reaches the client as error 50000.
        Run("PRAGMA busy_timeout=15000");
        Functions.Register(db);
    }

    public bool InTran => tranCount > 0;
    public void Dispose() { if (InTran) Rollback(); db.Dispose(); }

    void Run(string sql)
    {
        using var cmd = db.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// BEGIN IMMEDIATE takes SQLite's write lock on the whole database file, so an open transaction
    /// holds off every other session's writes, where SQL Server locks only what it touches.
    /// </summary>
    public void Begin() { if (tranCount++ == 0) Run("BEGIN IMMEDIATE"); }
    public void Commit() { if (tranCount > 0 && --tranCount == 0) Run("COMMIT"); }
    public void Rollback() { if (tranCount > 0) { tranCount = 0; Run("ROLLBACK"); } }

    public void RunBatch(string sql, Dictionary<string, Variable> vars, ResultSink sink)
    {
        var block = Parser.Parse(sql);
        try { Exec(block, vars, sink); }
        catch (ReturnSignal) { }
    }

    public void RunRpc(string proc, List<(string name, Variable value, bool output)> args, ResultSink sink)
    {
        if (proc == "sp_executesql")
        {
            var vars = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
            foreach (var a in args.Skip(2)) vars[a.name] = a.value;
            RunBatch((string)args[0].value.Value, vars, sink);
            return;
        }
        var node = new ExecNode { Proc = proc };
        var callerVars = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
        int n = 0;
        foreach (var a in args)
        {
            string v = "@__arg" + n++;
            callerVars[v] = a.value;
            node.Args.Add((a.name, new List<Tok> { new Tok(K.Var, v) }, a.output));
        }
        Exec(node, callerVars, sink);
    }

    void Exec(Node node, Dictionary<string, Variable> vars, ResultSink sink)
    {
        switch (node)
        {
            case BlockNode b:
                foreach (var item in b.Items) Exec(item, vars, sink);
                break;
            case IfNode i:
                if (Condition(i.Cond, vars)) Exec(i.Then, vars, sink);
                else if (i.Else != null) Exec(i.Else, vars, sink);
                break;
            case WhileNode w:
                while (Condition(w.Cond, vars))
                {
                    try { Exec(w.Body, vars, sink); }
                    catch (LoopSignal l) { if (!l.Continue) break; }
                }
                break;
            case BreakNode br: throw new LoopSignal { Continue = br.Continue };
            case DeclareNode d:
                foreach (var (name, type, init) in d.Vars)
                    vars[name] = new Variable(type, init == null ? null : Coerce(type, Eval(init, vars)));
                break;
            case SetNode s:
            {
                var target = Lookup(vars, s.Var);
                object value = Eval(s.Expr, vars);
                if (s.Op != "=")
                {
                    var op = new List<Tok> { new Tok(K.Var, s.Var), new Tok(K.Op, s.Op.Substring(0, 1)), new Tok(K.LP, "(") };
                    op.AddRange(s.Expr);
                    op.Add(new Tok(K.RP, ")"));
                    value = Eval(op, vars);
                }
                target.Value = Coerce(target.Type, value);
                break;
            }
            case ReturnNode r: throw new ReturnSignal { Value = r.Expr.Count == 0 ? null : Eval(r.Expr, vars) };
            case TranNode t:
                if (t.Op == "BEGIN") Begin(); else if (t.Op == "COMMIT") Commit(); else Rollback();
                break;
            case NoopNode: break;
            case ProcNode p:
                store.Procs[p.Name] = p;
                if (p.IsFunction) store.FunctionVersion++;
                break;
            case ExecNode e: Call(e, vars, sink); break;
            case SqlNode q: Statement(q.Toks, vars, sink); break;
        }
    }

    static Variable Lookup(Dictionary<string, Variable> vars, string name)
    {
        if (vars.TryGetValue(name, out var v)) return v;
        throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".");
    }

    void Call(ExecNode e, Dictionary<string, Variable> vars, ResultSink sink)
    {
        if (e.Dynamic != null)
        {
            RunBatch(Convert.ToString(Eval(e.Dynamic, vars)), new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase), sink);
            return;
        }
        if (e.Proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            ExecuteSql(e, vars, sink);
            return;
        }
        if (!store.Procs.TryGetValue(e.Proc, out var proc) || proc.IsFunction)
            throw new SqlError(2812, "Could not find stored procedure '" + e.Proc + "'.");
        var local = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
        var outputs = new List<(string param, string callerVar)>();
        for (int i = 0; i < proc.Params.Count; i++)
        {
            var prm = proc.Params[i];
            int a = e.Args.FindIndex(x => string.Equals(x.name, prm.Name, StringComparison.OrdinalIgnoreCase));
            // An argument that names no parameter of the procedure is ignored here, where SQL
            // Server rejects the call.
            if (a < 0 && i < e.Args.Count && e.Args[i].name == null) a = i;
            object value = null;
            if (a >= 0)
            {
                var arg = e.Args[a];
                value = arg.expr.Count == 1 && arg.expr[0].Is("DEFAULT") ? DefaultOf(prm, vars) : Eval(arg.expr, vars);
                if (arg.output && arg.expr.Count == 1 && arg.expr[0].Kind == K.Var) outputs.Add((prm.Name, arg.expr[0].Text));
            }
            else if (prm.Default != null) value = DefaultOf(prm, vars);
            else throw new SqlError(201, "Procedure or function '" + proc.Name + "' expects parameter '" + prm.Name + "', which was not supplied.");
            local[prm.Name] = new Variable(prm.Type, Coerce(prm.Type, value));
        }
        object status = 0L;
        try { Exec(proc.Body, local, sink); }
        catch (ReturnSignal r) { status = r.Value ?? 0L; }
        foreach (var (param, callerVar) in outputs)
        {
            var target = Lookup(vars, callerVar);
            target.Value = Coerce(target.Type, local[param].Value);
        }
        if (e.RetVar != null) Lookup(vars, e.RetVar).Value = status;
    }

    /// <summary>EXEC sp_executesql @stmt, N'@a int, @b bigint OUTPUT', @a = 1, @x OUTPUT: a batch with its own parameters.</summary>
    void ExecuteSql(ExecNode e, Dictionary<string, Variable> vars, ResultSink sink)
    {
        string stmt = Convert.ToString(Eval(e.Args[0].expr, vars));
        var local = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
        var outputs = new List<(string param, string callerVar)>();
        var decl = e.Args.Count > 1 ? Lexer.Lex(Convert.ToString(Eval(e.Args[1].expr, vars))) : new List<Tok>();
        var names = decl.Where(t => t.Kind == K.Var).ToList();
        for (int i = 0; i < names.Count; i++)
        {
            int at = decl.IndexOf(names[i]);
            string type = decl[at + 1].Text;
            int a = e.Args.FindIndex(2, x => string.Equals(x.name, names[i].Text, StringComparison.OrdinalIgnoreCase));
            if (a < 0 && i + 2 < e.Args.Count && e.Args[i + 2].name == null) a = i + 2;
            var arg = a >= 0 ? e.Args[a] : default;
            // A declared parameter that no argument supplies is left null here, where SQL Server
            // fails the call for lack of it.
            local[names[i].Text] = new Variable(type, a >= 0 ? Coerce(type, Eval(arg.expr, vars)) : null);
            if (a >= 0 && arg.output && arg.expr.Count == 1 && arg.expr[0].Kind == K.Var) outputs.Add((names[i].Text, arg.expr[0].Text));
        }
        RunBatch(stmt, local, sink);
        foreach (var (param, callerVar) in outputs)
        {
            var target = Lookup(vars, callerVar);
            target.Value = Coerce(target.Type, local[param].Value);
        }
    }

    object DefaultOf(Param prm, Dictionary<string, Variable> vars) => prm.Default == null ? null : Eval(prm.Default, vars);

    /// <summary>Runs a scalar user function (CREATE FUNCTION ... RETURNS type) for SQLite.</summary>
    public object CallFunction(ProcNode f, object[] args)
    {
        var local = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < f.Params.Count; i++)
            local[f.Params[i].Name] = new Variable(f.Params[i].Type, Coerce(f.Params[i].Type, i < args.Length ? args[i] : null));
        try { Exec(f.Body, local, null); }
        catch (ReturnSignal r) { return r.Value; }
        return null;
    }

    bool Condition(List<Tok> cond, Dictionary<string, Variable> vars)
    {
        var toks = new List<Tok> { new Tok(K.Word, "CASE"), new Tok(K.Word, "WHEN") };
        toks.AddRange(cond);
        toks.AddRange(new[] { new Tok(K.Word, "THEN"), new Tok(K.Num, "1"), new Tok(K.Word, "ELSE"), new Tok(K.Num, "0"), new Tok(K.Word, "END") });
        return Convert.ToInt64(Eval(toks, vars)) == 1;
    }

    object Eval(List<Tok> expr, Dictionary<string, Variable> vars)
    {
        if (expr.Count == 1)
        {
            var t = expr[0];
            if (t.Kind == K.Var && (!t.Text.StartsWith("@@") || vars.ContainsKey(t.Text))) return Lookup(vars, t.Text).Value;
            if (t.Kind == K.Str) return t.Text;
            if (t.Kind == K.Num) return t.Text.Contains('.') ? double.Parse(t.Text, CultureInfo.InvariantCulture) : long.Parse(t.Text);
            if (t.Is("NULL")) return null;
        }
        var toks = new List<Tok> { new Tok(K.Word, "SELECT") };
        toks.AddRange(expr);
        var rows = Query(toks, vars, out _);
        return rows.Count == 0 ? null : rows[0][0];
    }

    List<object[]> Query(List<Tok> toks, Dictionary<string, Variable> vars, out SqliteDataReader schema)
    {
        EnsureFunctions();
        using var cmd = Command(toks, vars);
        var rows = new List<object[]>();
        try
        {
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                for (int i = 0; i < row.Length; i++) row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                rows.Add(row);
            }
            schema = null;
            return rows;
        }
        catch (SqliteException e) { throw Translate(e); }
    }

    static SqlError Translate(SqliteException e)
    {
        string m = e.Message;
        int i = m.IndexOf("no such table: ", StringComparison.Ordinal);
        if (i >= 0) return new SqlError(208, "Invalid object name '" + m.Substring(i + 15).TrimEnd('\'', '.') + "'.");
        // SQL Server numbers a duplicate in a unique index 2601 and one in a UNIQUE or PRIMARY KEY
        // constraint 2627. Here every UNIQUE failure is 2627, and any other SQLite error is 50000,
        // SQL Server's number for user-raised messages.
        if (m.Contains("UNIQUE constraint")) return new SqlError(2627, "Violation of UNIQUE KEY constraint. " + m);
        return new SqlError(50000, m);
    }

    SqliteCommand Command(List<Tok> toks, Dictionary<string, Variable> vars)
    {
        var rw = new Rewriter(this, store, vars);
        var cmd = db.CreateCommand();
        cmd.CommandText = rw.Rewrite(toks);
        foreach (var (name, value) in rw.Parameters) cmd.Parameters.AddWithValue(name, ToSqlite(value));
        return cmd;
    }

    void EnsureFunctions()
    {
        if (functionVersion == store.FunctionVersion) return;
        functionVersion = store.FunctionVersion;
        foreach (var f in store.Procs.Values.Where(x => x.IsFunction && x.Body != null).ToList())
            db.CreateFunction(f.Name, (object[] args) => CallFunction(f, args), false);
    }

    static object ToSqlite(object v) => v switch
    {
        null => DBNull.Value,
        decimal d => (double)d,
        bool b => b ? 1L : 0L,
        DateTime dt => Functions.FormatDate(dt),
        _ => v,
    };

    void Statement(List<Tok> toks, Dictionary<string, Variable> vars, ResultSink sink)
    {
        string head = toks[0].Upper;
        if (head == "SELECT" && toks.Count > 2 && toks[1].Kind == K.Var && toks[2].IsOp("=")) { SelectAssign(toks, vars); return; }
        if (head == "CREATE" && toks.Count > 1 && toks[1].Is("TABLE")) { CreateTable(toks); return; }
        if (head == "CREATE" && toks.Count > 5 && toks[1].Is("TRIGGER")) { CreateTrigger(toks); return; }
        if (head == "DROP" && toks.Count > 2 && (toks[1].Is("PROC") || toks[1].Is("PROCEDURE") || toks[1].Is("FUNCTION")))
        {
            // Dropping a procedure or function that does not exist passes silently here, where SQL
            // Server raises an error unless IF EXISTS is given.
            store.Procs.TryRemove(toks[^1].Text, out _);
            return;
        }
        EnsureFunctions();
        using var cmd = Command(toks, vars);
        try
        {
            using var reader = cmd.ExecuteReader();
            if (reader.FieldCount == 0)
            {
                rowCount = Math.Max(reader.RecordsAffected, 0);
                sink?.RowCount(rowCount);
                return;
            }
            var cols = new List<Column>();
            var decls = new string[reader.FieldCount];
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string name = reader.GetName(i);
                cols.Add(new Column { Name = name.Any(ch => ch is ' ' or '(' or '\'' or '"') ? "" : name });
                try { decls[i] = reader.GetDataTypeName(i); } catch { decls[i] = ""; }
            }
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                for (int i = 0; i < row.Length; i++) row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                rows.Add(row);
            }
            rowCount = rows.Count;
            if (sink == null) return;
            var hints = SelectTypes(toks, vars);
            for (int i = 0; i < decls.Length && i < hints.Count; i++)
                if (hints[i] != null && (decls[i] is "" or "INTEGER" or "REAL" or "TEXT" or "BLOB")) decls[i] = hints[i];
            for (int i = 0; i < cols.Count; i++) Typing.Settle(cols[i], decls[i], rows, i, store.ColumnTypes);
            sink.ResultSet(cols, rows);
        }
        catch (SqliteException e) { throw Translate(e); }
    }

    /// <summary>
    /// The T-SQL types of a SELECT's items where the item says it: a variable (its declared type) or
    /// a CAST/CONVERT; null elsewhere, and nothing for a list with '*'.
    /// </summary>
    static List<string> SelectTypes(List<Tok> toks, Dictionary<string, Variable> vars)
    {
        var types = new List<string>();
        if (!toks[0].Is("SELECT")) return types;
        int i = 1, depth = 0, start = 1;
        if (i < toks.Count && toks[i].Is("DISTINCT")) start = ++i;
        var items = new List<List<Tok>>();
        for (; i <= toks.Count; i++)
        {
            var t = i < toks.Count ? toks[i] : null;
            if (t != null && t.Kind == K.LP) depth++;
            if (t != null && t.Kind == K.RP) depth--;
            if (t == null || (depth == 0 && (t.Kind == K.Comma || t.Is("FROM") || t.Is("WHERE") || t.Is("ORDER") || t.Is("GROUP") || t.Is("UNION"))))
            {
                items.Add(toks.GetRange(start, i - start));
                if (t == null || t.Kind != K.Comma) break;
                start = i + 1;
            }
        }
        foreach (var item in items)
        {
            if (item.Any(t => t.IsOp("*"))) return new List<string>();
            string type = null;
            if (item.Count > 0 && item[0].Kind == K.Var && (item.Count == 1 || item[1].Is("AS") || item.Count == 2) && vars != null && vars.TryGetValue(item[0].Text, out var v)) type = v.Type;
            else if (item.Count > 3 && item[0].Is("CONVERT") && item[1].Kind == K.LP) type = item[2].Text;
            else if (item.Count > 3 && item[0].Is("CAST") && item[1].Kind == K.LP)
            {
                int a = item.FindLastIndex(t => t.Is("AS") && item.IndexOf(t) < item.FindLastIndex(x => x.Kind == K.RP));
                if (a > 0) type = item[a + 1].Text;
            }
            types.Add(type?.ToUpperInvariant());
        }
        return types;
    }

    void SelectAssign(List<Tok> toks, Dictionary<string, Variable> vars)
    {
        int depth = 0, end = toks.Count;
        for (int i = 1; i < toks.Count; i++)
        {
            if (toks[i].Kind == K.LP) depth++;
            else if (toks[i].Kind == K.RP) depth--;
            else if (depth == 0 && (toks[i].Is("FROM") || toks[i].Is("WHERE") || toks[i].Is("ORDER") || toks[i].Is("GROUP"))) { end = i; break; }
        }
        var targets = new List<string>();
        var select = new List<Tok> { toks[0] };
        var item = new List<Tok>();
        depth = 0;
        for (int i = 1; i <= end; i++)
        {
            bool last = i == end;
            if (!last && toks[i].Kind == K.LP) depth++;
            if (!last && toks[i].Kind == K.RP) depth--;
            if (last || (toks[i].Kind == K.Comma && depth == 0))
            {
                targets.Add(item[0].Text);
                if (select.Count > 1) select.Add(new Tok(K.Comma, ","));
                select.AddRange(item.Skip(2));
                item = new List<Tok>();
                continue;
            }
            item.Add(toks[i]);
        }
        select.AddRange(toks.Skip(end));
        var rows = Query(select, vars, out _);
        rowCount = rows.Count;
        if (rows.Count == 0) return;
        var lastRow = rows[^1];
        for (int i = 0; i < targets.Count; i++)
        {
            var v = Lookup(vars, targets[i]);
            v.Value = Coerce(v.Type, lastRow[i]);
        }
    }

    /// <summary>
    /// CREATE TABLE: the declared types stay (result columns take their CLR types from them), text
    /// columns compare case-insensitively, and an IDENTITY column is filled by a trigger.
    /// </summary>
    void CreateTable(List<Tok> toks)
    {
        var rw = new Rewriter(this, store, null);
        var clean = rw.CleanNames(toks);
        string table = clean[2].Text;
        string identity = null, column = null;
        var outToks = new List<Tok>();
        int depth = 0;
        for (int i = 0; i < clean.Count; i++)
        {
            var t = clean[i];
            if (t.Kind == K.LP) depth++;
            if (t.Kind == K.RP) depth--;
            if (depth == 1 && i > 0 && (clean[i - 1].Kind == K.Comma || (clean[i - 1].Kind == K.LP && t.Kind != K.LP))) column = t.Text;
            if (t.Is("IDENTITY"))
            {
                identity = column;
                // The seed and increment in IDENTITY(seed, increment) are skipped, so numbering
                // starts at 1 and steps by 1, where SQL Server starts at the seed.
                if (i + 1 < clean.Count && clean[i + 1].Kind == K.LP) i = clean.FindIndex(i, x => x.Kind == K.RP);
                continue;
            }
            if (t.Is("CLUSTERED") || t.Is("NONCLUSTERED")) continue;
            outToks.Add(t);
            // A decimal column keeps its fraction in arithmetic: REAL affinity, as NUMERIC would store 24.00 as the integer 24.
            bool typeWord = depth == 1 && t.Kind == K.Word && clean[i - 1].Text == column;
            if (typeWord && Typing.IsDecimal(t.Text)) outToks.Add(new Tok(K.Word, "REAL"));
            if (typeWord && Typing.IsText(t.Text))
            {
                if (i + 1 < clean.Count && clean[i + 1].Kind == K.LP)
                {
                    int close = clean.FindIndex(i, x => x.Kind == K.RP);
                    outToks.AddRange(clean.GetRange(i + 1, close - i));
                    i = close;
                }
                // NOCASE folds only the ASCII letters A to Z, so other letters compare
                // case-sensitively here, unlike SQL Server's usual case-insensitive collations.
                outToks.Add(new Tok(K.Word, "COLLATE"));
                outToks.Add(new Tok(K.Word, "NOCASE"));
            }
        }
        // The trigger numbers only rows inserted with the column null and keeps any explicit
        // value, where SQL Server refuses explicit values unless IDENTITY_INSERT is on.
        try
        {
            Run(new Rewriter(this, store, null).Rewrite(outToks));
            // An IDENTITY hands out each value once: the last one is kept in tsql_identity.
            if (identity != null)
                Run($"CREATE TABLE IF NOT EXISTS tsql_identity (name TEXT PRIMARY KEY, last INTEGER); INSERT INTO tsql_identity VALUES ('{table}', 0); " +
                    $"CREATE TRIGGER \"{table}_identity\" AFTER INSERT ON \"{table}\" FOR EACH ROW WHEN NEW.\"{identity}\" IS NULL BEGIN " +
                    $"UPDATE tsql_identity SET last = MAX(last, (SELECT IFNULL(MAX(\"{identity}\"), 0) FROM \"{table}\")) + 1 WHERE name = '{table}'; " +
                    $"UPDATE \"{table}\" SET \"{identity}\" = (SELECT last FROM tsql_identity WHERE name = '{table}') WHERE rowid = NEW.rowid; END");
        }
        catch (SqliteException e) { throw Translate(e); }
        store.LoadColumns(db);
    }

    /// <summary>CREATE TRIGGER name ON table AFTER INSERT AS statement: runs the statement after each insert.</summary>
    void CreateTrigger(List<Tok> toks)
    {
        int a = toks.FindIndex(x => x.Is("AS"));
        // This is always AFTER INSERT, whatever event the statement names. SQLite fires it once
        // per inserted row, where SQL Server fires once per statement with all new rows in the
        // inserted table.
        try { Run($"CREATE TRIGGER \"{toks[2].Text}\" AFTER INSERT ON \"{toks[4].Text}\" BEGIN {new Rewriter(this, store, null).Rewrite(toks.GetRange(a + 1, toks.Count - a - 1))}; END"); }
        catch (SqliteException e) { throw Translate(e); }
    }

    public long RowCountValue => rowCount;

    /// <summary>Converts a value to what a variable or parameter of the T-SQL type holds.</summary>
    public static object Coerce(string type, object v)
    {
        if (v == null || v is DBNull) return null;
        string t = type.ToLowerInvariant();
        int paren = t.IndexOf('(');
        if (paren >= 0) t = t.Substring(0, paren);
        try
        {
            switch (t)
            {
                case "int": case "bigint": case "smallint": case "tinyint":
                    // A fraction is cut off here, even from a string such as '1.5', which SQL
                    // Server rejects for an integer type with error 245.
                    return v switch { long l => l, double d => (long)Math.Truncate(d), string s => s.Contains('.') ? (long)Math.Truncate(double.Parse(s, CultureInfo.InvariantCulture)) : long.Parse(s.Trim()), _ => Convert.ToInt64(v) };
                case "bit":
                    // Any string other than 'true' or '1' gives 0 here, where SQL Server rejects
                    // text that is neither a number nor 'true' or 'false'.
                    return v is string sb ? (sb.Equals("true", StringComparison.OrdinalIgnoreCase) || sb == "1" ? 1L : 0L) : Convert.ToDouble(v) != 0 ? 1L : 0L;
                case "decimal": case "numeric": case "money": case "smallmoney": case "float": case "real":
                    return v is string ds ? double.Parse(ds, CultureInfo.InvariantCulture) : Convert.ToDouble(v);
                case "datetime": case "smalldatetime": case "datetime2":
                    return Functions.ToDate(v) is DateTime dt ? Functions.FormatDate(dt) : v;
                case "date":
                    return Functions.ToDate(v) is DateTime d1 ? d1.ToString("yyyy-MM-dd") : v;
                case "varbinary": case "binary": case "image":
                    return v;
            }
            if (Typing.IsText(t)) return v is double dd ? dd.ToString(CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture);
            return v;
        }
        catch (FormatException)
        {
            throw new SqlError(245, "Conversion failed when converting the value '" + v + "' to data type " + t + ".");
        }
    }
}

/// <summary>Chooses the TDS type of a result column: from its declared type, else from its values.</summary>
static class Typing
{
    public static bool IsText(string type)
    {
        string t = type.ToUpperInvariant();
        return t.Contains("CHAR") || t.Contains("TEXT") || t == "SYSNAME" || t == "UNIQUEIDENTIFIER" || t == "XML";
    }

    public static bool IsDecimal(string type)
    {
        string t = type.ToUpperInvariant();
        return t.StartsWith("DECIMAL") || t.StartsWith("NUMERIC") || t.Contains("MONEY");
    }

    public static void Settle(Column c, string decl, List<object[]> rows, int i, IDictionary<string, string> columns)
    {
        string d = (decl ?? "").ToUpperInvariant();
        if (d is "" or "INTEGER" or "REAL" or "TEXT" or "BLOB")
        {
            bool anyText = false, anyReal = false, anyBlob = false, anyInt = false, big = false;
            foreach (var r in rows)
            {
                switch (r[i])
                {
                    case long l: anyInt = true; if (l > int.MaxValue || l < int.MinValue) big = true; break;
                    case double: anyReal = true; break;
                    case string: anyText = true; break;
                    case byte[]: anyBlob = true; break;
                }
            }
            // A column with no declared type and only nulls becomes NVarChar here, whatever its
            // expression; SQL Server types it from the expression.
            c.Type = anyText ? ColType.NVarChar : anyBlob ? ColType.Binary : anyReal ? ColType.Decimal : anyInt ? (big ? ColType.BigInt : ColType.Int) : ColType.NVarChar;
            // SQL Server adds decimal columns exactly: a real value here comes from them (database/ has no FLOAT).
            if (c.Type == ColType.Decimal) c.Scale = ValueScale(rows, i, 0);
        }
        else if (d.Contains("BIGINT")) c.Type = ColType.BigInt;
        else if (d.Contains("INT")) c.Type = ColType.Int;
        else if (d.StartsWith("BIT")) c.Type = ColType.Bit;
        else if (IsDecimal(d))
        {
            // The reader gives the declared type without its size: the scale comes from the table's
            // column of that name, else from the values.
            c.Type = ColType.Decimal;
            c.Scale = d.Contains("MONEY") ? 4 : 0;
            string full = columns.TryGetValue(c.Name, out var f) ? f : "";
            int comma = full.IndexOf(',');
            if (comma > 0) c.Scale = int.Parse(full.Substring(comma + 1).TrimEnd(')', ' '));
            else c.Scale = ValueScale(rows, i, c.Scale);
        }
        else if (d.StartsWith("FLOAT") || d.StartsWith("REAL") || d.StartsWith("DOUBLE")) c.Type = ColType.Float;
        else if (d.Contains("DATE") || d.Contains("TIME")) c.Type = ColType.DateTime;
        else if (d.Contains("BINARY") || d.Contains("IMAGE")) c.Type = ColType.Binary;
        else c.Type = ColType.NVarChar;
        foreach (var r in rows) r[i] = Value(c, r[i]);
    }

    static int ValueScale(List<object[]> rows, int i, int scale)
    {
        foreach (var r in rows) if (r[i] != null) scale = Math.Max(scale, Math.Min(10, (int)((decimal.GetBits(Convert.ToDecimal(r[i], CultureInfo.InvariantCulture))[3] >> 16) & 0xFF)));
        return scale;
    }

    static object Value(Column c, object v)
    {
        if (v == null) return null;
        try
        {
            switch (c.Type)
            {
                case ColType.Int: case ColType.BigInt: case ColType.Bit:
                    long l = v is string s ? (long)double.Parse(s, CultureInfo.InvariantCulture) : Convert.ToInt64(v);
                    if (c.Type == ColType.Int && (l > int.MaxValue || l < int.MinValue)) c.Type = ColType.BigInt;
                    return l;
                case ColType.Float: return Convert.ToDouble(v, CultureInfo.InvariantCulture);
                case ColType.Decimal: return Convert.ToDecimal(v, CultureInfo.InvariantCulture);
                case ColType.DateTime: return Functions.ToDate(v);
                case ColType.Binary: return v as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(v));
                default: return v is double d ? d.ToString(CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }
        catch (Exception e) when (e is FormatException or OverflowException or InvalidCastException)
        {
            return null;
        }
    }
}
