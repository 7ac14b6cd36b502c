// Stands in for SQL Server (the server side of System.Data.SqlClient): runs a parsed T-SQL batch
// on SQLite. Plain statements are rewritten by TSqlRewriter and run one by one; if/else,
// begin/end, declare and set @v run here, their conditions and values computed by SQLite;
// create trigger becomes SQLite triggers.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SlamCms.Stubs.SqlServer
{
	internal sealed class TSqlBatch
	{
		private readonly SqliteConnection _connection;
		private readonly SqliteTransaction _transaction;
		private readonly IDictionary<string, SqlServerParameter> _parameters;
		private readonly Dictionary<string, object> _variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		private readonly List<DataTable> _results = new List<DataTable>();
		private SqliteCommand _pendingSelect;
		private bool _readResults;
		private int _recordsAffected = -1;

		public TSqlBatch(SqliteConnection connection, SqliteTransaction transaction, IEnumerable<SqlServerParameter> parameters)
		{
			_connection = connection;
			_transaction = transaction;
			_parameters = new Dictionary<string, SqlServerParameter>(StringComparer.OrdinalIgnoreCase);
			foreach (var parameter in parameters)
				_parameters["@" + parameter.ParameterName.TrimStart('@', ':', '?')] = parameter;
		}

		/// <summary>
		/// Runs the batch; returns the number of rows the insert, update and delete statements
		/// changed, or -1 when none ran.
		/// </summary>
		public int ExecuteNonQuery(string sql)
		{
			Run(sql);
			return _recordsAffected;
		}

		/// <summary>
		/// Runs the batch and returns its result sets. A batch whose only result set comes from
		/// its last statement gets SQLite's own reader; otherwise the result sets, read as they
		/// were produced, come back in a DataTableReader.
		/// </summary>
		public DbDataReader ExecuteReader(string sql, CommandBehavior behavior)
		{
			_readResults = true;
			Run(sql);
			if (_pendingSelect != null && _results.Count == 0)
				return _pendingSelect.ExecuteReader(behavior);
			FlushPendingSelect();
			if (_results.Count == 0)
				_results.Add(new DataTable());
			if ((behavior & CommandBehavior.CloseConnection) != 0)
				_connection.Close();
			return new DataTableReader(_results.ToArray());
		}

		private void Run(string sql)
		{
			var trigger = Regex.Match(sql, @"^\s*(create|alter)\s+trigger\s+(.+?)\s+on\s+(.+?)\s+(?:after|for)\s+([\w\s,]+?)\s+as\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (trigger.Success)
			{
				CreateTrigger(trigger);
				return;
			}
			foreach (var statement in TSqlParser.Parse(sql))
				Execute(statement);
		}

		/// <summary>
		/// create trigger N on T after insert, update as ...: one SQLite trigger per event (N for the
		/// first, N_event for the others), run for each row; in the body, select C from inserted
		/// reads the row's new.C and set nocount goes.
		/// </summary>
		private void CreateTrigger(Match trigger)
		{
			var name = TSqlTokenizer.Tokenize(trigger.Groups[2].Value).Last().Text;
			var table = TSqlRewriter.Rewrite(TSqlTokenizer.Tokenize(trigger.Groups[3].Value), new List<string>());
			var body = new StringBuilder();
			foreach (var statement in TSqlParser.Parse(trigger.Groups[5].Value).SelectMany(s => s.Kind == TSqlStatement.StatementKind.Block ? s.Body : new List<TSqlStatement> { s }))
			{
				var tokens = statement.Tokens;
				if (tokens.Count == 0 || (tokens[0].IsWord("set") && tokens.Count > 1 && tokens[1].IsWord("nocount")))
					continue;
				for (int i = 0; i + 3 < tokens.Count; i++)
					if (tokens[i].IsWord("select") && tokens[i + 1].IsName && tokens[i + 2].IsWord("from") && tokens[i + 3].IsWord("inserted"))
					{
						tokens.RemoveRange(i + 2, 2);
						tokens.InsertRange(i + 1, TSqlTokenizer.Tokenize("new ."));
					}
				if (tokens[0].IsWord("update") && tokens.Any(t => t.IsWord("inserted")))
					tokens = UpdateFromInserted(tokens);
				body.Append(TSqlRewriter.Rewrite(tokens, new List<string>())).Append("; ");
			}
			if (trigger.Groups[1].Value.Equals("alter", StringComparison.OrdinalIgnoreCase))
				DropTrigger(name);
			var events = trigger.Groups[4].Value.Split(',').Select(e => e.Trim().ToLowerInvariant()).ToList();
			for (int i = 0; i < events.Count; i++)
				using (var command = new SqliteCommand("create trigger \"" + name + (i == 0 ? "" : "_" + events[i]) + "\" after " + events[i] + " on " + table + " for each row begin " + body + "end", _connection, _transaction))
					command.ExecuteNonQuery();
		}

		/// <summary>
		/// In a trigger, update A set A.C = v from T A, inserted I where A.K = I.K becomes
		/// update T set C = v where K = new.K.
		/// </summary>
		private static List<TSqlToken> UpdateFromInserted(List<TSqlToken> tokens)
		{
			int from = tokens.FindIndex(t => t.IsWord("from")), where = tokens.FindIndex(t => t.IsWord("where"));
			var sources = new List<List<TSqlToken>> { new List<TSqlToken>() };
			foreach (var token in tokens.GetRange(from + 1, (where < 0 ? tokens.Count : where) - from - 1))
				if (token.IsSymbol(","))
					sources.Add(new List<TSqlToken>());
				else
					sources[sources.Count - 1].Add(token);
			var alias = tokens[1].Text;
			var inserted = sources.First(p => p[0].IsWord("inserted")).Last().Text;
			var result = new List<TSqlToken> { tokens[0] };
			var target = sources.First(p => p.Last().Text == alias);
			result.AddRange(target.Take(target.Count - 1));
			result.AddRange(tokens.GetRange(2, from - 2));
			if (where >= 0)
				result.AddRange(tokens.Skip(where));
			for (int k = result.Count - 2; k > 0; k--)
				if (result[k + 1].IsSymbol(".") && result[k].Text == alias)
					result.RemoveRange(k, 2);
				else if (result[k + 1].IsSymbol(".") && result[k].Text == inserted)
					result[k] = new TSqlToken(TSqlToken.TokenKind.Word, "new");
			return result;
		}

		private void DropTrigger(string name)
		{
			using (var command = new SqliteCommand("drop trigger if exists \"" + name + "\"; drop trigger if exists \"" + name + "_update\"; drop trigger if exists \"" + name + "_delete\"", _connection, _transaction))
				command.ExecuteNonQuery();
		}

		private void Execute(TSqlStatement statement)
		{
			switch (statement.Kind)
			{
				case TSqlStatement.StatementKind.Block:
					foreach (var inner in statement.Body)
						Execute(inner);
					break;
				case TSqlStatement.StatementKind.If:
					var condition = new List<TSqlToken>(TSqlTokenizer.Tokenize("select case when"));
					condition.AddRange(statement.Tokens);
					condition.AddRange(TSqlTokenizer.Tokenize("then 1 else 0 end"));
					if (Convert.ToInt64(Scalar(condition)) == 1)
						Execute(statement.Then);
					else if (statement.Else != null)
						Execute(statement.Else);
					break;
				case TSqlStatement.StatementKind.Declare:
					foreach (var variable in statement.Body)
					{
						if (_variables.ContainsKey(variable.Name) || _parameters.ContainsKey(variable.Name))
							throw new SqlServerException("The variable name '" + variable.Name + "' has already been declared.");
						_variables[variable.Name] = DBNull.Value;
						if (variable.Tokens != null)
							Execute(variable);
					}
					break;
				case TSqlStatement.StatementKind.SetVariable:
					if (!_variables.ContainsKey(statement.Name))
						throw new SqlServerException("Must declare the scalar variable \"" + statement.Name + "\".");
					var value = new List<TSqlToken> { new TSqlToken(TSqlToken.TokenKind.Word, "select") };
					value.AddRange(statement.Tokens);
					_variables[statement.Name] = Scalar(value) ?? DBNull.Value;
					break;
				default:
					ExecuteSql(statement.Tokens);
					break;
			}
		}

		private void ExecuteSql(List<TSqlToken> tokens)
		{
			// (select ...) as a whole statement: SQLite wants it without the parentheses.
			while (tokens.Count > 1 && tokens[0].IsSymbol("(") && TSqlRewriter.FindClose(tokens, 0) == tokens.Count - 1)
				tokens = tokens.GetRange(1, tokens.Count - 2);
			var first = tokens[0];
			// The rewriter drops schema names ([SLAM].X is X), so a schema needs no creating.
			if (first.IsWord("create") && tokens.Count == 3 && tokens[1].IsWord("schema"))
				return;
			// A default is part of its column in SQLite: it goes when the column is dropped.
			if (first.IsWord("alter") && tokens.Where((t, i) => t.IsWord("drop") && i + 1 < tokens.Count && tokens[i + 1].IsWord("constraint")).Any())
				return;
			if (first.IsWord("drop") && tokens.Count > 2 && tokens[1].IsWord("trigger"))
			{
				DropTrigger(tokens.Last().Text);
				return;
			}
			if (first.IsWord("select"))
			{
				if (tokens.Count > 2 && tokens[1].Kind == TSqlToken.TokenKind.Variable && tokens[2].IsSymbol("="))
				{
					SelectIntoVariables(tokens);
					return;
				}
				var into = IndexAtDepth(tokens, 0, "into");
				if (into < 0)
				{
					// The select's rows are read once the next statement runs or the batch ends.
					FlushPendingSelect();
					var select = CreateCommand(tokens);
					if (_readResults)
						_pendingSelect = select;
					else
						using (select)
							select.ExecuteNonQuery();
					return;
				}
				// select ... into #T from ... creates #T from the rows (a temp table for #names).
				var name = tokens[into + 1];
				var create = TSqlTokenizer.Tokenize(name.Text.StartsWith("#") ? "create temp table" : "create table");
				create.Add(name);
				create.Add(new TSqlToken(TSqlToken.TokenKind.Word, "as"));
				create.AddRange(tokens.Where((t, i) => i != into && i != into + 1));
				tokens = create;
			}
			FlushPendingSelect();
			using (var command = CreateCommand(tokens))
			{
				var changes = command.ExecuteNonQuery();
				if (first.IsWord("insert", "update", "delete"))
					_recordsAffected = Math.Max(_recordsAffected, 0) + changes;
			}
		}

		/// <summary>
		/// select @a = x, @b = y from ...: each row assigns in turn, so the last row's values
		/// stay; no row leaves the variables as they were.
		/// </summary>
		private void SelectIntoVariables(List<TSqlToken> tokens)
		{
			var names = new List<string>();
			var select = new List<TSqlToken> { tokens[0] };
			int depth = 0;
			for (int i = 1; i < tokens.Count; i++)
			{
				var token = tokens[i];
				bool itemStart = i == 1 || (depth == 0 && tokens[i - 1].IsSymbol(","));
				if (itemStart && token.Kind == TSqlToken.TokenKind.Variable && i + 1 < tokens.Count && tokens[i + 1].IsSymbol("="))
				{
					if (!_variables.ContainsKey(token.Text))
						throw new SqlServerException("Must declare the scalar variable \"" + token.Text + "\".");
					names.Add(token.Text);
					i++;
					continue;
				}
				if (token.IsSymbol("("))
					depth++;
				else if (token.IsSymbol(")"))
					depth--;
				select.Add(token);
			}
			FlushPendingSelect();
			using (var command = CreateCommand(select))
			using (var reader = command.ExecuteReader())
				while (reader.Read())
					for (int i = 0; i < names.Count; i++)
						_variables[names[i]] = reader.GetValue(i);
		}

		private object Scalar(List<TSqlToken> tokens)
		{
			FlushPendingSelect();
			using (var command = CreateCommand(tokens))
			{
				var value = command.ExecuteScalar();
				return value is DBNull ? null : value;
			}
		}

		private void FlushPendingSelect()
		{
			if (_pendingSelect == null)
				return;
			using (var command = _pendingSelect)
			using (var reader = command.ExecuteReader())
			{
				_pendingSelect = null;
				var table = new DataTable();
				for (int i = 0; i < reader.FieldCount; i++)
					table.Columns.Add(UniqueColumnName(table, reader.GetName(i)), reader.GetFieldType(i));
				var values = new object[reader.FieldCount];
				while (reader.Read())
				{
					reader.GetValues(values);
					table.Rows.Add(values);
				}
				_results.Add(table);
			}
		}

		private static string UniqueColumnName(DataTable table, string name)
		{
			var unique = name;
			for (int n = 1; table.Columns.Contains(unique); n++)
				unique = name + n;
			return unique;
		}

		private SqliteCommand CreateCommand(List<TSqlToken> tokens)
		{
			var names = new List<string>();
			var command = new SqliteCommand(TSqlRewriter.Rewrite(tokens, names), _connection, _transaction);
			foreach (var name in names)
			{
				object variable;
				SqlServerParameter parameter;
				if (_variables.TryGetValue(name, out variable))
					command.Parameters.Add(new SqliteParameter(name, variable));
				else if (_parameters.TryGetValue(name, out parameter))
				{
					var value = parameter.Value ?? DBNull.Value;
					// SQLite's provider writes a DateTime2 as DateTime.ToString(): bound as DateTime it is
					// stored in the ISO form that it reads back.
					if (parameter.HasDbType)
						command.Parameters.Add(new SqliteParameter(name, parameter.DbType == DbType.DateTime2 ? DbType.DateTime : parameter.DbType) { Value = value });
					else
						command.Parameters.Add(new SqliteParameter(name, value));
				}
				else
				{
					command.Dispose();
					throw new SqlServerException("Must declare the scalar variable \"" + name + "\".");
				}
			}
			return command;
		}

		private static int IndexAtDepth(List<TSqlToken> tokens, int start, string word)
		{
			int depth = 0;
			for (int i = start; i < tokens.Count; i++)
			{
				if (tokens[i].IsSymbol("("))
					depth++;
				else if (tokens[i].IsSymbol(")"))
					depth--;
				else if (depth == 0 && tokens[i].IsWord(word))
					return i;
			}
			return -1;
		}
	}
}
