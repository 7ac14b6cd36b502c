using System;

namespace SlamCms.Data
{
	/// <summary>
	/// A SharePoint list holding content items, a row of [SLAM].[List].
	/// </summary>
	public class List
	{
		public Guid ListId { get; set; }
		public Guid SiteId { get; set; }
		public string DefaultViewUrl { get; set; }
		public string NewFormUrl { get; set; }
		public string EditFormUrl { get; set; }
		public string DisplayFormUrl { get; set; }

		public Site Site { get; set; }
	}
}
