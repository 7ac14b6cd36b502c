using System;
using System.Collections.Generic;

namespace SlamCms.Data
{
	/// <summary>
	/// A group of sites that share a tag tree, a row of table Zone.
	/// </summary>
	public class Zone
	{
		public Zone()
		{
			Sites = new List<Site>();
		}

		public string ZoneId { get; set; }
		public string Title { get; set; }
		public string Icon { get; set; }
		public string TagTreeId { get; set; }

		public List<Site> Sites { get; set; }
	}
}
