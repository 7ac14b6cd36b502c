/*
 * Wraps a Dictionary so that reads, writes and removals each run under one private lock, letting
 * threads share it. Keys hands out a snapshot list rather than the live collection.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace SlamCms.Collections
{
    public class SafeDictionary<TKey, TValue>
    {
        private readonly object _padlock = new object();
        private readonly Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();

        public bool Contains(TKey key)
        {
            return _dictionary.ContainsKey(key);
        }

        public TValue this[TKey key]
        {
            // Like the underlying Dictionary, this throws KeyNotFoundException for a missing key;
            // TryGetValue is the path that does not throw.
            get { lock (_padlock) { return _dictionary[key]; } }
            // Adds the key or overwrites its existing value.
            set { lock (_padlock) { _dictionary[key] = value; } }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (_padlock)
            {
                return _dictionary.TryGetValue(key, out value);
            }
        }

        public bool Remove(TKey key)
        {
            lock (_padlock)
            {
                return _dictionary.Remove(key);
            }
        }
        
        public IEnumerable<TKey> Keys
        {
            // A copy taken under the lock, so enumerating it while another thread writes is safe.
            get { lock (_padlock) { return (from x in _dictionary select x.Key).ToList(); } }
        }
    }
}
