// Stands in for SQL Server (the server side of System.Data.SqlClient): splits T-SQL text into
// tokens; comments and white space are dropped.
using System;
using System.Collections.Generic;
using System.Text;

namespace SlamCms.Stubs.SqlServer
{
	internal static class TSqlTokenizer
	{
		private static readonly string[] TwoCharSymbols = { "<>", "!=", ">=", "<=", "!<", "!>", "||" };

		public static List<TSqlToken> Tokenize(string sql)
		{
			var tokens = new List<TSqlToken>();
			int i = 0, n = sql.Length;
			while (i < n)
			{
				char c = sql[i];
				if (char.IsWhiteSpace(c))
				{
					i++;
				}
				else if (c == '-' && i + 1 < n && sql[i + 1] == '-')
				{
					while (i < n && sql[i] != '\n')
						i++;
				}
				else if (c == '/' && i + 1 < n && sql[i + 1] == '*')
				{
					var end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
					i = end < 0 ? n : end + 2;
				}
				else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\''))
				{
					// N'...' is a unicode literal in T-SQL; SQLite text is unicode already.
					if (c != '\'')
						i++;
					tokens.Add(new TSqlToken(TSqlToken.TokenKind.String, ReadQuoted(sql, ref i, '\'', '\'')));
				}
				else if (c == '[')
				{
					tokens.Add(new TSqlToken(TSqlToken.TokenKind.QuotedName, ReadQuoted(sql, ref i, '[', ']')));
				}
				else if (c == '"')
				{
					tokens.Add(new TSqlToken(TSqlToken.TokenKind.QuotedName, ReadQuoted(sql, ref i, '"', '"')));
				}
				else if (c == '@')
				{
					int start = i++;
					if (i < n && sql[i] == '@')
						i++;
					while (i < n && IsWordChar(sql[i]))
						i++;
					tokens.Add(new TSqlToken(TSqlToken.TokenKind.Variable, sql.Substring(start, i - start)));
				}
				else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
				{
					// A hex literal such as 0x1F is not read as one number here, unlike in SQL
					// Server.
					int start = i;
					while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.'))
						i++;
					if (i < n && (sql[i] == 'e' || sql[i] == 'E') && i + 1 < n && (char.IsDigit(sql[i + 1]) || sql[i + 1] == '-' || sql[i + 1] == '+'))
					{
						i += 2;
						while (i < n && char.IsDigit(sql[i]))
							i++;
					}
					tokens.Add(new TSqlToken(TSqlToken.TokenKind.Number, sql.Substring(start, i - start)));
				}
				else if (char.IsLetter(c) || c == '_' || c == '#')
				{
					int start = i;
					while (i < n && (IsWordChar(sql[i]) || sql[i] == '#' || sql[i] == '$'))
						i++;
					tokens.Add(new TSqlToken(TSqlToken.TokenKind.Word, sql.Substring(start, i - start)));
				}
				else
				{
					var symbol = c.ToString();
					if (i + 1 < n && Array.IndexOf(TwoCharSymbols, sql.Substring(i, 2)) >= 0)
						symbol = sql.Substring(i, 2);
					i += symbol.Length;
					tokens.Add(new TSqlToken(TSqlToken.TokenKind.Symbol, symbol));
				}
			}
			return tokens;
		}

		private static bool IsWordChar(char c)
		{
			return char.IsLetterOrDigit(c) || c == '_';
		}

		/// <summary>
		/// Reads from the opening quote at i to its closing quote; a doubled closing quote stands
		/// for one.
		/// </summary>
		private static string ReadQuoted(string sql, ref int i, char open, char close)
		{
			var sb = new StringBuilder();
			i++;
			while (true)
			{
				if (i >= sql.Length)
					throw new SqlServerException("Unclosed quotation mark after the character string '" + sb + "'.");
				if (sql[i] == close)
				{
					if (i + 1 < sql.Length && sql[i + 1] == close)
					{
						sb.Append(close);
						i += 2;
						continue;
					}
					i++;
					return sb.ToString();
				}
				sb.Append(sql[i++]);
			}
		}
	}
}
