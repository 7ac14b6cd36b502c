// Stand-in for SLAM's data layer (Slam.Data): IDataServices over the current item's mapping database, and the
// DataContext extensions the profiles run their SQL with. Both use ADO.NET with the ProviderName slam.config
// gives the connection string, and log each statement in SlamItemContext's CommitActivity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Linq;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Slam.Configuration;

namespace Slam.Data
{
	public interface IDataServices
	{
		void Insert(string tableName, Hashtable values, bool dependent, string parentTableName);
		void Delete(string tableName, string id);
		void Delete(string tableName, string id, bool dependent, string keyColumn);
		void DeleteAllAssociations(string associationName, string column, string id);
		void Associate(string associationName, string firstColumn, string firstId, string secondColumn, string secondId);
	}

	// Tables are [schema].[name without non-word characters]; a dependent row (an attachment) belongs to a row
	// of parentTableName; a row is deleted by keyColumn, else by the table's first column.
	public class SqlDataServices : IDataServices
	{
		readonly IConfigurationManager configuration;

		public SqlDataServices(IConfigurationManager configuration) { this.configuration = configuration; }

		SlamSql Sql { get { return new SlamSql(configuration, SlamItemContext.ListItem == null ? null : SlamItemContext.ListItem.Web.Site); } }

		public void Insert(string tableName, Hashtable values, bool dependent, string parentTableName)
		{
			var keys = values.Keys.Cast<object>().Select(k => k.ToString()).ToList();
			Sql.Execute("insert into {0} (" + string.Join(", ", keys.Select(k => "[" + k + "]")) + ") values (" + string.Join(", ", keys.Select((k, i) => "@p" + i)) + ")",
				tableName, keys.Select(k => values[k]).ToArray());
		}

		public void Delete(string tableName, string id) { Delete(tableName, id, false, null); }

		public void Delete(string tableName, string id, bool dependent, string keyColumn) { Sql.Execute("delete from {0} where [" + keyColumn + "] = @p0", tableName, id); }

		public void DeleteAllAssociations(string associationName, string column, string id) { Delete(associationName, id, true, column); }

		public void Associate(string associationName, string firstColumn, string firstId, string secondColumn, string secondId)
		{
			Sql.Execute("insert into {0} ([" + firstColumn + "], [" + secondColumn + "]) values (@p0, @p1)", associationName, firstId, secondId);
		}
	}

	// The SQL run for the item being processed, in order.
	public class CommitActivity
	{
		public readonly List<string> Statements = new List<string>();
	}

	public static class DataContextExtensions
	{
		public static int ExecuteCommand(this DataContext context, CommitActivity activity, string command)
		{
			return Run(context, activity, command, c => c.ExecuteNonQuery());
		}

		public static IEnumerable<T> ExecuteQuery<T>(this DataContext context, CommitActivity activity, string query)
		{
			return Run(context, activity, query, c => { using (var r = c.ExecuteReader()) return SlamSql.Read<T>(r); });
		}

		// Over the DataContext's connection, or a connection of slam.config's provider for its connection string.
		static TResult Run<TResult>(DataContext context, CommitActivity activity, string sql, Func<DbCommand, TResult> run)
		{
			(activity ?? new CommitActivity()).Statements.Add(sql);
			var connectionString = context.Connection.ConnectionString;
			var provider = ComponentService.GetInstance<IConfigurationManager>().GetSection<ConnectionStringSection>("ConnectionStrings").GetProviderName(connectionString);
			bool own = provider != null && provider != "System.Data.SqlClient" && context.Connection is System.Data.SqlClient.SqlConnection;
			var connection = own ? SlamSql.Open(connectionString, provider) : (DbConnection)context.Connection;
			bool close = connection.State != ConnectionState.Open;
			if (close) connection.Open();
			try
			{
				using (var command = SlamSql.Command(connection, sql, new object[0]))
					return run(command);
			}
			finally
			{
				if (close) connection.Close();
			}
		}
	}

