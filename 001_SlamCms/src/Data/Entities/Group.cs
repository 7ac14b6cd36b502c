using System;
using System.Collections.Generic;

namespace SlamCms.Data
{
	/// <summary>
	/// A SharePoint group and its rights (table Group).
	/// </summary>
	public class Group
	{
		public Group()
		{
			Sites = new List<Site>();
		}

		public int GroupId { get; set; }
		public int SiteCollectionGroupId { get; set; }
		public string Name { get; set; }
		public bool View { get; set; }
		public bool Add { get; set; }
		public bool Edit { get; set; }
		public bool Approve { get; set; }

		public List<Site> Sites { get; set; }
	}
}
