// Stand-in for SQL Server: rewrites one T-SQL statement's tokens into SQLite SQL.
using System.Globalization;
using System.Text;

namespace SqlServerStandIn;

class Rewriter
{
    static readonly HashSet<string> TextFunctions = new(StringComparer.OrdinalIgnoreCase)
    {
        "LTRIM", "RTRIM", "TRIM", "SUBSTRING", "LEFT", "RIGHT", "REPLACE", "UPPER", "LOWER", "STR", "CHAR", "NCHAR",
        "NEWID", "REPLICATE", "SPACE", "CONCAT", "STUFF", "QUOTENAME", "DATENAME",
    };
    static readonly HashSet<string> PassThrough = new(StringComparer.OrdinalIgnoreCase) { "ISNULL", "IFNULL", "COALESCE", "MAX", "MIN", "IIF" };
    static readonly HashSet<string> Hints = new(StringComparer.OrdinalIgnoreCase)
    {
        "NOLOCK", "ROWLOCK", "UPDLOCK", "READPAST", "HOLDLOCK", "READUNCOMMITTED", "READCOMMITTED", "TABLOCK", "TABLOCKX", "XLOCK", "PAGLOCK", "NOWAIT",
    };
    static readonly HashSet<string> DateParts = new(StringComparer.OrdinalIgnoreCase) { "DATEADD", "DATEDIFF", "DATEPART", "DATENAME" };

    readonly Session session;
    readonly Store store;
    readonly Dictionary<string, Variable> vars;
    public readonly List<(string name, object value)> Parameters = new();
    List<Tok> t;
    HashSet<int> concat;
    readonly StringBuilder sb = new StringBuilder();
    readonly Dictionary<int, string> limits = new();
    int depth;

    public Rewriter(Session s, Store st, Dictionary<string, Variable> variables) { session = s; store = st; vars = variables; }

    public static string Join(List<Tok> toks)
    {
        var b = new StringBuilder();
        Tok prev = null;
        foreach (var tok in toks)
        {
            if (prev != null && prev.Kind != K.Dot && tok.Kind != K.Dot) b.Append(' ');
            b.Append(Text(tok));
            prev = tok;
        }
        return b.ToString();
    }

    static string Text(Tok tok) => tok.Kind switch
    {
        K.Str => "'" + tok.Text.Replace("'", "''") + "'",
        K.Quoted => "\"" + tok.Text.Replace("\"", "\"\"") + "\"",
        _ => tok.Text,
    };

    /// <summary>Drops database and dbo prefixes, table hints, and expands inline table functions.</summary>
    public List<Tok> CleanNames(List<Tok> toks)
    {
        var o = new List<Tok>();
        for (int i = 0; i < toks.Count; i++)
        {
            var tok = toks[i];
            Tok Next(int k) => i + k < toks.Count ? toks[i + k] : null;
            if (tok.Kind is K.Word or K.Quoted && Next(1)?.Kind == K.Dot)
            {
                if (Next(2)?.Kind == K.Dot) { i += 2; continue; }
                if (Next(2)?.Is("dbo") == true || (Next(2)?.Kind == K.Quoted && Next(2).Text.Equals("dbo", StringComparison.OrdinalIgnoreCase)) || tok.Text.Equals("dbo", StringComparison.OrdinalIgnoreCase))
                {
                    i += 1;
                    continue;
                }
            }
            if (tok.Kind == K.Dot && o.Count == 0) continue;
            if (tok.Kind == K.Dot && o.Count > 0 && o[^1].Kind == K.Dot) continue;
            if ((tok.Is("WITH") && Next(1)?.Kind == K.LP && Next(2) != null && Hints.Contains(Next(2).Text)) || (tok.Kind == K.LP && Next(1) != null && Hints.Contains(Next(1).Text) && Next(2)?.Kind is K.RP or K.Comma))
            {
                int close = toks.FindIndex(i, x => x.Kind == K.RP);
                i = close;
                continue;
            }
            if (tok.Kind == K.Word && Next(1)?.Kind == K.LP && store.Procs.TryGetValue(tok.Text, out var f) && f.InlineSelect != null)
            {
                int close = Close(toks, i + 1);
                var args = SplitArgs(toks, i + 2, close);
                o.Add(new Tok(K.LP, "("));
                foreach (var x in CleanNames(f.InlineSelect))
                {
                    int a = x.Kind == K.Var ? f.Params.FindIndex(p => p.Name.Equals(x.Text, StringComparison.OrdinalIgnoreCase)) : -1;
                    if (a < 0) { o.Add(x); continue; }
                    o.Add(new Tok(K.LP, "("));
                    o.AddRange(a < args.Count ? args[a] : new List<Tok> { new Tok(K.Word, "NULL") });
                    o.Add(new Tok(K.RP, ")"));
                }
                o.Add(new Tok(K.RP, ")"));
                i = close;
                if (!(Next(1)?.Kind is K.Word or K.Quoted) || Next(1).Is("WHERE") || Next(1).Is("ON") || Next(1).Is("JOIN"))
                    o.Add(new Tok(K.Word, f.Name));
                continue;
            }
            o.Add(tok);
        }
        return o;
    }

