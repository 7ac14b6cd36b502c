// Stands in for SQL Server (the server side of System.Data.SqlClient): one token of T-SQL text,
// read by TSqlTokenizer and rewritten by TSqlRewriter for SQLite.
using System;

namespace SlamCms.Stubs.SqlServer
{
	internal sealed class TSqlToken
	{
		public enum TokenKind { Word, QuotedName, String, Number, Variable, Symbol }

		public TSqlToken(TokenKind kind, string text)
		{
			Kind = kind;
			Text = text;
		}

		public TokenKind Kind { get; private set; }

		/// <summary>
		/// Words, numbers, variables and symbols keep their text; quoted names and strings keep
		/// their unescaped content.
		/// </summary>
		public string Text { get; private set; }

		public bool IsWord(params string[] words)
		{
			if (Kind != TokenKind.Word)
				return false;
			foreach (var word in words)
				if (string.Equals(Text, word, StringComparison.OrdinalIgnoreCase))
					return true;
			return false;
		}

		public bool IsSymbol(string symbol)
		{
			return Kind == TokenKind.Symbol && Text == symbol;
		}

		/// <summary>
		/// A plain or quoted name; temp table names (#X) are plain words here.
		/// </summary>
		public bool IsName
		{
			get { return Kind == TokenKind.Word || Kind == TokenKind.QuotedName; }
		}

		/// <summary>
		/// The SQLite spelling: names in double quotes (temp names keep their #), strings in
		/// single quotes.
		/// </summary>
		public string ToSqlite()
		{
			switch (Kind)
			{
				case TokenKind.QuotedName:
					return "\"" + Text.Replace("\"", "\"\"") + "\"";
				case TokenKind.String:
					return "'" + Text.Replace("'", "''") + "'";
				case TokenKind.Word:
					return Text.StartsWith("#") ? "\"" + Text + "\"" : Text;
				default:
					return Text;
			}
		}

		public override string ToString()
		{
			return ToSqlite();
		}
	}
}
