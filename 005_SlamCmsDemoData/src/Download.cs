using SlamCms.Data;

namespace SlamCmsDemo.Data
{
	/// <summary>
	/// A downloadable document; the file itself stays in SharePoint and its name is the item's Url.
	/// </summary>
	public class Download : ContentItem
	{
		public string Title { get; set; }
		public string Description { get; set; }
		public string ThumbnailImageUrl { get; set; }
	}
}
