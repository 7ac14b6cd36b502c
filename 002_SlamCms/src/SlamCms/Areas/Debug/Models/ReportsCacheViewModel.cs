/*
 * Cache report contents, split into plain entries, SlamCms entries with metadata, and query result
 * entries.
 */
using System.Collections.Generic;

namespace SlamCms.Areas.Debug.Models
{
	public class ReportsCacheViewModel
	{
		public IEnumerable<SimpleCacheEntry> Other { get; set; }
		public IEnumerable<SlamCmsCacheEntry> SlamCms { get; set; }
		public IEnumerable<SlamCmsQueryResultCacheEntry> SlamCmsQueryResults { get; set; }
	}
}
