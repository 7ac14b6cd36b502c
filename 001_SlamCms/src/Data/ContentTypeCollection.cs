using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SlamCms.Data
{
	/// <summary>
	/// The content types (subclasses of ContentItem) a query knows or filters on. Each type keeps
	/// its columns in a table named after the type.
	/// </summary>
	public class ContentTypeCollection : IEnumerable<Type>
	{
		private readonly List<Type> _types = new List<Type>();

		public ContentTypeCollection Add(Type type)
		{
			if (type == null)
				throw new ArgumentNullException("type");

			if (!_types.Contains(type))
				_types.Add(type);

			return this;
		}

		public ContentTypeCollection Add(IEnumerable<Type> types)
		{
			if (types == null)
				throw new ArgumentNullException("types");

			foreach (var type in types)
				Add(type);

			return this;
		}

		public void Clear()
		{
			_types.Clear();
		}

		/// <summary>
		/// The type whose class name is typeName, ignoring case; null when none is known.
		/// </summary>
		public Type GetTypeByName(string typeName)
		{
			return _types.FirstOrDefault(t => string.Equals(t.Name, typeName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// The names of the column properties the type itself declares: public instance
		/// properties with a public setter and a simple type (primitives, enums, string, decimal,
		/// DateTime, Guid, TimeSpan, byte[] and their nullable forms). Inherited properties belong
		/// to the base type's table, and reference or list properties are no columns.
		/// </summary>
		public static IEnumerable<string> GetProperties(Type type, params string[] exclude)
		{
			if (type == null)
				throw new ArgumentNullException("type");

			exclude = exclude ?? new string[0];

			return type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
				.Where(p => p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
				.Where(p => IsColumnType(p.PropertyType))
				.Where(p => !exclude.Contains(p.Name, StringComparer.OrdinalIgnoreCase))
				.Select(p => p.Name)
				.ToList();
		}

		private static bool IsColumnType(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;

			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) ||
				type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(Guid) ||
				type == typeof(TimeSpan) || type == typeof(byte[]);
		}

		public IEnumerator<Type> GetEnumerator()
		{
			return _types.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
