// Stands in for SQL Server (the server side of System.Data.SqlClient): rewrites the T-SQL of one
// statement into SQLite's dialect. Each rewrite keeps the statement's meaning; nothing is
// answered here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SlamCms.Stubs.SqlServer
{
	internal static class TSqlRewriter
	{
		private static readonly string[] TableHints = { "nolock", "readuncommitted", "readcommitted", "rowlock", "updlock", "holdlock", "readpast", "tablock", "tablockx", "paglock", "xlock", "serializable", "repeatableread" };
		private static readonly string[] Schemas = { "dbo", "slam" };
		private static readonly string[] TextTypes = { "char", "nchar", "varchar", "nvarchar", "text", "ntext", "uniqueidentifier" };
		private static readonly string[] DatePartFunctions = { "datediff", "dateadd" };

		/// <summary>
		/// Rewrites the tokens and returns SQLite text; the @names it refers to are added to
		/// variables.
		/// </summary>
		public static string Rewrite(IEnumerable<TSqlToken> statement, ICollection<string> variables)
		{
			var tokens = statement.ToList();
			AddOptionalKeywords(tokens);
			RemoveTableHints(tokens);
			RemoveSchemas(tokens);
			RewriteCreateTable(tokens);
			RewriteAlterTableAdd(tokens);
			RewriteTop(tokens);
			RewriteFunctions(tokens);
			RewriteStringConcatenation(tokens);
			RewriteOrderByStringAliases(tokens);

			var sb = new StringBuilder();
			foreach (var token in tokens)
			{
				if (token.Kind == TSqlToken.TokenKind.Variable && !variables.Contains(token.Text, StringComparer.OrdinalIgnoreCase))
					variables.Add(token.Text);
				if (sb.Length > 0)
					sb.Append(' ');
				sb.Append(token.ToSqlite());
			}
			return sb.ToString();
		}

		/// <summary>
		/// Index of the ')' matching the '(' at open, or -1.
		/// </summary>
		public static int FindClose(List<TSqlToken> tokens, int open)
		{
			int depth = 0;
			for (int i = open; i < tokens.Count; i++)
			{
				if (tokens[i].IsSymbol("("))
					depth++;
				else if (tokens[i].IsSymbol(")") && --depth == 0)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// insert T (...) and delete T where ...: T-SQL may leave out the into and the from that
		/// SQLite needs.
		/// </summary>
		private static void AddOptionalKeywords(List<TSqlToken> tokens)
		{
			if (tokens.Count > 1 && tokens[0].IsWord("insert", "delete") && tokens[1].IsName && !tokens[1].IsWord("into", "from"))
				tokens.Insert(1, new TSqlToken(TSqlToken.TokenKind.Word, tokens[0].IsWord("insert") ? "into" : "from"));
		}

		/// <summary>
		/// with (nolock) and the other table hints: SQLite reads committed data and takes no row
		/// locks.
		/// </summary>
		private static void RemoveTableHints(List<TSqlToken> tokens)
		{
			for (int i = 0; i + 2 < tokens.Count; i++)
			{
				if (tokens[i].IsWord("with") && tokens[i + 1].IsSymbol("(") && tokens[i + 2].IsWord(TableHints))
				{
					var close = FindClose(tokens, i + 1);
					if (close > 0)
						tokens.RemoveRange(i, close - i + 1);
				}
			}
		}

		/// <summary>
		/// [dbo].X and [SLAM].X name tables of one SQLite database, so the schema is dropped.
		/// </summary>
		private static void RemoveSchemas(List<TSqlToken> tokens)
		{
			for (int i = 0; i + 2 < tokens.Count; i++)
			{
				if (tokens[i].IsName && Schemas.Contains(tokens[i].Text, StringComparer.OrdinalIgnoreCase) && tokens[i + 1].IsSymbol(".") && tokens[i + 2].IsName
					&& (i == 0 || !tokens[i - 1].IsSymbol(".")))
					tokens.RemoveRange(i, 2);
			}
		}

		/// <summary>
		/// create table: an identity column becomes SQLite's integer primary key autoincrement,
		/// (max) lengths go, text and uniqueidentifier columns compare case-insensitively as
		/// under SQL Server's default collation, and clustered / on [filegroup] go.
		/// </summary>
		private static void RewriteCreateTable(List<TSqlToken> tokens)
		{
			if (tokens.Count < 3 || !tokens[0].IsWord("create") || !tokens[1].IsWord("table"))
				return;
			tokens.RemoveAll(t => t.IsWord("clustered", "nonclustered"));
			var open = tokens.FindIndex(t => t.IsSymbol("("));
			var close = open < 0 ? -1 : FindClose(tokens, open);
			if (close < 0)
				return;
			if (close + 1 < tokens.Count && tokens[close + 1].IsWord("on"))
				tokens.RemoveRange(close + 1, tokens.Count - close - 1);

			var columns = new List<List<TSqlToken>>();
			var current = new List<TSqlToken>();
			for (int i = open + 1, depth = 0; i < close; i++)
			{
				if (tokens[i].IsSymbol("("))
					depth++;
				else if (tokens[i].IsSymbol(")"))
					depth--;
				if (depth == 0 && tokens[i].IsSymbol(","))
				{
					columns.Add(current);
					current = new List<TSqlToken>();
				}
				else
					current.Add(tokens[i]);
			}
			columns.Add(current);

			var body = new List<TSqlToken>();
			foreach (var column in columns)
			{
				if (body.Count > 0)
					body.Add(new TSqlToken(TSqlToken.TokenKind.Symbol, ","));
				body.AddRange(RewriteColumn(column));
			}
			tokens.RemoveRange(open + 1, close - open - 1);
			tokens.InsertRange(open + 1, body);
		}

		/// <summary>
		/// alter table T add C type ...: the column is written as in create table.
		/// </summary>
		private static void RewriteAlterTableAdd(List<TSqlToken> tokens)
		{
			if (tokens.Count < 5 || !tokens[0].IsWord("alter") || !tokens[1].IsWord("table"))
				return;
			var add = tokens.FindIndex(t => t.IsWord("add"));
			if (add < 0 || add + 2 >= tokens.Count || tokens[add + 1].IsWord("constraint", "primary", "foreign", "unique", "check"))
				return;
			var column = RewriteColumn(tokens.GetRange(add + 1, tokens.Count - add - 1));
			tokens.RemoveRange(add + 1, tokens.Count - add - 1);
			tokens.AddRange(column);
		}

		private static List<TSqlToken> RewriteColumn(List<TSqlToken> column)
		{
			if (column.Count < 2 || column[0].IsWord("constraint", "primary", "unique", "foreign", "check", "index"))
				return column;
			var result = new List<TSqlToken> { column[0], column[1] };
			int i = 2;
			bool textType = column[1].IsName && TextTypes.Contains(column[1].Text, StringComparer.OrdinalIgnoreCase);
			if (i < column.Count && column[i].IsSymbol("("))
			{
				var close = FindClose(column, i);
				if (!column[i + 1].IsWord("max"))
					result.AddRange(column.GetRange(i, close - i + 1));
				i = close + 1;
			}
			var rest = column.Skip(i).ToList();
			var identity = rest.FindIndex(t => t.IsWord("identity"));
			if (identity >= 0)
			{
				if (identity + 1 < rest.Count && rest[identity + 1].IsSymbol("("))
					rest.RemoveRange(identity, FindClose(rest, identity + 1) - identity + 1);
				else
					rest.RemoveAt(identity);
				for (int k = 0; k + 1 < rest.Count; k++)
					if (rest[k].IsWord("primary") && rest[k + 1].IsWord("key"))
						rest.RemoveRange(k, 2);
				result = new List<TSqlToken> { column[0] };
				result.AddRange(TSqlTokenizer.Tokenize("integer primary key autoincrement"));
			}
			else if (textType && !rest.Any(t => t.IsWord("collate")))
				result.AddRange(TSqlTokenizer.Tokenize("collate nocase"));
			result.AddRange(rest);
			return result;
		}

		/// <summary>
		/// select [distinct] top N ... becomes select [distinct] ... limit N, the limit placed at
		/// the end of that select (its closing parenthesis, a union, or the statement's end).
		/// </summary>
		private static void RewriteTop(List<TSqlToken> tokens)
		{
			for (int i = 0; i < tokens.Count; i++)
			{
				if (!tokens[i].IsWord("select"))
					continue;
				int top = i + 1;
				if (top < tokens.Count && tokens[top].IsWord("distinct", "all"))
					top++;
				if (top + 1 >= tokens.Count || !tokens[top].IsWord("top"))
					continue;
				List<TSqlToken> count;
				if (tokens[top + 1].IsSymbol("("))
				{
					var close = FindClose(tokens, top + 1);
					count = tokens.GetRange(top + 1, close - top);
				}
				else
					count = new List<TSqlToken> { tokens[top + 1] };
				tokens.RemoveRange(top, count.Count + 1);

				int end = top, depth = 0;
				for (; end < tokens.Count; end++)
				{
					if (tokens[end].IsSymbol("("))
						depth++;
					else if (tokens[end].IsSymbol(")") && --depth < 0)
						break;
					else if (depth == 0 && tokens[end].IsWord("union", "except", "intersect"))
						break;
				}
				tokens.Insert(end, new TSqlToken(TSqlToken.TokenKind.Word, "limit"));
				tokens.InsertRange(end + 1, count);
			}
		}

		/// <summary>
		/// isnull → ifnull; len(x) → length(rtrim(x)); @@identity and scope_identity() →
		/// last_insert_rowid(); @@rowcount → changes(); the date part
		/// of datediff and dateadd becomes a string for the functions the connection registers
		/// (getdate, datediff, dateadd); object_id('X') asks sqlite_master (sqlite_temp_master for
		/// tempdb..#X).
		/// </summary>
		private static void RewriteFunctions(List<TSqlToken> tokens)
		{
			for (int i = 0; i < tokens.Count; i++)
			{
				var token = tokens[i];
				bool call = i + 1 < tokens.Count && tokens[i + 1].IsSymbol("(");
				var variable = token.Kind == TSqlToken.TokenKind.Variable ? token.Text.ToLowerInvariant() : null;
				if (call && token.IsWord("isnull"))
					tokens[i] = new TSqlToken(TSqlToken.TokenKind.Word, "ifnull");
				else if (call && token.IsWord("len"))
				{
					tokens.Insert(FindClose(tokens, i + 1), new TSqlToken(TSqlToken.TokenKind.Symbol, ")"));
					tokens[i] = new TSqlToken(TSqlToken.TokenKind.Word, "length");
					tokens.InsertRange(i + 2, TSqlTokenizer.Tokenize("rtrim("));
				}
				else if (call && token.IsWord("charindex"))
					RewriteCharIndex(tokens, i);
				else if (call && token.IsWord("scope_identity"))
					tokens[i] = new TSqlToken(TSqlToken.TokenKind.Word, "last_insert_rowid");
				else if (variable == "@@identity" || variable == "@@rowcount")
				{
					tokens.RemoveAt(i);
					tokens.InsertRange(i, TSqlTokenizer.Tokenize(variable == "@@identity" ? "last_insert_rowid()" : "changes()"));
				}
				else if (call && token.IsWord(DatePartFunctions) && i + 2 < tokens.Count && tokens[i + 2].Kind == TSqlToken.TokenKind.Word)
					tokens[i + 2] = new TSqlToken(TSqlToken.TokenKind.String, tokens[i + 2].Text);
				else if (call && token.IsWord("object_id", "col_length", "schema_id") && i + 3 < tokens.Count && tokens[i + 2].Kind == TSqlToken.TokenKind.String)
					RewriteCatalogFunction(tokens, i);
				else if (token.Kind == TSqlToken.TokenKind.String && i > 0 && new[] { "<", ">", "<=", ">=", "=" }.Any(tokens[i - 1].IsSymbol) && System.Text.RegularExpressions.Regex.IsMatch(token.Text, @"^\d{1,2}/\d{1,2}/\d{4}$"))
					// A date compared as mm/dd/yyyy (us_english) is compared as the ISO text SQLite holds.
					tokens[i] = new TSqlToken(TSqlToken.TokenKind.String, DateTime.ParseExact(token.Text, "M/d/yyyy", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd"));
				else if (call && token.IsWord("convert"))
					RewriteConvert(tokens, i);
				else if (token.IsWord("information_schema", "sys") && i + 2 < tokens.Count && tokens[i + 1].IsSymbol(".") && tokens[i + 2].IsWord("tables", "triggers"))
				{
					// The tables (each dbo's) and the triggers (each object_id 1, as object_id gives).
					var trigger = tokens[i + 2].IsWord("triggers");
					tokens.RemoveRange(i, 3);
					tokens.InsertRange(i, TSqlTokenizer.Tokenize(trigger ? "(select 1 as object_id, name from sqlite_master where type = 'trigger')"
						: "(select 'dbo' as TABLE_SCHEMA, name as TABLE_NAME from sqlite_master where type = 'table')"));
				}
				else if (token.IsWord("information_schema") && i + 2 < tokens.Count && tokens[i + 1].IsSymbol(".") && tokens[i + 2].IsWord("columns"))
				{
					// The columns of every table (the schema is dropped, so each is dbo's); DATA_TYPE is
					// the declared type without its length.
					tokens.RemoveRange(i, 3);
					tokens.InsertRange(i, TSqlTokenizer.Tokenize("(select 'dbo' as TABLE_SCHEMA, m.name as TABLE_NAME, p.name as COLUMN_NAME, "
						+ "lower(replace(replace(replace(case when instr(p.type, '(') > 0 then substr(p.type, 1, instr(p.type, '(') - 1) else p.type end, '\"', ''), '[', ''), ']', '')) as DATA_TYPE, "
						+ "p.cid + 1 as ORDINAL_POSITION from sqlite_master m join pragma_table_info(m.name) p where m.type = 'table')"));
				}
			}
		}

		/// <summary>
		/// object_id('X'[, 'U'|'TR'|'V']) asks sqlite_master (sqlite_temp_master for tempdb..#X);
		/// col_length('T', 'C') is 1 when T has column C, else null; schema_id('S') is 1 for the
		/// schemas the rewriter drops, else null.
		/// </summary>
		private static void RewriteCatalogFunction(List<TSqlToken> tokens, int i)
		{
			var close = FindClose(tokens, i + 1);
			var args = tokens.GetRange(i + 2, close - i - 2).Where(t => t.Kind == TSqlToken.TokenKind.String).Select(t => t.Text).ToList();
			var name = args[0];
			string sql;
			if (tokens[i].IsWord("schema_id"))
				sql = Schemas.Contains(name.Trim('[', ']'), StringComparer.OrdinalIgnoreCase) ? "1" : "null";
			else if (tokens[i].IsWord("col_length"))
				sql = "(select 1 from pragma_table_info(@name) where name = @column)";
			else
			{
				var master = "sqlite_master";
				if (name.StartsWith("tempdb.", StringComparison.OrdinalIgnoreCase))
				{
					master = "sqlite_temp_master";
					name = name.Substring(name.LastIndexOf('.') + 1);
				}
				var type = args.Count < 2 ? "" : args[1].Trim().ToUpperInvariant();
				sql = "(select 1 from " + master + " where " + (type == "TR" ? "type = 'trigger'" : type == "V" ? "type = 'view'" : type == "U" ? "type = 'table'" : "type <> 'index'") + " and name = @name)";
			}
			var lookup = TSqlTokenizer.Tokenize(sql);
			for (int k = 0; k < lookup.Count; k++)
				if (lookup[k].Kind == TSqlToken.TokenKind.Variable)
					lookup[k] = new TSqlToken(TSqlToken.TokenKind.String, lookup[k].Text == "@name" ? TSqlTokenizer.Tokenize(name).Last().Text : args[1]);
			tokens.RemoveRange(i, close - i + 1);
			tokens.InsertRange(i, lookup);
		}

		/// <summary>
		/// convert(type, x[, style]) → cast(x as type); a string literal converted to datetime in
		/// style 101 (mm/dd/yyyy) becomes the ISO text SQLite compares and reads back.
		/// </summary>
		private static void RewriteConvert(List<TSqlToken> tokens, int i)
		{
			int close = FindClose(tokens, i + 1);
			var parts = new List<List<TSqlToken>> { new List<TSqlToken>() };
			for (int k = i + 2, depth = 0; k < close; k++)
			{
				if (tokens[k].IsSymbol("("))
					depth++;
				else if (tokens[k].IsSymbol(")"))
					depth--;
				if (depth == 0 && tokens[k].IsSymbol(","))
					parts.Add(new List<TSqlToken>());
				else
					parts[parts.Count - 1].Add(tokens[k]);
			}
			if (parts.Count < 2)
				return;
			DateTime date;
			List<TSqlToken> call;
			if (parts[0][0].IsWord("datetime", "date", "datetime2", "smalldatetime") && parts[1].Count == 1 && parts[1][0].Kind == TSqlToken.TokenKind.String
				&& DateTime.TryParse(parts[1][0].Text, parts.Count > 2 ? CultureInfo.GetCultureInfo("en-US") : CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
				call = new List<TSqlToken> { new TSqlToken(TSqlToken.TokenKind.String, date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)) };
			else
			{
				call = TSqlTokenizer.Tokenize("cast(");
				call.AddRange(parts[1]);
				call.Add(new TSqlToken(TSqlToken.TokenKind.Word, "as"));
				call.AddRange(parts[0]);
				call.Add(new TSqlToken(TSqlToken.TokenKind.Symbol, ")"));
			}
			tokens.RemoveRange(i, close - i + 1);
			tokens.InsertRange(i, call);
		}

		/// <summary>
		/// charindex(a, b) → instr(upper(b), upper(a)): the position of a in b, found ignoring
		/// case as under SQL Server's default collation.
		/// </summary>
		private static void RewriteCharIndex(List<TSqlToken> tokens, int i)
		{
			int close = FindClose(tokens, i + 1), comma = -1;
			for (int k = i + 2, depth = 0; k < close && comma < 0; k++)
			{
				if (tokens[k].IsSymbol("("))
					depth++;
				else if (tokens[k].IsSymbol(")"))
					depth--;
				else if (depth == 0 && tokens[k].IsSymbol(","))
					comma = k;
			}
			if (comma < 0)
				return;
			var call = TSqlTokenizer.Tokenize("instr(upper(");
			call.AddRange(tokens.GetRange(comma + 1, close - comma - 1));
			call.AddRange(TSqlTokenizer.Tokenize("), upper("));
			call.AddRange(tokens.GetRange(i + 2, comma - i - 2));
			call.AddRange(TSqlTokenizer.Tokenize("))"));
			tokens.RemoveRange(i, close - i + 1);
			tokens.InsertRange(i, call);
		}

		/// <summary>
		/// + next to a string literal joins strings: SQLite's || operator; so does a + that follows
		/// such a join in the same chain ('a' + t.x + t.y).
		/// </summary>
		private static void RewriteStringConcatenation(List<TSqlToken> tokens)
		{
			for (int i = 1; i + 1 < tokens.Count; i++)
			{
				if (!tokens[i].IsSymbol("+"))
					continue;
				int k = i - 1;
				for (int depth = 0; k > 0 && (depth > 0 || tokens[k].IsName || tokens[k].IsSymbol(".") || tokens[k].IsSymbol(")")); k--)
					depth += tokens[k].IsSymbol(")") ? 1 : tokens[k].IsSymbol("(") ? -1 : 0;
				if (tokens[i - 1].Kind == TSqlToken.TokenKind.String || tokens[i + 1].Kind == TSqlToken.TokenKind.String || tokens[k].IsSymbol("||"))
					tokens[i] = new TSqlToken(TSqlToken.TokenKind.Symbol, "||");
			}
		}

		/// <summary>
		/// order by 'A.B': SQL Server reads a string there as a column alias, SQLite as a constant,
		/// so it becomes the quoted name "A.B".
		/// </summary>
		private static void RewriteOrderByStringAliases(List<TSqlToken> tokens)
		{
			for (int i = 0; i + 1 < tokens.Count; i++)
			{
				if (!tokens[i].IsWord("order") || !tokens[i + 1].IsWord("by"))
					continue;
				for (int k = i + 2, depth = 0; k < tokens.Count && depth >= 0; k++)
				{
					if (tokens[k].IsSymbol("("))
						depth++;
					else if (tokens[k].IsSymbol(")"))
						depth--;
					else if (depth == 0 && tokens[k].Kind == TSqlToken.TokenKind.String
						&& (tokens[k - 1].IsWord("by") || tokens[k - 1].IsSymbol(","))
						&& (k + 1 == tokens.Count || tokens[k + 1].IsSymbol(",") || tokens[k + 1].IsSymbol(")") || tokens[k + 1].IsWord("asc", "desc", "limit")))
						tokens[k] = new TSqlToken(TSqlToken.TokenKind.QuotedName, tokens[k].Text);
				}
			}
		}
	}
}
