using System;

namespace SlamCms.Data
{
	/// <summary>
	/// A site a group has rights on (table GroupSite).
	/// </summary>
	public class GroupSite
	{
		public int GroupId { get; set; }
		public Guid SiteId { get; set; }
	}
}
