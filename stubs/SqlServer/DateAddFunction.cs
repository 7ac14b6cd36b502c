// Stands in for SQL Server's DATEADD(datepart, number, date) for the date part the project uses
// (day), registered with SQLite. The rewriter passes the date part as a string.
using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace SlamCms.Stubs.SqlServer
{
	[SqliteFunction(Name = "DATEADD", Arguments = 3, FuncType = FunctionType.Scalar)]
	internal sealed class DateAddFunction : SqliteFunction
	{
		public override object Invoke(object[] args)
		{
			if (args[2] == null || args[2] is DBNull)
				return DBNull.Value;
			var part = Convert.ToString(args[0]).ToLowerInvariant();
			if (part != "day" && part != "dd" && part != "d")
				throw new SqlServerException("'" + args[0] + "' is not a recognized dateadd option.");
			var date = DateDiffFunction.ToDateTime(args[2]);
			return date.AddDays(Convert.ToDouble(args[1], CultureInfo.InvariantCulture));
		}
	}
}