    static int Close(List<Tok> toks, int open)
    {
        int d = 0;
        for (int i = open; i < toks.Count; i++)
        {
            if (toks[i].Kind == K.LP) d++;
            if (toks[i].Kind == K.RP && --d == 0) return i;
        }
        throw new SqlError(102, "Incorrect syntax: unbalanced parentheses.");
    }

    static int Open(List<Tok> toks, int close)
    {
        int d = 0;
        for (int i = close; i >= 0; i--)
        {
            if (toks[i].Kind == K.RP) d++;
            if (toks[i].Kind == K.LP && --d == 0) return i;
        }
        return 0;
    }

    static List<List<Tok>> SplitArgs(List<Tok> toks, int from, int to)
    {
        var parts = new List<List<Tok>>();
        var cur = new List<Tok>();
        int d = 0;
        for (int i = from; i < to; i++)
        {
            if (toks[i].Kind == K.LP) d++;
            if (toks[i].Kind == K.RP) d--;
            if (toks[i].Kind == K.Comma && d == 0) { parts.Add(cur); cur = new List<Tok>(); continue; }
            cur.Add(toks[i]);
        }
        if (cur.Count > 0 || parts.Count > 0) parts.Add(cur);
        return parts;
    }

    public string Rewrite(List<Tok> toks)
    {
        t = CleanNames(toks);
        concat = new HashSet<int>();
        for (int i = 1; i + 1 < t.Count; i++)
            if (t[i].IsOp("+") && OperandEnds(t[i - 1]) && (Texty(i - 1, true) || Texty(i + 1, false)) && !Numeric(i - 1, true) && !Numeric(i + 1, false)) concat.Add(i);
        Emit(0, t.Count);
        if (limits.TryGetValue(0, out var lim)) sb.Append(" LIMIT ").Append(lim);
        return sb.ToString();
    }

    static bool OperandEnds(Tok x) => x.Kind is K.Str or K.Num or K.Var or K.Quoted or K.RP ||
        (x.Kind == K.Word && !(x.Is("SELECT") || x.Is("WHERE") || x.Is("AND") || x.Is("OR") || x.Is("THEN") || x.Is("ELSE") || x.Is("WHEN") || x.Is("ON") || x.Is("SET") || x.Is("RETURN") || x.Is("NOT")));

    bool TypeIsText(string type) => type != null && Typing.IsText(type);

    static bool TypeIsNumber(string type)
    {
        string d = type?.ToUpperInvariant() ?? "";
        return d.Contains("INT") || d.Contains("DEC") || d.Contains("NUMERIC") || d.Contains("FLOAT") || d.Contains("MONEY") || d.StartsWith("REAL") || d.StartsWith("BIT");
    }

