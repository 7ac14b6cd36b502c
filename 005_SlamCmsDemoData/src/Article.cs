/*
 * A content item that adds a title, a short description, the page body and a thumbnail image URL.
 */
using SlamCms.Data;

namespace SlamCmsDemo.Data
{
	public class Article : ContentItem
	{
		public string Title { get; set; }
		public string Description { get; set; }
		public string PageContent { get; set; }
		public string ThumbnailImageUrl { get; set; }
	}
}
