namespace SlamCms.Data
{
	public enum TagTreeNodeType
	{
		Root,
		TagCategory,
		Tag,
		/// <summary>
		/// Same value as TagCategory: the display templates test for Category.
		/// </summary>
		Category = TagCategory
	}
}
