// Stands in for System.Data.SqlClient.SqlClientFactory: the ADO.NET provider of the SQLite
// stand-in for SQL Server. Invariant name "SlamCms.Stubs.SqlServer"; register it under
// system.data/DbProviderFactories with type
// "SlamCms.Stubs.SqlServer.SqlServerProviderFactory, SlamCms.Stubs.SqlServer", or use Instance.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace SlamCms.Stubs.SqlServer
{
	public sealed class SqlServerProviderFactory : DbProviderFactory
	{
		public const string InvariantName = "SlamCms.Stubs.SqlServer";

		public static readonly SqlServerProviderFactory Instance = new SqlServerProviderFactory();

		private SqlServerProviderFactory()
		{
		}

		public override DbConnection CreateConnection()
		{
			return new SqlServerConnection();
		}

		public override DbCommand CreateCommand()
		{
			return new SqlServerCommand();
		}

		public override DbParameter CreateParameter()
		{
			return new SqlServerParameter();
		}

		/// <summary>
		/// Registers the factory under InvariantName for DbProviderFactories.GetFactory, for hosts
		/// without a system.data/DbProviderFactories entry in their configuration file (tests,
		/// tools). GetFactory reads a table it copies once from the configuration; this adds the
		/// factory's row to that table. Registering twice does nothing. Given another invariant name
		/// (System.Data.SqlClient for code that asks for SQL Server's client by name), the factory
		/// takes that name's row.
		/// </summary>
		public static void Register(string invariantName = InvariantName)
		{
			var getTable = typeof(DbProviderFactories).GetMethod("GetProviderTable", BindingFlags.Static | BindingFlags.NonPublic);
			var table = getTable == null ? null : getTable.Invoke(null, null) as DataTable;
			if (table == null)
				throw new NotSupportedException("Register " + InvariantName + " under system.data/DbProviderFactories in the configuration file.");
			lock (table)
			{
				var row = table.Rows.Find(invariantName);
				if (row != null && (string)row["AssemblyQualifiedName"] != typeof(SqlServerProviderFactory).AssemblyQualifiedName)
					table.Rows.Remove(row);
				if (table.Rows.Find(invariantName) == null)
					table.Rows.Add("SlamCms SQL Server stand-in", "T-SQL run on SQLite", invariantName, typeof(SqlServerProviderFactory).AssemblyQualifiedName);
			}
		}

		/// <summary>
		/// Creates the database file at path afresh (an existing file is replaced) and runs the
		/// T-SQL scripts on it in order; a line holding only GO ends a batch, as in SQL Server's
		/// tools.
		/// </summary>
		public static void CreateDatabase(string path, params string[] scriptFiles)
		{
			var fullPath = SqlServerConnection.ResolvePath(path);
			if (File.Exists(fullPath))
				File.Delete(fullPath);
			var directory = Path.GetDirectoryName(fullPath);
			if (!string.IsNullOrEmpty(directory))
				Directory.CreateDirectory(directory);
			File.WriteAllBytes(fullPath, new byte[0]);
			var connectionString = new DbConnectionStringBuilder();
			connectionString["Data Source"] = fullPath;
			using (var connection = new SqlServerConnection(connectionString.ConnectionString))
			{
				connection.Open();
				foreach (var scriptFile in scriptFiles)
				{
					foreach (var batch in Regex.Split(File.ReadAllText(scriptFile), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
					{
						if (batch.Trim().Length == 0)
							continue;
						using (var command = new SqlServerCommand(batch, connection))
							command.ExecuteNonQuery();
					}
				}
			}
		}
	}
}
