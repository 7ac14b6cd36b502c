using System;

namespace SlamCms.Data
{
	/// <summary>
	/// How often a tag was hit over the tracked period.
	/// </summary>
	public class TagPopularity
	{
		public string TagId { get; set; }
		public int Popularity { get; set; }
	}
}
