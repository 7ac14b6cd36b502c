// Stands in for SQL Server (the server side of System.Data.SqlClient): one parsed statement of a
// T-SQL batch, run by TSqlBatch.
using System.Collections.Generic;

namespace SlamCms.Stubs.SqlServer
{
	internal sealed class TSqlStatement
	{
		public enum StatementKind
		{
			/// <summary>A plain statement in Tokens, rewritten and run on SQLite.</summary>
			Sql,
			/// <summary>if Tokens Then [else Else].</summary>
			If,
			/// <summary>begin Body end.</summary>
			Block,
			/// <summary>declare: Body holds one SetVariable per variable (no Tokens: null).</summary>
			Declare,
			/// <summary>set @Name = Tokens.</summary>
			SetVariable
		}

		public StatementKind Kind { get; set; }
		public List<TSqlToken> Tokens { get; set; }
		public string Name { get; set; }
		public TSqlStatement Then { get; set; }
		public TSqlStatement Else { get; set; }
		public List<TSqlStatement> Body { get; set; }
	}
}
