using System;

namespace SlamCms.Data
{
	/// <summary>
	/// A default tag of a content type (table ContentTypeTag).
	/// </summary>
	public class ContentTypeTag
	{
		public string ContentTypeId { get; set; }
		public string TagId { get; set; }
	}
}
