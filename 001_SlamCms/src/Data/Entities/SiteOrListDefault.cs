using System;
using System.Collections.Generic;

namespace SlamCms.Data
{
	/// <summary>
	/// Default tags for the items of a site or list (table SiteOrListDefault).
	/// </summary>
	public class SiteOrListDefault
	{
		public SiteOrListDefault()
		{
			DefaultTags = new List<Tag>();
		}

		public string SiteOrListDefaultId { get; set; }
		public string Title { get; set; }
		public string SiteListUrl { get; set; }

		public List<Tag> DefaultTags { get; set; }
	}
}
