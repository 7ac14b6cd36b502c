namespace SlamCms.Areas.Debug.Models
{
	/// <summary>
	/// A cache entry stored without SlamCms metadata.
	/// </summary>
	public class SimpleCacheEntry
	{
		public string Key { get; set; }
		public string Type { get; set; }
	}
}
