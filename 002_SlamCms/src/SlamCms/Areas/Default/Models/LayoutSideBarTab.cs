/*
 * A side bar tab that has its own link and a list of menu items. The With methods return the tab
 * so that setup calls can be chained.
 */
using System.Collections.Generic;

namespace SlamCms.Areas.Default.Models
{
	/// <summary>
	/// A side bar tab: a link of its own and, optionally, menu items.
	/// </summary>
	public class LayoutSideBarTab
	{
		public LayoutSideBarTab(string id, string text, string url)
		{
			Id = id;
			Text = text;
			Url = url;
			MenuItems = new List<LayoutSideBarMenuItem>();
		}

		public string Id { get; private set; }
		public string Text { get; set; }
		public string Url { get; set; }
		public string Icon { get; set; }
		public bool IsSelected { get; set; }
		public IList<LayoutSideBarMenuItem> MenuItems { get; private set; }

		public LayoutSideBarTab WithIcon(string icon)
		{
			Icon = icon;
			return this;
		}

		public LayoutSideBarTab WithUrl(string url)
		{
			Url = url;
			return this;
		}

		/// <summary>
		/// Returns the new item rather than the tab, so an icon can be chained onto the item.
		/// Duplicate ids are not checked; LayoutSideBarViewModel.SetSelected picks the first
		/// matching item in a tab.
		/// </summary>
		public LayoutSideBarMenuItem AddMenuItem(string id, string text, string url)
		{
			var menuItem = new LayoutSideBarMenuItem(id, text, url);
			MenuItems.Add(menuItem);
			return menuItem;
		}
	}
}
