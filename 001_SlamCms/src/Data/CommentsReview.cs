using System;

namespace SlamCms.Data
{
	/// <summary>
	/// The number of comments of a site and the date of the last one (CommentRepository.GetCommentsCount).
	/// </summary>
	public class CommentsReview
	{
		public int Comments { get; set; }
		public DateTime LastSubmitted { get; set; }
	}
}
