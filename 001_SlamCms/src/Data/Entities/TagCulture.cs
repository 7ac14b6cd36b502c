using System;

namespace SlamCms.Data
{
	/// <summary>
	/// The display name of a tag in one culture (table TagCulture).
	/// </summary>
	public class TagCulture
	{
		public string TagId { get; set; }
		public string Culture { get; set; }
		public string DisplayName { get; set; }
	}
}
