// Stands in for System.Data.SqlClient.SqlParameter: a named value for an @name in the command
// text. The name may be given with or without its @.
using System;
using System.Data;
using System.Data.Common;

namespace SlamCms.Stubs.SqlServer
{
	public class SqlServerParameter : DbParameter
	{
		private DbType? _dbType;

		public SqlServerParameter()
		{
			ParameterName = string.Empty;
			SourceColumn = string.Empty;
			Direction = ParameterDirection.Input;
			SourceVersion = DataRowVersion.Current;
		}

		public SqlServerParameter(string parameterName, object value) : this()
		{
			ParameterName = parameterName;
			Value = value;
		}

		/// <summary>
		/// Unless set, the type follows the value, as SqliteParameter infers it.
		/// </summary>
		public override DbType DbType
		{
			get { return _dbType ?? (Value == null || Value is DBNull ? DbType.Object : new Mono.Data.Sqlite.SqliteParameter("p", Value).DbType); }
			set { _dbType = value; }
		}

		public bool HasDbType
		{
			get { return _dbType.HasValue; }
		}

		public override void ResetDbType()
		{
			_dbType = null;
		}

		public override ParameterDirection Direction { get; set; }
		public override bool IsNullable { get; set; }
		public override string ParameterName { get; set; }
		public override int Size { get; set; }
		public override string SourceColumn { get; set; }
		public override bool SourceColumnNullMapping { get; set; }
		public override DataRowVersion SourceVersion { get; set; }
		public override object Value { get; set; }
	}
}
