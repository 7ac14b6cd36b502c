// Stands in for SQL Server's DATEDIFF(datepart, startdate, enddate): the number of datepart
// boundaries crossed from start to end, registered with SQLite. The rewriter passes the date part
// as a string.
using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace SlamCms.Stubs.SqlServer
{
	[SqliteFunction(Name = "DATEDIFF", Arguments = 3, FuncType = FunctionType.Scalar)]
	internal sealed class DateDiffFunction : SqliteFunction
	{
		public override object Invoke(object[] args)
		{
			if (args[1] == null || args[1] is DBNull || args[2] == null || args[2] is DBNull)
				return DBNull.Value;
			var start = ToDateTime(args[1]);
			var end = ToDateTime(args[2]);
			switch (Convert.ToString(args[0]).ToLowerInvariant())
			{
				case "year":
				case "yy":
				case "yyyy":
					// Results are long here, whereas SQL Server's DATEDIFF returns int and raises
					// an overflow error for counts too large for it.
					return (long)(end.Year - start.Year);
				case "month":
				case "mm":
				case "m":
					return (long)((end.Year * 12 + end.Month) - (start.Year * 12 + start.Month));
				case "day":
				case "dd":
				case "d":
					return (long)(end.Date - start.Date).TotalDays;
				case "hour":
				case "hh":
					return Boundaries(start, end, TimeSpan.TicksPerHour);
				case "minute":
				case "mi":
				case "n":
					return Boundaries(start, end, TimeSpan.TicksPerMinute);
				case "second":
				case "ss":
				case "s":
					return Boundaries(start, end, TimeSpan.TicksPerSecond);
				case "millisecond":
				case "ms":
					return Boundaries(start, end, TimeSpan.TicksPerMillisecond);
				// Unlike SQL Server, the quarter, dayofyear, week, weekday, microsecond and
				// nanosecond date parts throw in this stub.
				default:
					throw new SqlServerException("'" + args[0] + "' is not a recognized datediff option.");
			}
		}

		private static long Boundaries(DateTime start, DateTime end, long unitTicks)
		{
			return end.Ticks / unitTicks - start.Ticks / unitTicks;
		}

		internal static DateTime ToDateTime(object value)
		{
			if (value is DateTime)
				return (DateTime)value;
			return DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
		}
	}
}
