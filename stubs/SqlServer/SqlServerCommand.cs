// Stands in for System.Data.SqlClient.SqlCommand: a T-SQL batch with its parameters, rewritten
// for SQLite and run by TSqlBatch on the connection's SQLite database.
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace SlamCms.Stubs.SqlServer
{
	public class SqlServerCommand : DbCommand
	{
		private readonly SqlServerParameterCollection _parameters = new SqlServerParameterCollection();
		private string _commandText = string.Empty;

		public SqlServerCommand()
		{
			CommandTimeout = 30;
			CommandType = CommandType.Text;
			UpdatedRowSource = UpdateRowSource.None;
		}

		public SqlServerCommand(string commandText, SqlServerConnection connection) : this()
		{
			CommandText = commandText;
			Connection = connection;
		}

		public override string CommandText
		{
			get { return _commandText; }
			set { _commandText = value ?? string.Empty; }
		}

		public override int CommandTimeout { get; set; }

		/// <summary>
		/// Only Text runs: the stand-in holds no stored procedures.
		/// </summary>
		public override CommandType CommandType { get; set; }

		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }

		public new SqlServerConnection Connection { get; set; }

		protected override DbConnection DbConnection
		{
			get { return Connection; }
			set
			{
				if (value != null && !(value is SqlServerConnection))
					throw new InvalidCastException("The connection must be a SqlServerConnection.");
				Connection = (SqlServerConnection)value;
			}
		}

		public new SqlServerParameterCollection Parameters
		{
			get { return _parameters; }
		}

		protected override DbParameterCollection DbParameterCollection
		{
			get { return _parameters; }
		}

		/// <summary>
		/// A transaction from SqlServerConnection.BeginTransaction (SQLite's own); SQLite runs
		/// every command of the connection inside it anyway.
		/// </summary>
		protected override DbTransaction DbTransaction { get; set; }

		public new SqlServerParameter CreateParameter()
		{
			return new SqlServerParameter();
		}

		protected override DbParameter CreateDbParameter()
		{
			return CreateParameter();
		}

		public override void Cancel()
		{
			throw new NotSupportedException("The SQLite stand-in cannot cancel a running command.");
		}

		/// <summary>
		/// SQLite prepares each statement of the batch as it runs it.
		/// </summary>
		public override void Prepare()
		{
			CreateBatch();
		}

		public override int ExecuteNonQuery()
		{
			return CreateBatch().ExecuteNonQuery(CommandText);
		}

		public override object ExecuteScalar()
		{
			using (var reader = ExecuteDbDataReader(CommandBehavior.Default))
				return reader.Read() && reader.FieldCount > 0 ? reader.GetValue(0) : null;
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return CreateBatch().ExecuteReader(CommandText, behavior);
		}

		private TSqlBatch CreateBatch()
		{
			if (Connection == null)
				throw new InvalidOperationException("The command has no connection.");
			if (Connection.State != ConnectionState.Open)
				throw new InvalidOperationException("The command requires an open connection; the connection's current state is " + Connection.State + ".");
			if (CommandType != CommandType.Text)
				throw new NotSupportedException("The SQLite stand-in runs CommandType.Text only.");
			return new TSqlBatch(Connection.SqliteConnection, DbTransaction as SqliteTransaction, _parameters.Items);
		}
	}
}
