using System;

namespace SlamCms.Data
{
	/// <summary>
	/// The number of page clicks of a user (tracking reports).
	/// </summary>
	public class ContentItemStatics
	{
		public int UserId { get; set; }
		public int Clicks { get; set; }
	}
}
