using System;
using System.Collections.Generic;

namespace SlamCms.Data
{
	/// <summary>
	/// A SharePoint site (web), a row of [SLAM].[Site]. Zones, Lists and SiteCollection are linked by the DataContext.
	/// </summary>
	public class Site
	{
		public Site()
		{
			Zones = new List<Zone>();
			Lists = new List<List>();
		}

		public Guid SiteId { get; set; }
		public Guid SiteCollectionId { get; set; }
		public string Name { get; set; }
		public string Title { get; set; }
		public string Url { get; set; }

		public SiteCollection SiteCollection { get; set; }
		public List<Zone> Zones { get; set; }
		public List<List> Lists { get; set; }
	}
}
