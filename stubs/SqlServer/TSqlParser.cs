// Stands in for SQL Server (the server side of System.Data.SqlClient): splits a T-SQL batch into
// statements. T-SQL needs no semicolons, so a statement ends where the next one's keyword starts.
using System.Collections.Generic;

namespace SlamCms.Stubs.SqlServer
{
	/// <summary>
	/// Splits a tokenized T-SQL batch into statements by cutting at the next statement keyword,
	/// where SQL Server parses a grammar; so while here is a plain statement holding only its
	/// condition, not a loop with a body as in SQL Server.
	/// </summary>
	internal sealed class TSqlParser
	{
		private static readonly string[] StatementWords =
		{
			"select", "insert", "update", "delete", "if", "else", "begin", "declare", "set",
			"drop", "create", "alter", "truncate", "while", "return", "print", "exec", "execute"
		};

		private readonly List<TSqlToken> _tokens;
		private int _index;

		private TSqlParser(List<TSqlToken> tokens)
		{
			_tokens = tokens;
		}

		public static List<TSqlStatement> Parse(string sql)
		{
			var parser = new TSqlParser(TSqlTokenizer.Tokenize(sql));
			var statements = new List<TSqlStatement>();
			while (true)
			{
				parser.SkipSemicolons();
				if (parser.Peek(0) == null)
					return statements;
				statements.Add(parser.ParseStatement());
			}
		}

		private TSqlToken Peek(int offset)
		{
			var i = _index + offset;
			return i < _tokens.Count ? _tokens[i] : null;
		}

		private void SkipSemicolons()
		{
			while (Peek(0) != null && Peek(0).IsSymbol(";"))
				_index++;
		}

		private TSqlStatement ParseStatement()
		{
			SkipSemicolons();
			var token = Peek(0);
			if (token == null)
				throw new SqlServerException("Incorrect syntax near the end of the batch.");

			if (token.IsWord("if"))
			{
				_index++;
				var statement = new TSqlStatement { Kind = TSqlStatement.StatementKind.If, Tokens = ReadUntilBoundary(null) };
				statement.Then = ParseStatement();
				SkipSemicolons();
				if (Peek(0) != null && Peek(0).IsWord("else"))
				{
					_index++;
					statement.Else = ParseStatement();
				}
				return statement;
			}

			// Any begin opens a block in this stub, so begin tran, which SQL Server runs as a
			// transaction start, must be closed by an end here.
			if (token.IsWord("begin"))
			{
				_index++;
				var block = new TSqlStatement { Kind = TSqlStatement.StatementKind.Block, Body = new List<TSqlStatement>() };
				while (true)
				{
					SkipSemicolons();
					if (Peek(0) == null)
						throw new SqlServerException("Incorrect syntax: 'begin' without 'end'.");
					if (Peek(0).IsWord("end"))
					{
						_index++;
						return block;
					}
					block.Body.Add(ParseStatement());
				}
			}

			if (token.IsWord("declare"))
			{
				_index++;
				var declare = new TSqlStatement { Kind = TSqlStatement.StatementKind.Declare, Body = new List<TSqlStatement>() };
				while (true)
				{
					var name = Peek(0);
					if (name == null || name.Kind != TSqlToken.TokenKind.Variable)
						throw new SqlServerException("Incorrect syntax near 'declare'.");
					_index++;
					// The declared type is read past: SQLite values carry their own type.
					var type = ReadUntilBoundary(null, true);
					List<TSqlToken> value = null;
					if (Peek(0) != null && Peek(0).IsSymbol("="))
					{
						_index++;
						value = ReadUntilBoundary(null, true);
					}
					declare.Body.Add(new TSqlStatement { Kind = TSqlStatement.StatementKind.SetVariable, Name = name.Text, Tokens = value });
					if (Peek(0) == null || !Peek(0).IsSymbol(","))
						return declare;
					_index++;
				}
			}

			if (token.IsWord("set") && Peek(1) != null && Peek(1).Kind == TSqlToken.TokenKind.Variable && Peek(2) != null && Peek(2).IsSymbol("="))
			{
				_index += 3;
				return new TSqlStatement { Kind = TSqlStatement.StatementKind.SetVariable, Name = Peek(-2).Text, Tokens = ReadUntilBoundary(null) };
			}

			if (token.IsWord("else", "end"))
				throw new SqlServerException("Incorrect syntax near '" + token.Text + "'.");

			_index++;
			var tokens = new List<TSqlToken> { token };
			tokens.AddRange(ReadUntilBoundary(token));
			return new TSqlStatement { Kind = TSqlStatement.StatementKind.Sql, Tokens = tokens };
		}

		/// <summary>
		/// Reads the rest of a statement (or a condition, when first is null): up to a semicolon,
		/// an unmatched ')', or a keyword that starts another statement outside parentheses and
		/// case expressions. Insert keeps its one select, update its one set, and a union keeps
		/// the select that follows it.
		/// </summary>
		private List<TSqlToken> ReadUntilBoundary(TSqlToken first, bool stopAtComma = false)
		{
			var tokens = new List<TSqlToken>();
			int depth = 0, caseDepth = 0;
			bool sawSelectOrValues = false, sawSet = false;
			var kind = first == null ? string.Empty : first.Text.ToLowerInvariant();
			while (true)
			{
				var token = Peek(0);
				if (token == null)
					break;
				if (token.IsSymbol("("))
					depth++;
				else if (token.IsSymbol(")"))
				{
					if (depth == 0)
						break;
					depth--;
				}
				else if (depth == 0)
				{
					if (token.IsSymbol(";") || (stopAtComma && (token.IsSymbol(",") || token.IsSymbol("="))))
						break;
					if (token.IsWord("case"))
						caseDepth++;
					else if (token.IsWord("end"))
					{
						if (caseDepth == 0)
							break;
						caseDepth--;
					}
					else if (caseDepth == 0 && token.IsWord(StatementWords))
					{
						// A select at this level ends a statement that began with with, so a
						// common table expression is split from its select, while SQL Server reads
						// both as one statement.
						var previous = tokens.Count > 0 ? tokens[tokens.Count - 1] : null;
						if (token.IsWord("select") && previous != null && previous.IsWord("union", "all", "except", "intersect"))
						{
						}
						else if (token.IsWord("select") && kind == "insert" && !sawSelectOrValues)
							sawSelectOrValues = true;
						else if (token.IsWord("set") && kind == "update" && !sawSet)
							sawSet = true;
						else if (kind == "alter" && token.IsWord("drop", "alter") && Peek(1) != null && Peek(1).IsWord("column", "constraint"))
						{
						}
						else
							break;
					}
					else if (token.IsWord("values"))
						sawSelectOrValues = true;
				}
				tokens.Add(token);
				_index++;
			}
			return tokens;
		}
	}
}
