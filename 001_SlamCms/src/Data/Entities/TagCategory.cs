using System;

namespace SlamCms.Data
{
	/// <summary>
	/// A tag category, the first level of a tag tree (table TagCategory). Relatable categories relate content items that share their tags.
	/// </summary>
	public class TagCategory
	{
		public string TagCategoryId { get; set; }
		public string Title { get; set; }
		public int DisplayOrder { get; set; }
		public bool IsRelatable { get; set; }
	}
}
