// Stands in for SQL Server's GETDATE(): the server's local clock, registered with SQLite and
// written in the same text form the provider uses for datetime values.
using System;
using Mono.Data.Sqlite;

namespace SlamCms.Stubs.SqlServer
{
	[SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
	internal sealed class GetDateFunction : SqliteFunction
	{
		public override object Invoke(object[] args)
		{
			return DateTime.Now;
		}
	}
}