    /// <summary>Whether the operand ending (left) or starting (right) at i is a number: SQL Server then converts a string beside it.</summary>
    bool Numeric(int i, bool left)
    {
        if (i < 0 || i >= t.Count) return false;
        var x = t[i];
        switch (x.Kind)
        {
            case K.Num: return true;
            case K.Var: return vars != null && vars.TryGetValue(x.Text, out var v) && (v.Type != null ? TypeIsNumber(v.Type) : v.Value is long or double);
            case K.Word: case K.Quoted:
                if (!left && i + 1 < t.Count && t[i + 1].Kind == K.Dot) return Numeric(i + 2, false);
                if (!left && i + 1 < t.Count && t[i + 1].Kind == K.LP) return false;
                return TypeIsNumber(ColumnType(x.Text));
        }
        return false;
    }

    static bool Comparison(Tok x) => x.Kind == K.Op && x.Text is "=" or "<>" or "!=" or "<" or ">" or "<=" or ">=";

    string ColumnType(string name) => store.ColumnTypes.TryGetValue(name, out var d) ? d : null;

    /// <summary>Whether the operand ending (left) or starting (right) at i is a string.</summary>
    bool Texty(int i, bool left)
    {
        if (i < 0 || i >= t.Count) return false;
        var x = t[i];
        switch (x.Kind)
        {
            case K.Str: return true;
            case K.Num: return false;
            case K.Var:
                if (vars != null && vars.TryGetValue(x.Text, out var v)) return TypeIsText(v.Type) || (v.Type == null && v.Value is string);
                return false;
            case K.Word: case K.Quoted:
                if (!left && i + 1 < t.Count && t[i + 1].Kind == K.Dot) return Texty(i + 2, false);
                if (!left && i + 1 < t.Count && t[i + 1].Kind == K.LP) return FunctionTexty(i, Close(t, i + 1));
                return TypeIsText(ColumnType(x.Text));
            case K.RP:
                if (!left) return false;
                int open = Open(t, i);
                if (open > 0 && t[open - 1].Kind == K.Word) return FunctionTexty(open - 1, i);
                return Texty(i - 1, true);
            case K.LP:
                return !left && Texty(i + 1, false);
        }
        return false;
    }

    bool FunctionTexty(int name, int close)
    {
        var fn = t[name];
        if (TextFunctions.Contains(fn.Text)) return true;
        if (fn.Is("CONVERT")) return Typing.IsText(t[name + 2].Text);
        if (fn.Is("CAST"))
        {
            int a = t.FindLastIndex(close, close - name, x => x.Is("AS"));
            return a > 0 && Typing.IsText(t[a + 1].Text);
        }
        if (PassThrough.Contains(fn.Text))
        {
            foreach (var arg in SplitArgs(t, name + 2, close))
                if (arg.Count == 1 && (arg[0].Kind == K.Str || (arg[0].Kind is K.Word or K.Quoted && TypeIsText(ColumnType(arg[0].Text))) ||
                    (arg[0].Kind == K.Var && vars != null && vars.TryGetValue(arg[0].Text, out var v) && TypeIsText(v.Type)))) return true;
        }
        if (store.Procs.TryGetValue(fn.Text, out var f) && f.IsFunction) return false;
        return false;
    }

