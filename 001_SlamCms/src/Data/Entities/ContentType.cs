using System;
using System.Collections.Generic;

namespace SlamCms.Data
{
	/// <summary>
	/// A content type as stored in table ContentType; its id is the name of the content type class.
	/// </summary>
	public class ContentType
	{
		public ContentType()
		{
			DefaultTags = new List<Tag>();
		}

		public string ContentTypeId { get; set; }
		public string Title { get; set; }
		public string DefaultIcon { get; set; }
		public string MatchExtension { get; set; }
		public int? ExpirationPeriod { get; set; }

		public List<Tag> DefaultTags { get; set; }
	}
}
