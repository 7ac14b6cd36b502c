using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;

namespace SlamCms.Caching
{
    /// <summary>
    /// ICacheManager over the ASP.NET cache (HttpRuntime.Cache), shared by the whole application.
    /// Each saved value is stored under its key and its <see cref="CacheEntryMetadata"/> under
    /// key + "_m"; the metadata depends on the value, so it leaves the cache with it. Like
    /// DefaultCacheManager, Remove only marks a saved entry dirty.
    /// </summary>
    public class HttpRuntimeCacheManager : ICacheManager
    {
        public const string MetadataKeySuffix = "_m";

        private static Cache Cache
        {
            get { return HttpRuntime.Cache; }
        }

        public bool Contains(string key, bool allowDirty = true)
        {
            if (Cache.Get(key) == null)
            {
                return false;
            }

            var metadata = GetCacheEntryMetadata(key);
            return allowDirty || metadata == null || !metadata.IsDirty;
        }

        /// <summary>
        /// Also returns values put in the ASP.NET cache by others (they have no metadata).
        /// </summary>
        public T Get<T>(string key, bool allowDirty = true) where T : class
        {
            var value = Cache.Get(key);
            if (value == null)
            {
                return null;
            }

            var metadata = GetCacheEntryMetadata(key);
            if (metadata != null)
            {
                metadata.LastAccessed = DateTime.Now;
                if (!allowDirty && metadata.IsDirty)
                {
                    return null;
                }
            }

            return value as T;
        }

        /// <summary>
        /// Without a timeout the entry does not expire; with one it expires that long after the
        /// save, or after the last read when sliding. A null instance removes the entry.
        /// </summary>
        public void Save<T>(string key, T instance, TimeSpan? timeout = null, bool sliding = false) where T : class
        {
            if (instance == null)
            {
                Cache.Remove(key);
                Cache.Remove(key + MetadataKeySuffix);
                return;
            }

            var absoluteExpiration = Cache.NoAbsoluteExpiration;
            var slidingExpiration = Cache.NoSlidingExpiration;
            if (timeout.HasValue)
            {
                if (sliding)
                {
                    slidingExpiration = timeout.Value;
                }
                else
                {
                    absoluteExpiration = DateTime.UtcNow.Add(timeout.Value);
                }
            }

            // The value goes in first: replacing it drops the old metadata through its dependency.
            Cache.Insert(key, instance, null, absoluteExpiration, slidingExpiration);

            var now = DateTime.Now;
            var metadata = new CacheEntryMetadata
            {
                DateCreated = now,
                LastAccessed = now,
                Duration = timeout,
                SlidingExpiration = sliding,
                IsDirty = false,
                Type = instance.GetType().Name,
                Data = instance
            };
            Cache.Insert(key + MetadataKeySuffix, metadata, new CacheDependency(null, new[] { key }), Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration);
        }

        /// <summary>
        /// Marks an entry saved here dirty; an entry without metadata is removed outright.
        /// </summary>
        public void Remove(string key)
        {
            var metadata = GetCacheEntryMetadata(key);
            if (metadata != null)
            {
                metadata.IsDirty = true;
                return;
            }

            // A metadata entry goes with its value: removed alone, it would leave a dirty value
            // looking fresh (InvalidateKeys passes metadata keys too).
            if (Cache.Get(key) is CacheEntryMetadata)
            {
                return;
            }

            Cache.Remove(key);
        }

        /// <summary>
        /// A snapshot of every key in the ASP.NET cache, metadata keys included.
        /// </summary>
        public IEnumerable<string> Keys
        {
            get
            {
                var keys = new List<string>();
                foreach (DictionaryEntry entry in Cache)
                {
                    keys.Add((string)entry.Key);
                }
                return keys;
            }
        }

        /// <summary>
        /// The metadata of an entry saved through this manager, or null.
        /// </summary>
        public CacheEntryMetadata GetCacheEntryMetadata(string key)
        {
            return Cache.Get(key + MetadataKeySuffix) as CacheEntryMetadata;
        }
    }
}