    void Emit(int from, int to)
    {
        for (int i = from; i < to; i++)
        {
            var x = t[i];
            Tok next = i + 1 < t.Count ? t[i + 1] : null;
            if (sb.Length > 0 && x.Kind != K.Dot && !(i > 0 && t[i - 1].Kind == K.Dot)) sb.Append(' ');
            switch (x.Kind)
            {
                case K.LP: depth++; sb.Append('('); continue;
                case K.RP:
                    if (limits.Remove(depth, out var lim)) sb.Append(" LIMIT ").Append(lim).Append(' ');
                    depth--;
                    sb.Append(')');
                    continue;
                case K.Op:
                    sb.Append(concat.Contains(i) ? "||" : x.Text);
                    continue;
                case K.Var:
                    CheckComparison(i);
                    // A string compared with a number is compared as a number.
                    bool cast = Texty(i, true) && ((i >= 2 && Comparison(t[i - 1]) && Numeric(i - 2, true)) || (i + 2 < t.Count && Comparison(t[i + 1]) && Numeric(i + 2, false)));
                    if (cast) sb.Append("CAST(");
                    EmitVariable(x);
                    if (cast) sb.Append(" AS NUMERIC)");
                    continue;
                case K.Word:
                    break;
                default:
                    sb.Append(Text(x));
                    continue;
            }
            string u = x.Upper;
            if (u == "TOP" && i > 0 && (t[i - 1].Is("SELECT") || t[i - 1].Is("DISTINCT")))
            {
                int end = i + 2;
                string count;
                if (next.Kind == K.LP)
                {
                    end = Close(t, i + 1) + 1;
                    var inner = new Rewriter(session, store, vars);
                    count = "(" + inner.Rewrite(t.GetRange(i + 2, end - i - 3)) + ")";
                    Parameters.AddRange(inner.Parameters);
                }
                else count = next.Kind == K.Var ? "@" + next.Text.Substring(1).ToLowerInvariant() : next.Text;
                if (next.Kind == K.Var) EmitVariableParam(next);
                if (end < t.Count && t[end].Is("PERCENT")) end++;
                else limits[depth] = count;
                i = end - 1;
                continue;
            }
            if (u == "INSERT" && next != null && !next.Is("INTO")) { sb.Append("INSERT INTO"); continue; }
            if (u == "DELETE" && i == 0 && next != null && !next.Is("FROM"))
            {
                if (i + 2 < t.Count && t[i + 2].Is("FROM"))
                {
                    EmitDeleteJoin(i);
                    return;
                }
                sb.Append("DELETE FROM");
                continue;
            }
            if (next?.Kind == K.LP)
            {
                int close = Close(t, i + 1);
                switch (u)
                {
                    case "ISNULL": sb.Append("IFNULL"); continue;
                    case "GETDATE": case "SYSDATETIME": sb.Append("datetime('now','localtime')"); i = close; continue;
                    case "GETUTCDATE": sb.Append("datetime('now')"); i = close; continue;
                    case "NEWID": sb.Append("lower(hex(randomblob(16)))"); i = close; continue;
                    case "SUBSTRING": sb.Append("substr"); continue;
                    case "LEFT": sb.Append("tsql_left"); continue;
                    case "RIGHT": sb.Append("tsql_right"); continue;
                    case "SCOPE_IDENTITY": sb.Append("last_insert_rowid()"); i = close; continue;
                    case "CONVERT":
                    {
                        int comma = i + 2, level = 0;
                        for (; comma < close && !(level == 0 && t[comma].Kind == K.Comma); comma++)
                            level += t[comma].Kind == K.LP ? 1 : t[comma].Kind == K.RP ? -1 : 0;
                        sb.Append("tsql_convert('").Append(string.Join("", t.GetRange(i + 2, comma - i - 2).Select(y => y.Text))).Append("'");
                        depth++;
                        Emit(comma, close);
                        depth--;
                        sb.Append(')');
                        i = close;
                        continue;
                    }
                    case "CAST":
                    {
                        int a = t.FindLastIndex(close, close - i, y => y.Is("AS"));
                        sb.Append("tsql_convert('").Append(string.Join("", t.GetRange(a + 1, close - a - 1).Select(y => y.Text))).Append("',");
                        depth++;
                        Emit(i + 2, a);
                        depth--;
                        sb.Append(')');
                        i = close;
                        continue;
                    }
                }
                if (DateParts.Contains(u))
                {
                    sb.Append(u.ToLowerInvariant()).Append("('").Append(t[i + 2].Text).Append("'");
                    depth++;
                    Emit(i + 3, close);
                    depth--;
                    sb.Append(')');
                    i = close;
                    continue;
                }
            }
            sb.Append(x.Text);
        }
    }

