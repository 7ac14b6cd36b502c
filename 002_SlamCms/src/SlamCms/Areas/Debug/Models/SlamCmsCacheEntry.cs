using System;

namespace SlamCms.Areas.Debug.Models
{
	/// <summary>
	/// A cache entry with the metadata kept by HttpRuntimeCacheManager.
	/// </summary>
	public class SlamCmsCacheEntry : SimpleCacheEntry
	{
		public DateTime DateCreated { get; set; }
		public DateTime LastAccessed { get; set; }
		public TimeSpan? Duration { get; set; }
		public bool SlidingExpiration { get; set; }
		public bool IsDirty { get; set; }
		public object Data { get; set; }
	}
}
