// Stands in for System.Data.SqlClient.SqlParameterCollection: the parameters of one command,
// found by name with or without the @ and ignoring case, as SQL Server names them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace SlamCms.Stubs.SqlServer
{
	public class SqlServerParameterCollection : DbParameterCollection
	{
		private readonly List<SqlServerParameter> _items = new List<SqlServerParameter>();
		private readonly object _syncRoot = new object();

		internal IEnumerable<SqlServerParameter> Items
		{
			get { return _items; }
		}

		public override int Count
		{
			get { return _items.Count; }
		}

		public override object SyncRoot
		{
			get { return _syncRoot; }
		}

		public override bool IsFixedSize
		{
			get { return false; }
		}

		public override bool IsReadOnly
		{
			get { return false; }
		}

		public override bool IsSynchronized
		{
			get { return false; }
		}

		public override int Add(object value)
		{
			_items.Add(Cast(value));
			return _items.Count - 1;
		}

		public override void AddRange(Array values)
		{
			foreach (var value in values)
				Add(value);
		}

		public override void Clear()
		{
			_items.Clear();
		}

		public override bool Contains(object value)
		{
			return _items.Contains(value as SqlServerParameter);
		}

		public override bool Contains(string value)
		{
			return IndexOf(value) >= 0;
		}

		public override void CopyTo(Array array, int index)
		{
			((ICollection)_items).CopyTo(array, index);
		}

		public override IEnumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		public override int IndexOf(object value)
		{
			return _items.IndexOf(value as SqlServerParameter);
		}

		public override int IndexOf(string parameterName)
		{
			var name = Normalize(parameterName);
			return _items.FindIndex(p => string.Equals(Normalize(p.ParameterName), name, StringComparison.OrdinalIgnoreCase));
		}

		public override void Insert(int index, object value)
		{
			_items.Insert(index, Cast(value));
		}

		/// <summary>
		/// A parameter not in the collection is silently ignored here, while SqlClient throws
		/// ArgumentException.
		/// </summary>
		public override void Remove(object value)
		{
			_items.Remove(value as SqlServerParameter);
		}

		public override void RemoveAt(int index)
		{
			_items.RemoveAt(index);
		}

		public override void RemoveAt(string parameterName)
		{
			_items.RemoveAt(CheckedIndexOf(parameterName));
		}

		protected override DbParameter GetParameter(int index)
		{
			return _items[index];
		}

		protected override DbParameter GetParameter(string parameterName)
		{
			return _items[CheckedIndexOf(parameterName)];
		}

		protected override void SetParameter(int index, DbParameter value)
		{
			_items[index] = Cast(value);
		}

		protected override void SetParameter(string parameterName, DbParameter value)
		{
			_items[CheckedIndexOf(parameterName)] = Cast(value);
		}

		private int CheckedIndexOf(string parameterName)
		{
			var index = IndexOf(parameterName);
			if (index < 0)
				throw new IndexOutOfRangeException("No parameter named '" + parameterName + "'.");
			return index;
		}

		private static string Normalize(string parameterName)
		{
			return (parameterName ?? string.Empty).TrimStart('@');
		}

		/// <summary>
		/// A null value throws InvalidCastException here, where SqlClient throws
		/// ArgumentNullException; nor is a parameter already held by another collection refused,
		/// which SqlClient does with ArgumentException.
		/// </summary>
		private static SqlServerParameter Cast(object value)
		{
			var parameter = value as SqlServerParameter;
			if (parameter == null)
				throw new InvalidCastException("Only SqlServerParameter objects can be added.");
			return parameter;
		}
	}
}
