// Stands in for System.Data.SqlClient.SqlConnection: a connection to a SQLite database file that
// takes the T-SQL the product writes. Connection string: "Data Source=<file>"; a relative path
// or |DataDirectory| is resolved against the application's base directory (its App_Data under
// ASP.NET).
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace SlamCms.Stubs.SqlServer
{
	public class SqlServerConnection : DbConnection
	{
		private static readonly object FunctionsLock = new object();
		private static bool _functionsRegistered;
		private string _connectionString = string.Empty;
		private SqliteConnection _sqlite;

		public SqlServerConnection()
		{
		}

		public SqlServerConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public override string ConnectionString
		{
			get { return _connectionString; }
			set
			{
				if (State != ConnectionState.Closed)
					throw new InvalidOperationException("The connection string cannot be changed while the connection is open.");
				_connectionString = value ?? string.Empty;
			}
		}

		/// <summary>
		/// The database file's name without its extension.
		/// </summary>
		public override string Database
		{
			get { return Path.GetFileNameWithoutExtension(DataSource); }
		}

		/// <summary>
		/// The full path of the SQLite file.
		/// </summary>
		public override string DataSource
		{
			get
			{
				var builder = new DbConnectionStringBuilder { ConnectionString = _connectionString };
				object value;
				if (!builder.TryGetValue("Data Source", out value) && !builder.TryGetValue("DataSource", out value))
					return string.Empty;
				return ResolvePath(Convert.ToString(value));
			}
		}

		public override string ServerVersion
		{
			get { return "SQLite " + (_sqlite != null && _sqlite.State == ConnectionState.Open ? _sqlite.ServerVersion : string.Empty); }
		}

		public override ConnectionState State
		{
			get { return _sqlite == null ? ConnectionState.Closed : _sqlite.State; }
		}

		protected override DbProviderFactory DbProviderFactory
		{
			get { return SqlServerProviderFactory.Instance; }
		}

		internal SqliteConnection SqliteConnection
		{
			get { return _sqlite; }
		}

		public override void Open()
		{
			if (State == ConnectionState.Open)
				throw new InvalidOperationException("The connection is already open.");
			var dataSource = DataSource;
			if (dataSource.Length == 0)
				throw new ArgumentException("The connection string names no Data Source.");
			// As with SQL Server, the database must exist: SqlServerProviderFactory.CreateDatabase
			// makes it.
			if (dataSource != ":memory:" && !File.Exists(dataSource))
				throw new SqlServerException("Cannot open database \"" + dataSource + "\": the file does not exist.");
			RegisterFunctions();
			var builder = new DbConnectionStringBuilder();
			builder["Data Source"] = dataSource;
			// Guids are stored as text, so the script literals and the bound Guid values compare.
			builder["BinaryGUID"] = "False";
			builder["Default Timeout"] = "30";
			// As on SQL Server, an open reader on one connection doesn't stop another's commit.
			builder["Journal Mode"] = "Wal";
			if (_sqlite != null)
				_sqlite.Dispose();
			_sqlite = new SqliteConnection(builder.ConnectionString);
			_sqlite.Open();
			OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
		}

		/// <summary>
		/// Open and Close raise StateChange, as SqlConnection does (Entity Framework follows it).
		/// </summary>
		public override void Close()
		{
			if (State == ConnectionState.Closed)
				return;
			_sqlite.Close();
			OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _sqlite != null)
			{
				Close();
				_sqlite.Dispose();
				_sqlite = null;
			}
			base.Dispose(disposing);
		}

		public override void ChangeDatabase(string databaseName)
		{
			// The file's own database is the one it is on (LINQ to SQL's DatabaseExists asks so).
			if (string.Equals(databaseName, Database, StringComparison.OrdinalIgnoreCase))
				return;
			throw new NotSupportedException("A SQLite file is one database; open another connection instead.");
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			if (State != ConnectionState.Open)
				throw new InvalidOperationException("BeginTransaction requires an open connection.");
			return _sqlite.BeginTransaction();
		}

		public new SqlServerCommand CreateCommand()
		{
			return new SqlServerCommand { Connection = this };
		}

		protected override DbCommand CreateDbCommand()
		{
			return CreateCommand();
		}

		internal static string ResolvePath(string dataSource)
		{
			const string dataDirectory = "|DataDirectory|";
			if (dataSource == ":memory:")
				return dataSource;
			var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
			if (dataSource.StartsWith(dataDirectory, StringComparison.OrdinalIgnoreCase))
			{
				var directory = AppDomain.CurrentDomain.GetData("DataDirectory") as string;
				if (string.IsNullOrEmpty(directory))
					directory = baseDirectory;
				dataSource = Path.Combine(directory, dataSource.Substring(dataDirectory.Length).TrimStart('/', '\\'));
			}
			return Path.GetFullPath(Path.Combine(baseDirectory, dataSource));
		}

		/// <summary>
		/// The T-SQL functions SQLite lacks; SQLite binds them to each connection as it opens.
		/// </summary>
		private static void RegisterFunctions()
		{
			lock (FunctionsLock)
			{
				if (_functionsRegistered)
					return;
				SqliteFunction.RegisterFunction(typeof(GetDateFunction));
				SqliteFunction.RegisterFunction(typeof(DateDiffFunction));
				SqliteFunction.RegisterFunction(typeof(DateAddFunction));
				_functionsRegistered = true;
			}
		}
	}
}
