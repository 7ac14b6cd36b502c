using System;

namespace SlamCms.Caching
{
    /// <summary>
    /// What <see cref="HttpRuntimeCacheManager"/> records about an entry it saved.
    /// </summary>
    public class CacheEntryMetadata
    {
        public DateTime DateCreated { get; set; }
        public DateTime LastAccessed { get; set; }

        /// <summary>
        /// The timeout given to Save; null means the entry does not expire.
        /// </summary>
        public TimeSpan? Duration { get; set; }
        public bool SlidingExpiration { get; set; }
        public bool IsDirty { get; set; }

        /// <summary>
        /// Name of the cached value's type.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// The cached value.
        /// </summary>
        public object Data { get; set; }
    }
}