    /// <summary>DELETE a FROM t a JOIN ... WHERE ... deletes the rows of t that the join finds.</summary>
    void EmitDeleteJoin(int i)
    {
        string target = t[i + 1].Text;
        string table = t[i + 3].Text;
        string alias = i + 4 < t.Count && (t[i + 4].Kind is K.Word or K.Quoted) && !t[i + 4].Is("WHERE") && !t[i + 4].Is("INNER") && !t[i + 4].Is("JOIN") && !t[i + 4].Is("LEFT") ? t[i + 4].Text : table;
        if (alias.Equals("AS", StringComparison.OrdinalIgnoreCase)) alias = t[i + 5].Text;
        sb.Append("DELETE FROM \"").Append(table).Append("\" WHERE rowid IN (SELECT \"").Append(target.Equals(table, StringComparison.OrdinalIgnoreCase) ? alias : target).Append("\".rowid FROM");
        depth++;
        Emit(i + 3, t.Count);
        depth--;
        sb.Append(')');
    }

    /// <summary>
    /// As SQL Server does, a numeric column compared with a string that is no number fails
    /// (error 8114) instead of matching nothing.
    /// </summary>
    void CheckComparison(int i)
    {
        Tok col = null;
        if (i >= 2 && Comparison(t[i - 1]) && t[i - 2].Kind is K.Word or K.Quoted) col = t[i - 2];
        else if (i + 2 < t.Count && Comparison(t[i + 1]) && t[i + 2].Kind is K.Word or K.Quoted)
            col = i + 4 < t.Count && t[i + 3].Kind == K.Dot ? t[i + 4] : t[i + 2];
        string decl = col == null ? null : ColumnType(col.Text)?.ToUpperInvariant();
        if (decl == null || !TypeIsNumber(decl)) return;
        if (vars != null && vars.TryGetValue(t[i].Text, out var v) && v.Value is string s && s.Trim().Length > 0 &&
            !double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
            throw new SqlError(8114, "Error converting data type nvarchar to " + decl.Split('(')[0].ToLowerInvariant() + ".");
    }

    void EmitVariable(Tok x)
    {
        string name = x.Text;
        if (name.StartsWith("@@") && (vars == null || !vars.ContainsKey(name)))
        {
            switch (name.ToUpperInvariant())
            {
                case "@@ROWCOUNT": sb.Append(session.RowCountValue); return;
                case "@@IDENTITY": sb.Append("last_insert_rowid()"); return;
                case "@@TRANCOUNT": sb.Append(session.InTran ? 1 : 0); return;
                default: sb.Append('0'); return;
            }
        }
        sb.Append('@').Append(name.Substring(1).ToLowerInvariant());
        EmitVariableParam(x);
    }

    void EmitVariableParam(Tok x)
    {
        string key = "@" + x.Text.Substring(1).ToLowerInvariant();
        if (Parameters.Any(p => p.name == key)) return;
        if (vars == null || !vars.TryGetValue(x.Text, out var v))
            throw new SqlError(137, "Must declare the scalar variable \"" + x.Text + "\".");
        Parameters.Add((key, v.Value));
    }
}

/// <summary>T-SQL functions that SQLite lacks, registered on each connection.</summary>
static class Functions
{
    public static string FormatDate(DateTime d) => d.ToString(d.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

    public static DateTime? ToDate(object v)
    {
        if (v is DateTime dt) return dt;
        if (v is string s && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)) return d;
        if (v is string s8 && s8.Length == 8 && DateTime.TryParseExact(s8, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d8)) return d8;
        return null;
    }

