namespace SlamCms.Areas.Debug.Models
{
	/// <summary>
	/// A cached content query result: its content type, item count and timings.
	/// </summary>
	public class SlamCmsQueryResultCacheEntry : SlamCmsCacheEntry
	{
		public string ContentType { get; set; }
		public int Items { get; set; }
		public double QueryExecutionMs { get; set; }
		public double QueryDeserializationMs { get; set; }
	}
}
