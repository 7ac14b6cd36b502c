using System;

namespace SlamCms.Data
{
	/// <summary>
	/// A content type a tag applies to (table TagScope).
	/// </summary>
	public class TagScope
	{
		public string TagId { get; set; }
		public string ContentTypeId { get; set; }
	}
}