    static string Part(object p) => Convert.ToString(p).ToLowerInvariant() switch
    {
        "year" or "yy" or "yyyy" => "year",
        "quarter" or "qq" or "q" => "quarter",
        "month" or "mm" or "m" => "month",
        "day" or "dd" or "d" or "dayofyear" or "dy" or "y" => "day",
        "week" or "wk" or "ww" => "week",
        "weekday" or "dw" => "weekday",
        "hour" or "hh" => "hour",
        "minute" or "mi" or "n" => "minute",
        "second" or "ss" or "s" => "second",
        _ => "millisecond",
    };

    static object DateAdd(object part, object n, object d)
    {
        if (n == null || ToDate(d) is not DateTime dt) return null;
        double k = Convert.ToDouble(n, CultureInfo.InvariantCulture);
        int i = (int)k;
        return FormatDate(Part(part) switch
        {
            "year" => dt.AddYears(i), "quarter" => dt.AddMonths(3 * i), "month" => dt.AddMonths(i), "day" => dt.AddDays(i),
            "week" => dt.AddDays(7 * i), "weekday" => dt.AddDays(i), "hour" => dt.AddHours(k), "minute" => dt.AddMinutes(k),
            "second" => dt.AddSeconds(k), _ => dt.AddMilliseconds(k),
        });
    }

