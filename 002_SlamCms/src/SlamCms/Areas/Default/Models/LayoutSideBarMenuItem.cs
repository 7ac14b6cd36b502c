/*
 * A side bar entry whose id is fixed at construction, while its text, url, icon and selection can
 * change later. WithIcon returns the item itself so that calls can be chained.
 */
namespace SlamCms.Areas.Default.Models
{
	/// <summary>
	/// An entry under a side bar tab.
	/// </summary>
	public class LayoutSideBarMenuItem
	{
		public LayoutSideBarMenuItem(string id, string text, string url)
		{
			Id = id;
			Text = text;
			Url = url;
		}

		public string Id { get; private set; }
		public string Text { get; set; }
		public string Url { get; set; }
		public string Icon { get; set; }
		public bool IsSelected { get; set; }

		public LayoutSideBarMenuItem WithIcon(string icon)
		{
			Icon = icon;
			return this;
		}
	}
}
