using System;

namespace SlamCms.Data
{
	/// <summary>
	/// Links a zone to one of its sites (table ZoneSite).
	/// </summary>
	public class ZoneSite
	{
		public string ZoneID { get; set; }
		public Guid SiteID { get; set; }
	}
}
