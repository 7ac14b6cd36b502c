using System;

namespace SlamCms.Data
{
	/// <summary>
	/// A position of a tag in a tag tree (table TagHierarchyPosition). A null ParentPositionId puts the tag right under its category.
	/// </summary>
	public class TagHierarchyPosition
	{
		public int PositionId { get; set; }
		public int? ParentPositionId { get; set; }
		public string TagId { get; set; }
		public string TagCategoryId { get; set; }
		public int SortOrder { get; set; }
		public string TagTreeId { get; set; }
	}
}
