// Stand-in for Dapper.Contrib: Get<T>(id) and Insert(entity) on IDbConnection. The table is
// named after the entity type, the key is the property marked [Key] (an identity column), the
// other public read/write properties are the columns. Values always go as parameters.
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Dapper
{
	public static class SqlMapperExtensions
	{
		private static readonly ConcurrentDictionary<Type, PropertyInfo> KeyProperties = new ConcurrentDictionary<Type, PropertyInfo>();

		/// <summary>
		/// The row whose key equals id, or null (default(T)) when there is none.
		/// </summary>
		public static T Get<T>(this IDbConnection connection, object id) where T : class
		{
			var type = typeof(T);
			var key = GetKeyProperty(type);
			var sql = "select * from [" + type.Name + "] where [" + key.Name + "] = @id";
			return connection.Query<T>(sql, new { id }).FirstOrDefault();
		}

		/// <summary>
		/// Inserts every column but the key, then reads back the identity the database gave the
		/// row, stores it in the key property and returns it.
		/// </summary>
		public static long Insert<T>(this IDbConnection connection, T entity) where T : class
		{
			if (entity == null)
				throw new ArgumentNullException("entity");

			var type = typeof(T);
			var key = GetKeyProperty(type);
			var columns = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p != key && IsColumnType(p.PropertyType))
				.Select(p => p.Name)
				.ToList();

			var sql = "insert into [" + type.Name + "] (" + string.Join(", ", columns.Select(c => "[" + c + "]")) + ") values ("
				+ string.Join(", ", columns.Select(c => "@" + c)) + "); select @@IDENTITY";

			var identity = connection.ExecuteScalar(sql, entity);
			if (identity == null || identity is DBNull)
				throw new InvalidOperationException("The insert into " + type.Name + " returned no identity.");

			var id = Convert.ToInt64(identity);
			var keyType = Nullable.GetUnderlyingType(key.PropertyType) ?? key.PropertyType;
			key.SetValue(entity, Convert.ChangeType(id, keyType), null);
			return id;
		}

		private static PropertyInfo GetKeyProperty(Type type)
		{
			return KeyProperties.GetOrAdd(type, t =>
			{
				var key = t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
					.FirstOrDefault(p => p.IsDefined(typeof(KeyAttribute), true));
				if (key == null)
					throw new InvalidOperationException("The type " + t.FullName + " has no property marked [Key].");
				return key;
			});
		}

		private static bool IsColumnType(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
				|| type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(Guid)
				|| type == typeof(TimeSpan) || type == typeof(byte[]);
		}
	}
}
