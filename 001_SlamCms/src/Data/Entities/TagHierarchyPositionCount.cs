using System;

namespace SlamCms.Data
{
	/// <summary>
	/// The number of content items tagged at a tag tree position.
	/// </summary>
	public class TagHierarchyPositionCount
	{
		public int PositionId { get; set; }
		public int ContentItemCount { get; set; }
	}
}
