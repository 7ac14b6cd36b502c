using System;

namespace SlamCms.Data
{
	/// <summary>
	/// A comment on a content item with the name of its status, as listed by CommentRepository.GetComments.
	/// </summary>
	public class CommentResource
	{
		public int CommentID { get; set; }
		public int UserId { get; set; }
		public DateTime CreatedDate { get; set; }
		public string ContentItemId { get; set; }
		public string Text { get; set; }
		public string Status { get; set; }
	}
}
