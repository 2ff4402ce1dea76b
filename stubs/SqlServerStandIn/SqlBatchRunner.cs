// Part of the SQL Server stand-in (see TdsServer.cs): runs T-SQL batches, RPC calls and stored
// procedures on one SQLite connection and writes their results as TDS tokens.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    internal class SqlBatchRunner : IDisposable
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private const string Name = @"((?:\[?\w+\]?\.)?\[?\w+\]?)";
        private static readonly Regex CreateProcedure = new Regex(@"^\s*CREATE\s+PROC(?:EDURE)?\s+" + Name + @"\s*(.*?)\s*\bAS\b\s*(.*)$", Options);
        private static readonly Regex BeginEnd = new Regex(@"^\s*BEGIN\b(.*)\bEND\s*;?\s*$", Options);
        private static readonly Regex Exec = new Regex(@"^\s*EXEC(?:UTE)?\s+" + Name + @"\s*(.*)$", Options);
        private static readonly Regex NamedArgument = new Regex(@"^\s*(@\w+)\s*=\s*(.+?)\s*$", Options);
        private static readonly Regex ParameterDeclaration = new Regex(@"^\s*(@\w+)[^=]*?(?:=\s*(.+?))?(?:\s+OUT(?:PUT)?)?\s*$", Options);
        private static readonly Regex ParameterReference = new Regex(@"@\w+");
        private static readonly Regex Top = new Regex(@"^\s*SELECT\s+(DISTINCT\s+)?TOP\s*\(?\s*(@?\w+)\s*\)?", Options);
        private static readonly Regex CreateOrAlterTable = new Regex(@"^\s*(?:CREATE|ALTER)\s+TABLE\b", Options);
        private static readonly Regex TextType = new Regex(@"\bN?(?:VAR)?CHAR\b(?:\s*\(\s*\d+\s*\))?|\bN?TEXT\b", Options);

        /// <summary>T-SQL forms that SQLite spells otherwise, in the order they are applied.</summary>
        private static readonly KeyValuePair<Regex, string>[] Rewrites =
        {
            Rewrite(@"(?<![\w'])N'", "'"),
            Rewrite(@"\bSCOPE_IDENTITY\s*\(\s*\)|@@IDENTITY", "last_insert_rowid()"),
            Rewrite(@"\bINT\s+IDENTITY\s*(?:\(\s*\d+\s*,\s*\d+\s*\))?(?:\s+NOT\s+NULL)?\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT"),
            Rewrite(@"\(\s*max\s*\)", ""),
            Rewrite(@"\bISNULL\s*\(", "IFNULL("),
            Rewrite(@"\bRIGHT\s*\(", "TSQL_RIGHT("),
            Rewrite(@"\bOFFSET\s+(\S+)\s+ROWS?\s+FETCH\s+(?:FIRST|NEXT)\s+(\S+)\s+ROWS?\s+ONLY", "LIMIT $2 OFFSET $1"),
            Rewrite(@"\bOFFSET\s+(\S+)\s+ROWS?\b", "LIMIT -1 OFFSET $1")
        };

        private readonly SqliteConnection _connection;

        public SqlBatchRunner(string databaseFile)
        {
            _connection = new SqliteConnection("Data Source=" + databaseFile);
            _connection.Open();
            Sqlite("PRAGMA busy_timeout = 30000");
        }

        public bool InTransaction { get; private set; }

        private static KeyValuePair<Regex, string> Rewrite(string pattern, string replacement)
        {
            return new KeyValuePair<Regex, string>(new Regex(pattern, Options), replacement);
        }

        public static void RegisterFunctions()
        {
            SqliteFunction.RegisterFunction(typeof(ConcatFunction));
            SqliteFunction.RegisterFunction(typeof(RightFunction));
            SqliteFunction.RegisterFunction(typeof(LikeFunction));
            SqliteFunction.RegisterFunction(typeof(DefaultCollation));
        }

        public void CreateProcedureTable()
        {
            Sqlite("CREATE TABLE IF NOT EXISTS __procedures (Name TEXT PRIMARY KEY COLLATE NOCASE, Params TEXT, Body TEXT)");
        }

        public void Begin()
        {
            Sqlite("BEGIN");
            InTransaction = true;
        }

        public void Commit()
        {
            InTransaction = false;
            Sqlite("COMMIT");
        }

        public void Rollback()
        {
            InTransaction = false;
            Sqlite("ROLLBACK");
        }

        public void Dispose()
        {
            _connection.Dispose();
        }

        /// <summary>Runs a batch and ends the reply.</summary>
        public bool RunBatch(string sql, IDictionary<string, object> parameters, TdsWriter reply)
        {
            return Answer(() => RunStatements(sql, parameters ?? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), reply), reply);
        }

        /// <summary>sp_executesql runs its statement with the parameters after the declaration list;
        /// any other name is a stored procedure called with named parameters.</summary>
        public bool RunRpc(string procedure, List<KeyValuePair<string, object>> parameters, TdsWriter reply)
        {
            var named = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            bool executeSql = procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase);
            foreach (var parameter in parameters.Skip(executeSql ? 2 : 0))
            {
                named[parameter.Key.StartsWith("@") ? parameter.Key : "@" + parameter.Key] = parameter.Value;
            }
            return executeSql
                ? RunBatch((string)parameters[0].Value, named, reply)
                : Answer(() => RunProcedure(procedure, new List<object>(), named, reply), reply);
        }

        /// <summary>Runs the work and ends the reply; an error ends it with an ERROR token, whose text
        /// is the message's last line (SQLite's messages start with a line of their own).</summary>
        private static bool Answer(Action work, TdsWriter reply)
        {
            try
            {
                work();
                reply.Done(0, 0, 0);
                return true;
            }
            catch (Exception ex)
            {
                // The first failing statement ends the whole batch here. SQL Server goes on with
                // the next statement after statement-level errors such as a key violation.
                reply.Error(ex.Message.Split('\n').Last().Trim());
                reply.Done(0x02, 0, 0);
                return false;
            }
        }

        private void RunStatements(string sql, IDictionary<string, object> parameters, TdsWriter reply)
        {
            sql = StripComments(sql);
            var create = CreateProcedure.Match(sql);
            if (create.Success)
            {
                var body = BeginEnd.Match(create.Groups[3].Value);
                string parameterList = create.Groups[2].Value.Trim();
                if (parameterList.StartsWith("(") && parameterList.EndsWith(")"))
                {
                    parameterList = parameterList.Substring(1, parameterList.Length - 2);
                }
                Sqlite("INSERT INTO __procedures (Name, Params, Body) VALUES (@name, @params, @body)",
                    "@name", PlainName(create.Groups[1].Value), "@params", parameterList,
                    "@body", body.Success ? body.Groups[1].Value : create.Groups[3].Value);
                reply.Done(0x01, 0, 0);
                return;
            }
            // Each semicolon-separated statement goes to SQLite after the rewrites. Unlike SQL
            // Server, T-SQL that SQLite lacks, such as DECLARE, SET on a variable or IF, is passed
            // through and not interpreted.
            foreach (string statement in Split(sql, ';'))
            {
                var exec = Exec.Match(statement);
                if (!exec.Success)
                {
                    RunStatement(statement, parameters, reply);
                    continue;
                }
                var positional = new List<object>();
                var named = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (string argument in Split(exec.Groups[2].Value, ','))
                {
                    var namedArgument = NamedArgument.Match(argument);
                    if (namedArgument.Success)
                    {
                        named[namedArgument.Groups[1].Value] = Evaluate(namedArgument.Groups[2].Value, parameters);
                    }
                    else
                    {
                        positional.Add(Evaluate(argument, parameters));
                    }
                }
                RunProcedure(exec.Groups[1].Value, positional, named, reply);
            }
        }

        private void RunProcedure(string name, List<object> positional, Dictionary<string, object> named, TdsWriter reply)
        {
            string parameterList = null, body = null;
            using (var command = new SqliteCommand("SELECT Params, Body FROM __procedures WHERE Name = @name", _connection))
            {
                command.Parameters.Add(new SqliteParameter("@name", PlainName(name)));
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");
                    }
                    parameterList = reader.GetString(0);
                    body = reader.GetString(1);
                }
            }
            var arguments = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var declarations = Split(parameterList, ',');
            for (int i = 0; i < declarations.Count; i++)
            {
                // An OUTPUT mark in a declaration is accepted but no value is sent back. SQL
                // Server returns output parameters to the caller.
                var declaration = ParameterDeclaration.Match(declarations[i]);
                string parameter = declaration.Groups[1].Value;
                object value;
                if (i < positional.Count)
                {
                    value = positional[i];
                }
                else if (!named.TryGetValue(parameter, out value))
                {
                    if (!declaration.Groups[2].Success)
                    {
                        throw new InvalidOperationException("Procedure or function '" + PlainName(name) + "' expects parameter '" + parameter + "', which was not supplied.");
                    }
                    value = Evaluate(declaration.Groups[2].Value, arguments);
                }
                arguments[parameter] = value;
            }
            RunStatements(body, arguments, reply);
        }

        private object Evaluate(string expression, IDictionary<string, object> parameters)
        {
            expression = expression.Trim();
            object value;
            if (Regex.IsMatch(expression, @"^@\w+$"))
            {
                return parameters.TryGetValue(expression, out value) ? value : null;
            }
            using (var command = Command("SELECT " + expression, parameters))
            {
                value = command.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }

        private void RunStatement(string statement, IDictionary<string, object> parameters, TdsWriter reply)
        {
            using (var command = Command(statement, parameters))
            using (var reader = command.ExecuteReader())
            {
                if (reader.FieldCount == 0)
                {
                    int token = Array.IndexOf(new[] { "SELECT", "?", "INSERT", "DELETE", "UPDATE" },
                        statement.TrimStart().Split(' ', '\r', '\n', '\t')[0].ToUpperInvariant());
                    reply.Done(token > 1 ? 0x11 : 0x01, token > 1 ? 0xC1 + token : 0, token > 1 ? reader.RecordsAffected : 0);
                    return;
                }
                var names = new List<string>();
                var declared = new List<string>();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    names.Add(reader.GetName(i));
                    declared.Add(reader.GetDataTypeName(i) ?? "");
                }
                var rows = new List<object[]>();
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                var types = names.Select((n, i) => TypeOf(declared[i], rows.Select(r => r[i]).Where(v => !(v is DBNull)).ToList())).ToList();
                reply.ColumnMetadata(names, types);
                foreach (var row in rows)
                {
                    reply.Row(row, types);
                }
                reply.Done(0x11, 0xC1, rows.Count);
            }
        }

        /// <summary>The column type from the declared type, or else from the values themselves.</summary>
        private static ColumnType TypeOf(string declared, List<object> values)
        {
            declared = declared.ToUpperInvariant();
            Func<string[], bool> has = words => words.Any(declared.Contains);
            if (has(new[] { "BIGINT" })) return ColumnType.BigInt;
            if (has(new[] { "INT" })) return ColumnType.Int;
            if (has(new[] { "BIT", "BOOL" })) return ColumnType.Bit;
            if (has(new[] { "DATE", "TIME" })) return ColumnType.DateTime;
            // Decimal, numeric and money columns are reported as Float, not as SQL Server's
            // decimal or money types.
            if (has(new[] { "FLOAT", "REAL", "DOUB", "DEC", "NUM", "MONEY" })) return ColumnType.Float;
            if (has(new[] { "CHAR", "TEXT", "CLOB" })) return ColumnType.NVarChar;
            if (has(new[] { "BLOB", "BINARY" })) return ColumnType.VarBinary;
            object first = values.FirstOrDefault();
            if (first is long || first is int)
            {
                return values.All(v => Convert.ToInt64(v) >= int.MinValue && Convert.ToInt64(v) <= int.MaxValue) ? ColumnType.Int : ColumnType.BigInt;
            }
            if (first is double || first is decimal) return ColumnType.Float;
            if (first is bool) return ColumnType.Bit;
            if (first is DateTime) return ColumnType.DateTime;
            if (first is byte[]) return ColumnType.VarBinary;
            return ColumnType.NVarChar;
        }

        /// <summary>A SQLite command for one T-SQL statement, with the parameters it names.</summary>
        private SqliteCommand Command(string statement, IDictionary<string, object> parameters)
        {
            string text = statement;
            foreach (var rewrite in Rewrites)
            {
                text = rewrite.Key.Replace(text, rewrite.Value);
            }
            if (CreateOrAlterTable.IsMatch(text))
            {
                text = TextType.Replace(text, "$0 COLLATE " + DefaultCollation.Name);
            }
            var top = Top.Match(text);
            if (top.Success)
            {
                text = "SELECT " + top.Groups[1].Value + text.Substring(top.Length) + " LIMIT " + top.Groups[2].Value;
            }
            var command = new SqliteCommand(text, _connection);
            foreach (string name in ParameterReference.Matches(text).Cast<Match>().Select(m => m.Value).Distinct())
            {
                object value;
                if (parameters.TryGetValue(name, out value))
                {
                    command.Parameters.Add(new SqliteParameter(name, ToSqlite(value)));
                }
            }
            return command;
        }

        private static object ToSqlite(object value)
        {
            if (value == null) return DBNull.Value;
            // Dates are stored as text to the millisecond and decimals as doubles. Unlike SQL
            // Server's decimal type, a stored value can lose exact digits.
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (value is bool) return (bool)value ? 1 : 0;
            if (value is decimal) return (double)(decimal)value;
            if (value is Guid || value is TimeSpan) return value.ToString();
            return value;
        }

        private void Sqlite(string sql, params object[] namesAndValues)
        {
            using (var command = new SqliteCommand(sql, _connection))
            {
                for (int i = 0; i < namesAndValues.Length; i += 2)
                {
                    command.Parameters.Add(new SqliteParameter((string)namesAndValues[i], namesAndValues[i + 1]));
                }
                command.ExecuteNonQuery();
            }
        }

        private static string PlainName(string name)
        {
            name = name.Replace("[", "").Replace("]", "");
            return name.Substring(name.LastIndexOf('.') + 1);
        }

        private static string StripComments(string sql)
        {
            return Regex.Replace(sql, @"('(?:[^']|'')*')|--[^\n]*|/\*.*?\*/", m => m.Groups[1].Success ? m.Value : " ", RegexOptions.Singleline);
        }

        /// <summary>Splits at each separator that stands outside quotes, brackets and parentheses.</summary>
        private static List<string> Split(string text, char separator)
        {
            var parts = new List<string>();
            var part = new StringBuilder();
            char quote = '\0';
            int depth = 0;
            foreach (char c in text)
            {
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                }
                else if (c == '\'' || c == '"') quote = c;
                else if (c == '[') quote = ']';
                else if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (c == separator && depth == 0)
                {
                    parts.Add(part.ToString());
                    part.Clear();
                    continue;
                }
                part.Append(c);
            }
            parts.Add(part.ToString());
            return parts.Where(p => p.Trim().Length > 0).ToList();
        }
    }

    /// <summary>T-SQL's CONCAT: joins its arguments as text, a null counting as empty.</summary>
    [SqliteFunction(Name = "CONCAT", Arguments = -1, FuncType = FunctionType.Scalar)]
    internal class ConcatFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return string.Concat(args.Select(a => a is DBNull ? "" : Convert.ToString(a, CultureInfo.InvariantCulture)));
        }
    }

    /// <summary>T-SQL's RIGHT: the last n characters of a text (RIGHT is a keyword of SQLite's joins).</summary>
    [SqliteFunction(Name = "TSQL_RIGHT", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal class RightFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] is DBNull) return DBNull.Value;
            string text = Convert.ToString(args[0], CultureInfo.InvariantCulture);
            int count = Convert.ToInt32(args[1]);
            return count >= text.Length ? text : text.Substring(text.Length - count);
        }
    }

    /// <summary>The database's default collation, given to each text column that a table declares:
    /// case-insensitive for every letter, accent-sensitive.</summary>
    [SqliteFunction(Name = DefaultCollation.Name, FuncType = FunctionType.Collation)]
    internal class DefaultCollation : SqliteFunction
    {
        public const string Name = "TSQL_CI_AS";

        public override int Compare(string param1, string param2)
        {
            // Trailing spaces count here. SQL Server pads the shorter string with spaces when
            // comparing with =, so 'a' and 'a ' are equal there but not under this collation.
            return string.Compare(param1, param2, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase);
        }
    }

    /// <summary>T-SQL's LIKE under that collation: % and _ as wildcards, [ ] and [^ ] as character classes,
    /// so [%], [_] and [[] match the character itself. SQLite calls it with the pattern first.</summary>
    [SqliteFunction(Name = "LIKE", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal class LikeFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] is DBNull || args[1] is DBNull) return DBNull.Value;
            string like = Convert.ToString(args[0], CultureInfo.InvariantCulture);
            var pattern = new StringBuilder("^");
            for (int i = 0; i < like.Length; i++)
            {
                int close = like[i] == '[' && i + 2 < like.Length ? like.IndexOf(']', i + 2) : -1;
                if (like[i] == '%') pattern.Append(".*");
                else if (like[i] == '_') pattern.Append('.');
                else if (close < 0) pattern.Append(Regex.Escape(like[i].ToString()));
                else
                {
                    string set = like.Substring(i + 1, close - i - 1);
                    pattern.Append(set.StartsWith("^") && set.Length > 1 ? "[^" + Regex.Escape(set.Substring(1)) : "[" + Regex.Escape(set)).Append(']');
                    i = close;
                }
            }
            return Regex.IsMatch(Convert.ToString(args[1], CultureInfo.InvariantCulture), pattern.Append('$').ToString(),
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Singleline) ? 1 : 0;
        }
    }
}