	// The database of the site collection's data mapping.
	internal class SlamSql
	{
		readonly string schema, connectionString, provider;

		internal SlamSql(IConfigurationManager configuration, Microsoft.SharePoint.SPSite site)
		{
			var xml = configuration as XmlConfigurationManager;
			var mapping = (xml == null ? configuration.DataMapping : xml.MappingFor(site)) as XmlSqlDataMapping;
			var section = configuration.GetSection<ConnectionStringSection>("ConnectionStrings");
			var name = mapping == null ? "" : mapping.GetConnectionString();
			schema = mapping == null ? "dbo" : mapping.GetDataSchema();
			connectionString = name.Length == 0 ? section.Default : section.GetConnectionString(name);
			provider = section.GetProviderName(name.Length == 0 ? connectionString : name);
		}

		internal string Table(string name) { return "[" + schema + "].[" + Regex.Replace(name, "[\\W\\s]", "") + "]"; }

		internal bool TableExists(string name)
		{
			try { return Run("select * from " + Table(name) + " where 1 = 0", c => c.ExecuteReader().FieldCount > 0); }
			catch (DbException) { return false; }
		}

		// {0} is the table; an empty key column "[]" is the table's first column. Deleting from a missing table does nothing.
		internal void Execute(string sql, string table, params object[] args)
		{
			if (sql.StartsWith("delete") && !TableExists(table)) return;
			if (sql.Contains("[]")) sql = sql.Replace("[]", "[" + Run("select * from " + Table(table) + " where 1 = 0", c => c.ExecuteReader().GetName(0)) + "]");
			Run(string.Format(sql, Table(table)), c => c.ExecuteNonQuery(), args);
		}

		T Run<T>(string sql, Func<DbCommand, T> run, params object[] args)
		{
			SlamItemContext.CommitActivity.Statements.Add(sql);
			using (var c = Open(connectionString, provider))
			using (var command = Command(c, sql, args))
				return run(command);
		}

		// A provider is an invariant name of DbProviderFactories, or a factory type with a static Instance.
		internal static DbConnection Open(string connectionString, string provider)
		{
			var type = provider == null ? null : Type.GetType(provider);
			var factory = type != null ? (DbProviderFactory)type.GetField("Instance").GetValue(null) : DbProviderFactories.GetFactory(provider ?? "System.Data.SqlClient");
			var c = factory.CreateConnection();
			c.ConnectionString = connectionString;
			c.Open();
			return c;
		}

		internal static DbCommand Command(DbConnection connection, string sql, object[] args)
		{
			var command = connection.CreateCommand();
			command.CommandText = sql;
			for (int i = 0; i < args.Length; i++)
			{
				var p = command.CreateParameter();
				p.ParameterName = "@p" + i;
				p.Value = args[i] ?? DBNull.Value;
				command.Parameters.Add(p);
			}
			return command;
		}

		// Simple types from the first column, other types by column name = property name.
		internal static List<T> Read<T>(IDataReader r)
		{
			var list = new List<T>();
			var t = typeof(T);
			while (r.Read())
			{
				if (t.IsValueType || t == typeof(string))
				{
					list.Add((T)Convert(r.GetValue(0), t));
					continue;
				}
				var item = Activator.CreateInstance<T>();
				for (int i = 0; i < r.FieldCount; i++)
				{
					var p = t.GetProperty(r.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
					if (p != null && p.CanWrite) p.SetValue(item, Convert(r.GetValue(i), p.PropertyType), null);
				}
				list.Add(item);
			}
			return list;
		}

		static object Convert(object value, Type type)
		{
			var target = Nullable.GetUnderlyingType(type) ?? type;
			if (value is DBNull) return target == type && type.IsValueType ? Activator.CreateInstance(type) : null;
			return target == typeof(Guid) ? new Guid(value.ToString()) : System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
		}
	}
}
