using System;
using System.Collections.Generic;

namespace SlamCms.Data
{
	/// <summary>
	/// A SharePoint site collection, a row of [SLAM].[SiteCollection].
	/// </summary>
	public class SiteCollection
	{
		public SiteCollection()
		{
			Sites = new List<Site>();
		}

		public Guid SiteCollectionId { get; set; }
		public string ServerRelativeUrl { get; set; }

		public List<Site> Sites { get; set; }
	}
}
