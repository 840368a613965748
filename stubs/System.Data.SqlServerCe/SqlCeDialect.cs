// Part of the SQL Server Compact stand-in: rewrites SQL written for SQL CE (the program's own
// statements, its schema scripts, and what LINQ to SQL writes in its SQL CE mode) into SQLite's
// dialect. Literals, [bracketed] names and parameters are kept as they are.
//
// Statements:
//   CREATE TABLE         column IDENTITY[(s,i)] -> INTEGER PRIMARY KEY AUTOINCREMENT (the table's
//                        PRIMARY KEY constraint on that column is dropped); text columns get
//                        COLLATE NOCASE (SQL CE compares text case-insensitively); ROWGUIDCOL,
//                        CLUSTERED/NONCLUSTERED dropped; DEFAULT f(...) is parenthesised.
//   ALTER TABLE t ADD c type[, c2 type2]     -> one ALTER TABLE t ADD COLUMN a column
//   ALTER TABLE t ADD CONSTRAINT n PRIMARY KEY|UNIQUE (cols) -> CREATE UNIQUE INDEX n ON t (cols)
//   ALTER TABLE t ADD CONSTRAINT n FOREIGN KEY ... / CHECK ... -> nothing (SQLite does not
//                        enforce foreign keys here; foreign keys written inside CREATE TABLE are
//                        kept but not enforced either)
//   ALTER TABLE t DROP CONSTRAINT n          -> DROP INDEX IF EXISTS n
//   ALTER TABLE t ALTER COLUMN c IDENTITY (s,i) -> the table's AUTOINCREMENT counter restarts at s
//   ALTER TABLE t ALTER COLUMN c <type|SET DEFAULT|DROP DEFAULT> -> nothing (SQLite column types
//                        are affinities; the data stays as it is)
//   ALTER TABLE t DROP COLUMN c              -> as is (SQLite 3.35+)
//   CREATE [UNIQUE] [NON]CLUSTERED INDEX     -> CLUSTERED/NONCLUSTERED dropped
//   DROP INDEX t.i                           -> DROP INDEX i
// Expressions:
//   SELECT [DISTINCT] TOP (n) / TOP n ...    -> SELECT [DISTINCT] ... LIMIT n (per sub-select)
//   @@IDENTITY -> last_insert_rowid();  CONVERT(type, x[, style]) and CAST(x AS type) -> CAST to
//   SQLite's INTEGER/REAL/TEXT, or x itself for datetime/uniqueidentifier; (MAX) lengths dropped;
//   N'text' -> 'text'; LEN(x) -> length(rtrim(x)); ISNULL -> ifnull; SUBSTRING/LEFT/RIGHT -> substr;
//   CHARINDEX(a, b[, s]) -> instr (case-insensitive); DATALENGTH(x) (text counts 2 bytes a
//   character); GETDATE() -> local now; GETUTCDATE();
//   NEWID() -> randomblob(16); DATEPART(part, x); DATEADD(part, n, x);
//   INFORMATION_SCHEMA.TABLES / COLUMNS / REFERENTIAL_CONSTRAINTS -> temporary views over SQLite's
//   catalogue (see CreateInformationSchema).
// Not rewritten: '+' between strings (SQLite concatenates with ||), APPLY, OFFSET/FETCH.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    internal static class SqlCeDialect
    {
        private enum Kind { Space, Comment, String, Ident, Word, Number, Param, Punct }

        private sealed class Tok
        {
            public Kind Kind;
            public string Text;

            public Tok(Kind kind, string text)
            {
                Kind = kind;
                Text = text;
            }

            public bool Is(string word)
            {
                return Kind == Kind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
            }

            public bool IsPunct(string p)
            {
                return Kind == Kind.Punct && Text == p;
            }

            public bool Significant
            {
                get { return Kind != Kind.Space && Kind != Kind.Comment; }
            }
        }

        private static readonly HashSet<string> TextTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "nvarchar", "nchar", "ntext", "varchar", "char", "text", "national"
        };

        public static string Rewrite(string sql)
        {
            var toks = Tokenize(sql ?? "");
            var statements = new List<string>();
            foreach (var stmt in SplitTop(toks, ";"))
            {
                if (!stmt.Any(t => t.Significant))
                    continue;
                string s = RewriteStatement(stmt).Trim();
                if (s.Length > 0)
                    statements.Add(s);
            }
            return string.Join(";\n", statements);
        }

        // ---------------------------------------------------------------- tokens

        private static List<Tok> Tokenize(string sql)
        {
            var list = new List<Tok>();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    while (i < n && char.IsWhiteSpace(sql[i])) i++;
                    list.Add(new Tok(Kind.Space, sql.Substring(start, i - start)));
                }
                else if (c == '-' && i + 1 < n && sql[i + 1] == '-')
                {
                    while (i < n && sql[i] != '\n') i++;
                    list.Add(new Tok(Kind.Comment, sql.Substring(start, i - start)));
                }
                else if (c == '/' && i + 1 < n && sql[i + 1] == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? n : end + 2;
                    list.Add(new Tok(Kind.Comment, sql.Substring(start, i - start)));
                }
                else if ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\'')
                {
                    // N'text': SQLite strings are Unicode already.
                    i = ReadQuoted(sql, i + 1, '\'', '\'');
                    list.Add(new Tok(Kind.String, sql.Substring(start + 1, i - start - 1)));
                }
                else if (c == '\'')
                {
                    i = ReadQuoted(sql, i, '\'', '\'');
                    list.Add(new Tok(Kind.String, sql.Substring(start, i - start)));
                }
                else if (c == '[')
                {
                    i = ReadQuoted(sql, i, '[', ']');
                    list.Add(new Tok(Kind.Ident, sql.Substring(start, i - start)));
                }
                else if (c == '"')
                {
                    i = ReadQuoted(sql, i, '"', '"');
                    list.Add(new Tok(Kind.Ident, sql.Substring(start, i - start)));
                }
                else if (c == '@')
                {
                    i++;
                    while (i < n && (sql[i] == '@' || IsWordChar(sql[i]))) i++;
                    list.Add(new Tok(Kind.Param, sql.Substring(start, i - start)));
                }
                else if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    while (i < n && IsWordChar(sql[i])) i++;
                    list.Add(new Tok(Kind.Word, sql.Substring(start, i - start)));
                }
                else if (char.IsDigit(c) || c == '.' && i + 1 < n && char.IsDigit(sql[i + 1]))
                {
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '.')) i++;
                    list.Add(new Tok(Kind.Number, sql.Substring(start, i - start)));
                }
                else
                {
                    i++;
                    list.Add(new Tok(Kind.Punct, c.ToString()));
                }
            }
            return list;
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#';
        }

        private static int ReadQuoted(string sql, int i, char open, char close)
        {
            i++;
            while (i < sql.Length)
            {
                if (sql[i] == close)
                {
                    if (i + 1 < sql.Length && sql[i + 1] == close)
                    {
                        i += 2;
                        continue;
                    }
                    return i + 1;
                }
                i++;
            }
            return i;
        }

        /// <summary>Splits at a punctuation mark outside parentheses.</summary>
        private static List<List<Tok>> SplitTop(List<Tok> toks, string separator)
        {
            var parts = new List<List<Tok>>();
            var cur = new List<Tok>();
            int depth = 0;
            foreach (var t in toks)
            {
                if (t.IsPunct("(")) depth++;
                else if (t.IsPunct(")")) depth--;
                if (depth == 0 && t.IsPunct(separator))
                {
                    parts.Add(cur);
                    cur = new List<Tok>();
                    continue;
                }
                cur.Add(t);
            }
            parts.Add(cur);
            return parts;
        }

        private static int NextSig(List<Tok> toks, int i)
        {
            while (i < toks.Count && !toks[i].Significant) i++;
            return i;
        }

        private static int Match(List<Tok> toks, int open)
        {
            int depth = 0;
            for (int i = open; i < toks.Count; i++)
            {
                if (toks[i].IsPunct("(")) depth++;
                else if (toks[i].IsPunct(")") && --depth == 0) return i;
            }
            return toks.Count - 1;
        }

        private static List<Tok> Range(List<Tok> toks, int from, int to)
        {
            return toks.GetRange(from, Math.Max(0, to - from));
        }

        private static List<Tok> Sig(List<Tok> toks)
        {
            return toks.Where(t => t.Significant).ToList();
        }

        private static string Raw(IEnumerable<Tok> toks)
        {
            var sb = new StringBuilder();
            foreach (var t in toks) sb.Append(t.Text);
            return sb.ToString();
        }

        private static string Unquote(string name)
        {
            name = name.Trim();
            if (name.StartsWith("[") && name.EndsWith("]")) return name.Substring(1, name.Length - 2).Replace("]]", "]");
            if (name.StartsWith("\"") && name.EndsWith("\"")) return name.Substring(1, name.Length - 2).Replace("\"\"", "\"");
            return name;
        }

        private static string Literal(string s)
        {
            return "'" + s.Replace("'", "''") + "'";
        }

        // ---------------------------------------------------------------- statements

        private static string RewriteStatement(List<Tok> toks)
        {
            var sig = Sig(toks);
            if (sig.Count >= 2 && sig[0].Is("CREATE") && sig[1].Is("TABLE"))
                return RewriteCreateTable(toks);
            if (sig.Count >= 3 && sig[0].Is("ALTER") && sig[1].Is("TABLE"))
                return RewriteAlterTable(toks);
            if (sig.Count >= 2 && sig[0].Is("CREATE") && sig.Take(4).Any(t => t.Is("INDEX")))
                return RewriteExpr(toks.Where(t => !t.Is("CLUSTERED") && !t.Is("NONCLUSTERED")).ToList());
            if (sig.Count == 5 && sig[0].Is("DROP") && sig[1].Is("INDEX") && sig[3].IsPunct("."))
                return "DROP INDEX " + sig[4].Text;
            return RewriteExpr(toks);
        }

        private static string RewriteCreateTable(List<Tok> toks)
        {
            int open = toks.FindIndex(t => t.IsPunct("("));
            if (open < 0)
                return RewriteExpr(toks);
            int close = Match(toks, open);
            string head = Raw(Range(toks, 0, open));
            var items = SplitTop(Range(toks, open + 1, close), ",");

            // Which column is the identity column (it becomes SQLite's AUTOINCREMENT rowid).
            string identity = null;
            foreach (var item in items)
            {
                var s = Sig(item);
                if (s.Count > 0 && !IsTableConstraint(s[0]) && s.Any(t => t.Is("IDENTITY")))
                    identity = Unquote(s[0].Text);
            }

            var outItems = new List<string>();
            foreach (var item in items)
            {
                var s = Sig(item);
                if (s.Count == 0)
                    continue;
                if (IsTableConstraint(s[0]))
                {
                    int pk = s.FindIndex(t => t.Is("PRIMARY"));
                    if (identity != null && pk >= 0)
                    {
                        var cols = ColumnList(s, pk);
                        if (cols.Count == 1 && string.Equals(cols[0], identity, StringComparison.OrdinalIgnoreCase))
                            continue;
                    }
                    outItems.Add(RewriteExpr(item.Where(t => !t.Is("CLUSTERED") && !t.Is("NONCLUSTERED")).ToList()).Trim());
                }
                else
                {
                    outItems.Add(RewriteColumnDef(item));
                }
            }
            return head.TrimEnd() + " (\n    " + string.Join(",\n    ", outItems) + "\n)" + RewriteExpr(Range(toks, close + 1, toks.Count));
        }

        private static bool IsTableConstraint(Tok t)
        {
            return t.Is("CONSTRAINT") || t.Is("PRIMARY") || t.Is("UNIQUE") || t.Is("FOREIGN") || t.Is("CHECK");
        }

        /// <summary>The column names in the parentheses after the keyword at sig[from].</summary>
        private static List<string> ColumnList(List<Tok> sig, int from)
        {
            var cols = new List<string>();
            int open = sig.FindIndex(from, t => t.IsPunct("("));
            if (open < 0)
                return cols;
            for (int i = open + 1; i < sig.Count && !sig[i].IsPunct(")"); i++)
                if (sig[i].Kind == Kind.Word || sig[i].Kind == Kind.Ident)
                    if (!sig[i].Is("ASC") && !sig[i].Is("DESC"))
                        cols.Add(Unquote(sig[i].Text));
            return cols;
        }

        /// <summary>A SQL CE column definition as SQLite's.</summary>
        private static string RewriteColumnDef(List<Tok> item)
        {
            int nameAt = NextSig(item, 0);
            string name = item[nameAt].Text;
            int typeAt = NextSig(item, nameAt + 1);
            if (typeAt >= item.Count)
                return name;
            int afterType = typeAt + 1;
            string typeWord = item[typeAt].Text;
            // Two-word types (national character varying ...) are left to SQLite's affinity rules.
            int p = NextSig(item, afterType);
            if (p < item.Count && item[p].IsPunct("("))
                afterType = Match(item, p) + 1;
            string type = RewriteExpr(Range(item, typeAt, afterType)).Trim();

            bool identity = false;
            bool collate = false;
            var rest = new List<Tok>();
            for (int i = afterType; i < item.Count; i++)
            {
                var t = item[i];
                if (t.Is("IDENTITY"))
                {
                    identity = true;
                    // The seed and increment in IDENTITY(s, i) are skipped along with their
                    // parentheses. So IDENTITY(100, 5) numbers rows 1, 2, 3 here, where SQL Server
                    // Compact gives 100, 105, 110.
                    int q = NextSig(item, i + 1);
                    if (q < item.Count && item[q].IsPunct("("))
                        i = Match(item, q);
                    continue;
                }
                if (t.Is("ROWGUIDCOL") || t.Is("CLUSTERED") || t.Is("NONCLUSTERED"))
                    continue;
                if (t.Is("COLLATE"))
                    collate = true;
                if (t.Is("DEFAULT"))
                {
                    // SQLite takes a function call as a default only in parentheses.
                    int q = NextSig(item, i + 1);
                    int r = q < item.Count ? NextSig(item, q + 1) : item.Count;
                    if (q < item.Count && item[q].Kind == Kind.Word && r < item.Count && item[r].IsPunct("("))
                    {
                        int end = Match(item, r);
                        rest.Add(t);
                        rest.Add(new Tok(Kind.Space, " "));
                        rest.Add(new Tok(Kind.Punct, "("));
                        rest.AddRange(Range(item, q, end + 1));
                        rest.Add(new Tok(Kind.Punct, ")"));
                        i = end;
                        continue;
                    }
                }
                rest.Add(t);
            }
            if (identity)
            {
                // Drop a PRIMARY KEY written on the column: AUTOINCREMENT brings its own.
                var kept = new List<Tok>();
                for (int i = 0; i < rest.Count; i++)
                {
                    if (rest[i].Is("PRIMARY"))
                    {
                        int k = NextSig(rest, i + 1);
                        if (k < rest.Count && rest[k].Is("KEY")) { i = k; continue; }
                    }
                    kept.Add(rest[i]);
                }
                // The declared type gives way to INTEGER, so a bigint identity column reads back
                // as Int32 through SqlCeDataReader and shows as 'integer' in
                // INFORMATION_SCHEMA.COLUMNS. SQL Server Compact keeps bigint and returns Int64.
                return name + " INTEGER PRIMARY KEY AUTOINCREMENT" + RewriteExpr(kept).TrimEnd();
            }
            string text = name + " " + type;
            // SQLite's NOCASE folds only the ASCII letters A to Z, so 'Ä' and 'ä' still compare
            // unequal here. SQL Server Compact's case-insensitive collation treats them as equal.
            if (TextTypes.Contains(typeWord) && !collate)
                text += " COLLATE NOCASE";
            return text + RewriteExpr(rest).TrimEnd();
        }

        private static string RewriteAlterTable(List<Tok> toks)
        {
            var sig = Sig(toks);
            string table = sig[2].Text;
            string tableName = Unquote(table);
            int actionAt = toks.IndexOf(sig[3]);
            var action = Range(toks, actionAt, toks.Count);
            var a = Sig(action);
            string prefix = "ALTER TABLE " + table + " ";

            if (a[0].Is("ADD"))
            {
                int k = 1;
                if (a.Count > 1 && a[1].Is("CONSTRAINT"))
                {
                    string name = a.Count > 2 ? a[2].Text : "";
                    int kind = 3;
                    if (a.Count > kind && (a[kind].Is("PRIMARY") || a[kind].Is("UNIQUE")))
                    {
                        // A unique SQLite index lets its columns hold NULL, in any number of rows.
                        // So a primary key added this way accepts NULL, which SQL Server Compact
                        // refuses in a primary key column.
                        var cols = ColumnList(a, kind);
                        return "CREATE UNIQUE INDEX IF NOT EXISTS " + name + " ON " + table + " (" + string.Join(", ", cols.Select(c => "[" + c + "]")) + ")";
                    }
                    // FOREIGN KEY / CHECK / DEFAULT constraints: not kept by SQLite.
                    return "";
                }
                if (a.Count > 1 && (a[1].Is("FOREIGN") || a[1].Is("CHECK")))
                    return "";
                if (a.Count > 1 && (a[1].Is("PRIMARY") || a[1].Is("UNIQUE")))
                    return "CREATE UNIQUE INDEX IF NOT EXISTS [UQ_" + tableName + "_" + string.Join("_", ColumnList(a, 1)) + "] ON " + table + " (" + string.Join(", ", ColumnList(a, 1).Select(c => "[" + c + "]")) + ")";
                if (a.Count > 1 && a[1].Is("COLUMN"))
                    k = 2;
                int from = action.IndexOf(a[k]);
                var defs = SplitTop(Range(action, from, action.Count), ",");
                return string.Join(";\n", defs.Where(d => d.Any(t => t.Significant)).Select(d => prefix + "ADD COLUMN " + RewriteColumnDef(d)));
            }
            if (a[0].Is("DROP") && a.Count > 2 && a[1].Is("CONSTRAINT"))
                return "DROP INDEX IF EXISTS " + a[2].Text;
            if (a[0].Is("ALTER") && a.Count > 2 && a[1].Is("COLUMN"))
            {
                int id = a.FindIndex(t => t.Is("IDENTITY"));
                if (id >= 0)
                {
                    // Restart the table's AUTOINCREMENT counter at the seed.
                    long seed = 1;
                    if (id + 2 < a.Count && a[id + 1].IsPunct("("))
                        long.TryParse(a[id + 2].Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out seed);
                    // SQLite's AUTOINCREMENT hands out one more than the larger of this counter
                    // and the table's largest id, and it always steps by one. So a seed at or
                    // below an existing id has no effect, and the increment is ignored. Example:
                    // IDENTITY (100, 5) on an empty table stores 99 here, giving 100 and then 101.
                    // SQL Server Compact restarts at the seed and steps by the increment.
                    string sql = "DELETE FROM sqlite_sequence WHERE name = " + Literal(tableName) + " COLLATE NOCASE";
                    if (seed != 1)
                        sql += ";\nINSERT INTO sqlite_sequence (name, seq) SELECT name, " + (seed - 1).ToString(CultureInfo.InvariantCulture)
                               + " FROM sqlite_master WHERE type = 'table' AND name = " + Literal(tableName) + " COLLATE NOCASE";
                    return sql;
                }
                return "";
            }
            return RewriteExpr(toks);
        }

        // ---------------------------------------------------------------- expressions

        /// <summary>Rewrites one parenthesis level (and, recursively, the levels inside it).</summary>
        private static string RewriteExpr(List<Tok> toks)
        {
            var sb = new StringBuilder();
            string pendingLimit = null;
            for (int i = 0; i < toks.Count; i++)
            {
                var t = toks[i];
                if (t.IsPunct("("))
                {
                    int close = Match(toks, i);
                    var inner = Range(toks, i + 1, close);
                    var innerSig = Sig(inner);
                    // A (MAX) length: SQLite has no limits to give.
                    if (innerSig.Count == 1 && innerSig[0].Is("MAX"))
                    {
                        i = close;
                        continue;
                    }
                    sb.Append('(').Append(RewriteExpr(inner)).Append(')');
                    i = close;
                    continue;
                }
                if (t.Kind == Kind.Param && string.Equals(t.Text, "@@IDENTITY", StringComparison.OrdinalIgnoreCase))
                {
                    sb.Append("last_insert_rowid()");
                    continue;
                }
                if (t.Kind == Kind.Word)
                {
                    int next = NextSig(toks, i + 1);
                    if (next < toks.Count && toks[next].IsPunct("("))
                    {
                        int close = Match(toks, next);
                        string call = RewriteCall(t.Text.ToUpperInvariant(), Range(toks, next + 1, close));
                        if (call != null)
                        {
                            sb.Append(call);
                            i = close;
                            continue;
                        }
                    }
                    if (t.Is("INFORMATION_SCHEMA") && next < toks.Count && toks[next].IsPunct("."))
                    {
                        int view = NextSig(toks, next + 1);
                        if (view < toks.Count)
                        {
                            sb.Append("temp.INFORMATION_SCHEMA_" + Unquote(toks[view].Text).ToUpperInvariant());
                            i = view;
                            continue;
                        }
                    }
                    if (t.Is("SELECT"))
                    {
                        sb.Append(t.Text);
                        int j = NextSig(toks, i + 1);
                        if (j < toks.Count && (toks[j].Is("DISTINCT") || toks[j].Is("ALL")))
                        {
                            sb.Append(Raw(Range(toks, i + 1, j + 1)));
                            i = j;
                            j = NextSig(toks, i + 1);
                        }
                        if (j < toks.Count && toks[j].Is("TOP"))
                        {
                            int arg = NextSig(toks, j + 1);
                            if (arg < toks.Count && toks[arg].IsPunct("("))
                            {
                                int close = Match(toks, arg);
                                pendingLimit = RewriteExpr(Range(toks, arg + 1, close));
                                i = close;
                            }
                            else if (arg < toks.Count)
                            {
                                pendingLimit = toks[arg].Text;
                                i = arg;
                            }
                        }
                        continue;
                    }
                    if ((t.Is("UNION") || t.Is("EXCEPT") || t.Is("INTERSECT")) && pendingLimit != null)
                    {
                        sb.Append(" LIMIT ").Append(pendingLimit).Append(' ');
                        pendingLimit = null;
                    }
                }
                sb.Append(t.Text);
            }
            if (pendingLimit != null)
            {
                // LIMIT closes the select; keep trailing blanks outside it.
                string body = sb.ToString();
                string trimmed = body.TrimEnd();
                return trimmed + " LIMIT " + pendingLimit + body.Substring(trimmed.Length);
            }
            return sb.ToString();
        }

        /// <summary>A SQL CE function call in SQLite's terms, or null to keep the call as written.</summary>
        private static string RewriteCall(string name, List<Tok> argToks)
        {
            switch (name)
            {
                case "CONVERT":
                {
                    var args = SplitTop(argToks, ",");
                    if (args.Count < 2) return null;
                    // Only the type and the value are passed on, so a third argument, the style,
                    // is dropped. CONVERT(nvarchar(10), d, 104) therefore gives the stored text of
                    // d rather than d in that style.
                    return CastTo(Sig(args[0]), RewriteExpr(args[1]));
                }
                case "CAST":
                {
                    var sig = argToks;
                    int depth = 0, asAt = -1;
                    for (int i = 0; i < sig.Count; i++)
                    {
                        if (sig[i].IsPunct("(")) depth++;
                        else if (sig[i].IsPunct(")")) depth--;
                        else if (depth == 0 && sig[i].Is("AS")) asAt = i;
                    }
                    if (asAt < 0) return null;
                    return CastTo(Sig(Range(argToks, asAt + 1, argToks.Count)), RewriteExpr(Range(argToks, 0, asAt)));
                }
                case "LEN":
                    return "length(rtrim(" + RewriteExpr(argToks) + "))";
                case "DATALENGTH":
                {
                    // Bytes: SQL CE keeps text as UTF-16 (two bytes a character).
                    string x = RewriteExpr(argToks);
                    return "(CASE WHEN typeof(" + x + ") = 'text' THEN 2 * length(" + x + ") ELSE length(" + x + ") END)";
                }
                case "ISNULL":
                    return "ifnull(" + RewriteExpr(argToks) + ")";
                case "SUBSTRING":
                    return "substr(" + RewriteExpr(argToks) + ")";
                case "LEFT":
                case "RIGHT":
                {
                    var args = SplitTop(argToks, ",").Select(RewriteExpr).ToList();
                    if (args.Count != 2) return null;
                    return name == "LEFT"
                        ? "substr(" + args[0] + ", 1, " + args[1] + ")"
                        : "(CASE WHEN (" + args[1] + ") > 0 THEN substr(" + args[0] + ", -(" + args[1] + ")) ELSE '' END)";
                }
                case "GETDATE":
                    return DateText("'now', 'localtime'");
                case "GETUTCDATE":
                    return DateText("'now'");
                case "NEWID":
                    // randomblob(16) gives sixteen arbitrary bytes, so unlike the value from SQL
                    // Server Compact's NEWID it does not carry the version bits of a random GUID.
                    // A uniqueidentifier column still reads it back as a Guid, since the reader
                    // turns 16-byte blobs into Guids.
                    return "randomblob(16)";
                case "CHARINDEX":
                {
                    var args = SplitTop(argToks, ",").Select(RewriteExpr).ToList();
                    if (args.Count == 2)
                        return "instr(lower(" + args[1] + "), lower(" + args[0] + "))";
                    if (args.Count == 3)
                        return "(CASE WHEN instr(lower(substr(" + args[1] + ", " + args[2] + ")), lower(" + args[0] + ")) = 0 THEN 0 ELSE instr(lower(substr("
                               + args[1] + ", " + args[2] + ")), lower(" + args[0] + ")) + (" + args[2] + ") - 1 END)";
                    return null;
                }
                case "DATEPART":
                {
                    var args = SplitTop(argToks, ",");
                    if (args.Count != 2) return null;
                    string part = Raw(Sig(args[0])).ToLowerInvariant();
                    string x = RewriteExpr(args[1]);
                    string f;
                    switch (part)
                    {
                        case "year": case "yy": case "yyyy": f = "%Y"; break;
                        case "month": case "mm": case "m": f = "%m"; break;
                        case "day": case "dd": case "d": f = "%d"; break;
                        case "dayofyear": case "dy": case "y": f = "%j"; break;
                        case "hour": case "hh": f = "%H"; break;
                        case "minute": case "mi": case "n": f = "%M"; break;
                        case "second": case "ss": case "s": f = "%S"; break;
                        case "weekday": case "dw": return "(CAST(strftime('%w', " + x + ") AS INTEGER) + 1)";
                        case "millisecond": case "ms": return "(CAST(substr(strftime('%f', " + x + "), 4) AS INTEGER))";
                        // Other parts, such as quarter or week, are not translated here: returning
                        // null leaves DATEPART as written for SQLite. SQL Server Compact supports
                        // both parts.
                        default: return null;
                    }
                    return "CAST(strftime('" + f + "', " + x + ") AS INTEGER)";
                }
                case "DATEADD":
                {
                    var args = SplitTop(argToks, ",");
                    if (args.Count != 3) return null;
                    string part = Raw(Sig(args[0])).ToLowerInvariant();
                    string n = RewriteExpr(args[1]);
                    string x = RewriteExpr(args[2]);
                    string unit;
                    switch (part)
                    {
                        case "year": case "yy": case "yyyy": unit = "years"; break;
                        // SQLite's months and years modifiers roll an overflowing day forward
                        // rather than clamping it. So in a non-leap year, 31 January plus one
                        // month gives 3 March here, where SQL Server Compact gives 28 February.
                        case "month": case "mm": case "m": unit = "months"; break;
                        case "day": case "dd": case "d": case "dayofyear": case "dy": case "y": unit = "days"; break;
                        case "hour": case "hh": unit = "hours"; break;
                        case "minute": case "mi": case "n": unit = "minutes"; break;
                        case "second": case "ss": case "s": unit = "seconds"; break;
                        case "millisecond": case "ms":
                            return DateText(x + ", ((" + n + ") / 1000.0) || ' seconds'");
                        default: return null;
                    }
                    return DateText(x + ", (" + n + ") || ' " + unit + "'");
                }
            }
            return null;
        }

        /// <summary>
        /// A date as text in the form the provider stores DateTime values ("yyyy-MM-dd HH:mm:ss" and
        /// the fraction without trailing zeros), so that it compares equal to stored values.
        /// </summary>
        private static string DateText(string strftimeArgs)
        {
            return "rtrim(rtrim(strftime('%Y-%m-%d %H:%M:%f', " + strftimeArgs + "), '0'), '.')";
        }

        private static string CastTo(List<Tok> typeSig, string expr)
        {
            string type = typeSig.Count > 0 ? typeSig[0].Text.ToLowerInvariant() : "";
            switch (type)
            {
                case "int":
                case "integer":
                case "bigint":
                case "smallint":
                case "tinyint":
                case "bit":
                    return "CAST(" + expr + " AS INTEGER)";
                case "float":
                case "real":
                case "money":
                case "smallmoney":
                case "decimal":
                case "numeric":
                    // These casts give SQLite's REAL, a double, so SQL Server Compact's exact
                    // decimal scale is lost. CAST(x AS decimal(10, 2)) does not round to two
                    // places here.
                    return "CAST(" + expr + " AS REAL)";
            }
            // Only the type's first word counts, so lengths are dropped. CAST('abcdef' AS
            // nvarchar(3)) keeps all six characters here, where SQL Server Compact cuts the value
            // to 'abc'.
            if (TextTypes.Contains(type))
                return "CAST(" + expr + " AS TEXT)";
            // datetime, uniqueidentifier, binary: SQLite keeps the stored value as it is.
            return "(" + expr + ")";
        }

        // ---------------------------------------------------------------- INFORMATION_SCHEMA

        private static readonly string[] InformationSchemaViews =
        {
            "CREATE TEMP VIEW IF NOT EXISTS INFORMATION_SCHEMA_TABLES AS "
            + "SELECT NULL AS TABLE_CATALOG, NULL AS TABLE_SCHEMA, m.name AS TABLE_NAME, 'TABLE' AS TABLE_TYPE "
            + "FROM main.sqlite_master m WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite_%'",

            "CREATE TEMP VIEW IF NOT EXISTS INFORMATION_SCHEMA_COLUMNS AS "
            + "SELECT NULL AS TABLE_CATALOG, NULL AS TABLE_SCHEMA, m.name AS TABLE_NAME, c.name AS COLUMN_NAME, c.cid + 1 AS ORDINAL_POSITION, "
            + "c.dflt_value AS COLUMN_DEFAULT, CASE WHEN c.\"notnull\" THEN 'NO' ELSE 'YES' END AS IS_NULLABLE, "
            + "lower(trim(CASE WHEN instr(c.type, '(') > 0 THEN substr(c.type, 1, instr(c.type, '(') - 1) ELSE c.type END)) AS DATA_TYPE, "
            + "CASE WHEN instr(c.type, '(') > 0 THEN CAST(substr(c.type, instr(c.type, '(') + 1) AS INTEGER) END AS CHARACTER_MAXIMUM_LENGTH "
            + "FROM main.sqlite_master m, pragma_table_info(m.name) c WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite_%'",

            "CREATE TEMP VIEW IF NOT EXISTS INFORMATION_SCHEMA_REFERENTIAL_CONSTRAINTS AS "
            + "SELECT NULL AS CONSTRAINT_CATALOG, NULL AS CONSTRAINT_SCHEMA, 'FK_' || m.name || '_' || f.\"table\" || '_' || f.id AS CONSTRAINT_NAME, "
            + "m.name AS CONSTRAINT_TABLE_NAME, f.\"table\" AS UNIQUE_CONSTRAINT_TABLE_NAME, 'PK_' || f.\"table\" AS UNIQUE_CONSTRAINT_NAME, "
            + "f.on_update AS UPDATE_RULE, f.on_delete AS DELETE_RULE "
            + "FROM main.sqlite_master m, pragma_foreign_key_list(m.name) f WHERE m.type = 'table' AND f.seq = 0"
        };

        /// <summary>
        /// The INFORMATION_SCHEMA views SQL CE has, as temporary views of this connection. The
        /// foreign keys listed are those written inside CREATE TABLE (SQLite does not enforce them here).
        /// </summary>
        internal static void CreateInformationSchema(SqliteConnection connection)
        {
            // The COLUMNS view takes the number in a type's parentheses as
            // CHARACTER_MAXIMUM_LENGTH for any type, so decimal(18, 2) shows 18 where SQL Server
            // Compact shows NULL. REFERENTIAL_CONSTRAINTS builds constraint names from the table
            // names ('FK_' plus both tables, 'PK_' plus the referenced table), not from the names
            // written in the schema.
            foreach (string sql in InformationSchemaViews)
                using (var cmd = new SqliteCommand(sql, connection))
                    cmd.ExecuteNonQuery();
        }
    }
}