    static object DateDiff(object part, object a, object b)
    {
        if (ToDate(a) is not DateTime x || ToDate(b) is not DateTime y) return null;
        return Part(part) switch
        {
            "year" => (long)(y.Year - x.Year),
            "quarter" => (long)((y.Year - x.Year) * 4 + (y.Month - 1) / 3 - (x.Month - 1) / 3),
            "month" => (long)((y.Year - x.Year) * 12 + y.Month - x.Month),
            "day" or "weekday" => (long)(y.Date - x.Date).TotalDays,
            "week" => (long)((y.Date.AddDays(-(int)y.DayOfWeek) - x.Date.AddDays(-(int)x.DayOfWeek)).TotalDays / 7),
            "hour" => (long)(Trunc(y, TimeSpan.TicksPerHour) - Trunc(x, TimeSpan.TicksPerHour)) / TimeSpan.TicksPerHour,
            "minute" => (long)(Trunc(y, TimeSpan.TicksPerMinute) - Trunc(x, TimeSpan.TicksPerMinute)) / TimeSpan.TicksPerMinute,
            "second" => (long)(Trunc(y, TimeSpan.TicksPerSecond) - Trunc(x, TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond,
            _ => (long)(y - x).TotalMilliseconds,
        };
    }

    static long Trunc(DateTime d, long unit) => d.Ticks / unit * unit;

    static object DatePart(object part, object d)
    {
        if (ToDate(d) is not DateTime x) return null;
        return Part(part) switch
        {
            "year" => (long)x.Year, "quarter" => (long)((x.Month - 1) / 3 + 1), "month" => (long)x.Month, "day" => (long)x.Day,
            "week" => (long)CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(x, CalendarWeekRule.FirstDay, DayOfWeek.Sunday),
            "weekday" => (long)x.DayOfWeek + 1, "hour" => (long)x.Hour, "minute" => (long)x.Minute, "second" => (long)x.Second,
            _ => (long)x.Millisecond,
        };
    }

    /// <summary>CONVERT(type, value[, style]) and CAST(value AS type).</summary>
    static object ConvertTo(object type, object v, object style)
    {
        if (v == null) return null;
        string t = Convert.ToString(type).ToLowerInvariant();
        int paren = t.IndexOf('(');
        int length = -1;
        if (paren > 0)
        {
            var size = t.Substring(paren + 1).TrimEnd(')').Split(',');
            int.TryParse(size[0], out length);
            if (t.StartsWith("decimal") || t.StartsWith("numeric"))
            {
                int scale = size.Length > 1 ? int.Parse(size[1]) : 0;
                return Math.Round(Convert.ToDouble(v, CultureInfo.InvariantCulture), scale, MidpointRounding.AwayFromZero);
            }
            t = t.Substring(0, paren);
        }
        if (Typing.IsText(t))
        {
            string s;
            if (style != null && ToDate(v) is DateTime d)
                s = Convert.ToInt32(style) switch
                {
                    112 => d.ToString("yyyyMMdd"), 108 => d.ToString("HH:mm:ss"), 23 => d.ToString("yyyy-MM-dd"),
                    121 or 21 => d.ToString("yyyy-MM-dd HH:mm:ss.fff"), 111 => d.ToString("yyyy/MM/dd"), _ => d.ToString("yyyy-MM-dd HH:mm:ss"),
                };
            else s = v is double dbl ? dbl.ToString(CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture);
            return length > 0 && s.Length > length ? s.Substring(0, length) : s;
        }
        if (t is "datetime" or "smalldatetime" or "datetime2") return ToDate(v) is DateTime dt ? FormatDate(dt) : null;
        if (t == "date") return ToDate(v) is DateTime da ? da.ToString("yyyy-MM-dd") : null;
        return Session.Coerce(t, v);
    }

    public static void Register(Microsoft.Data.Sqlite.SqliteConnection db)
    {
        db.CreateFunction("tsql_convert", (object[] a) => ConvertTo(a[0], a[1], a.Length > 2 ? a[2] : null), true);
        db.CreateFunction("dateadd", (object p, object n, object d) => DateAdd(p, n, d), true);
        db.CreateFunction("datediff", (object p, object a, object b) => DateDiff(p, a, b), true);
        db.CreateFunction("datepart", (object p, object d) => DatePart(p, d), true);
        db.CreateFunction("datename", (object p, object d) => Convert.ToString(DatePart(p, d)), true);
        db.CreateFunction("year", (object d) => DatePart("year", d), true);
        db.CreateFunction("month", (object d) => DatePart("month", d), true);
        db.CreateFunction("day", (object d) => DatePart("day", d), true);
        db.CreateFunction("len", (object s) => s == null ? null : (object)(long)Convert.ToString(s, CultureInfo.InvariantCulture).TrimEnd(' ').Length, true);
        db.CreateFunction("charindex", (object[] a) => a[0] == null || a[1] == null ? null :
            (object)(long)(Convert.ToString(a[1]).IndexOf(Convert.ToString(a[0]), a.Length > 2 ? Math.Max(Convert.ToInt32(a[2]) - 1, 0) : 0, StringComparison.OrdinalIgnoreCase) + 1), true);
        db.CreateFunction("tsql_left", (object s, object n) => s == null ? null : Convert.ToString(s, CultureInfo.InvariantCulture) is var x && x.Length > Convert.ToInt32(n) ? x.Substring(0, Convert.ToInt32(n)) : Convert.ToString(s, CultureInfo.InvariantCulture), true);
        db.CreateFunction("tsql_right", (object s, object n) => s == null ? null : Convert.ToString(s, CultureInfo.InvariantCulture) is var x && x.Length > Convert.ToInt32(n) ? x.Substring(x.Length - Convert.ToInt32(n)) : Convert.ToString(s, CultureInfo.InvariantCulture), true);
        db.CreateFunction("ceiling", (object x) => x == null ? null : (object)Math.Ceiling(Convert.ToDouble(x, CultureInfo.InvariantCulture)), true);
        db.CreateFunction("floor", (object x) => x == null ? null : (object)Math.Floor(Convert.ToDouble(x, CultureInfo.InvariantCulture)), true);
        db.CreateFunction("isnumeric", (object x) => x is long or double || double.TryParse(Convert.ToString(x), NumberStyles.Any, CultureInfo.InvariantCulture, out _) ? 1L : 0L, true);
        db.CreateFunction("replicate", (object s, object n) => s == null ? null : string.Concat(Enumerable.Repeat(Convert.ToString(s), Math.Max(Convert.ToInt32(n), 0))), true);
        db.CreateFunction("space", (object n) => new string(' ', Math.Max(Convert.ToInt32(n), 0)), true);
    }
}
