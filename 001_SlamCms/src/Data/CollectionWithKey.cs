using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SlamCms.Data
{
	/// <summary>
	/// A read-only list of items indexed by a key taken from each item. Enumeration keeps the
	/// order the items were given in; a key seen twice keeps its first item in the index.
	/// </summary>
	public class CollectionWithKey<TKey, TValue> : IEnumerable<TValue> where TValue : class
	{
		private readonly Func<TValue, TKey> _keySelector;
		private readonly List<TValue> _items;
		private readonly Dictionary<TKey, TValue> _index;

		public CollectionWithKey(Func<TValue, TKey> keySelector, IEnumerable<TValue> items)
		{
			if (keySelector == null)
				throw new ArgumentNullException("keySelector");

			_keySelector = keySelector;
			_items = items == null ? new List<TValue>() : items.ToList();
			_index = new Dictionary<TKey, TValue>();

			foreach (var item in _items)
			{
				var key = keySelector(item);
				if (key != null && !_index.ContainsKey(key))
					_index.Add(key, item);
			}
		}

		public int Count
		{
			get { return _items.Count; }
		}

		/// <summary>
		/// The item with this key, or null when there is none.
		/// </summary>
		public TValue Find(TKey key)
		{
			if (key == null)
				return null;

			TValue item;
			return _index.TryGetValue(key, out item) ? item : null;
		}

		/// <summary>
		/// The items with these keys, in the order of the keys; keys with no item are skipped.
		/// </summary>
		public IEnumerable<TValue> Find(IEnumerable<TKey> keys)
		{
			if (keys == null)
				return Enumerable.Empty<TValue>();

			return keys.Select(Find).Where(x => x != null).ToList();
		}

		public IEnumerator<TValue> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
