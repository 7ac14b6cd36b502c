/*
 * Keeps cached objects in a process-wide static dictionary that every DefaultCacheManager instance
 * shares. Each value is wrapped in an entry that records its creation time, last access time and a
 * dirty flag. Removing a key only flags its entry dirty, so callers decide per call, through
 * allowDirty, whether flagged values still count. Saving under an existing key replaces the entry
 * with a fresh, clean one.
 */
using System;
using System.Collections.Generic;
using SlamCms.Collections;

namespace SlamCms.Caching
{
    public class DefaultCacheManager : ICacheManager
    {
        private static SafeDictionary<string, CacheEntry> cache 
            = new SafeDictionary<string, CacheEntry>();

        public bool Contains(string key, bool allowDirty = true)
        {
            CacheEntry entry;

            if (cache.TryGetValue(key, out entry))
            {
                if (allowDirty == false && entry.IsDirty)
                {
                    return false;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null when the key is absent, when the entry is dirty and allowDirty is false, or
        /// when the stored value is not a T. LastAccessed is updated for any entry found, even one
        /// it refuses to return.
        /// </summary>
        public T Get<T>(string key, bool allowDirty = true) where T : class
        {
            T retVal = null;

            CacheEntry entry;

            if (cache.TryGetValue(key, out entry))
            {
                if (allowDirty || !entry.IsDirty)
                {
                    retVal = entry.Value as T;
                }

                entry.LastAccessed = DateTime.Now;
            }

            return retVal;
        }

        public void Save<T>(string key, T instance, TimeSpan? timeout = null, bool sliding = false) where T : class
        {
            cache[key] = CacheEntry.Create(key, instance);
        }

        /// <summary>
        /// The entry stays in the dictionary and still appears in Keys, and Get with the default
        /// allowDirty of true still returns it.
        /// </summary>
        public void Remove(string key)
        {
            CacheEntry entry;

            if (cache.TryGetValue(key, out entry))
            {
                entry.IsDirty = true;
            }
        }

        public IEnumerable<string> Keys
        {
            get
            {
                return cache.Keys;
            }
        }

        private class CacheEntry
        {
            public static CacheEntry Create(string key, object value)
            {
                return new CacheEntry
                {
                    DateCreated = DateTime.Now,
                    LastAccessed = DateTime.Now,
                    IsDirty = false,
                    Key = key,
                    Value = value
                };
            }

            public DateTime DateCreated { get; set; }
            public DateTime LastAccessed { get; set; }
            public bool IsDirty { get; set; }
            public string Key { get; set; }
            public object Value { get; set; }
        }
    }
}
