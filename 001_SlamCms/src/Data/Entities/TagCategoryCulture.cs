using System;

namespace SlamCms.Data
{
	/// <summary>
	/// The title of a tag category in one culture (table TagCategoryCulture).
	/// </summary>
	public class TagCategoryCulture
	{
		public string TagCategoryId { get; set; }
		public string Culture { get; set; }
		public string Title { get; set; }
	}
}
