/*
 * Plain property bag holding a string Id, a timestamp and a flag.
 */
using System;
using System.Web;

namespace SlamCms.Caching
{
	internal class SqlCache
	{
		public string Id { get; set; }
		public DateTime LastInvalidationCalled { get; set; }
		public bool MustInvalidate { get; set; }
	}
}
