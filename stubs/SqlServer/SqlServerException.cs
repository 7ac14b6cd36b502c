// Stands in for SQL Server's SqlException: the error raised for a batch the stand-in cannot parse
// or run.
using System;
using System.Data.Common;

namespace SlamCms.Stubs.SqlServer
{
	public class SqlServerException : DbException
	{
		public SqlServerException(string message) : base(message)
		{
		}

		public SqlServerException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
