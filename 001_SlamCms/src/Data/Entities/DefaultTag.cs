using System;

namespace SlamCms.Data
{
	/// <summary>
	/// A default tag of a site or list (table DefaultTag).
	/// </summary>
	public class DefaultTag
	{
		public string SiteOrListDefaultId { get; set; }
		public string TagId { get; set; }
	}
}
