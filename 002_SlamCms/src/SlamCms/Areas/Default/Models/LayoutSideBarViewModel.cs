using System;
using System.Collections.Generic;
using System.Linq;

namespace SlamCms.Areas.Default.Models
{
	/// <summary>
	/// The side bar's tabs in the order added. At most one tab and one menu item are selected.
	/// </summary>
	public class LayoutSideBarViewModel
	{
		public LayoutSideBarViewModel()
		{
			Tabs = new List<LayoutSideBarTab>();
		}

		public IList<LayoutSideBarTab> Tabs { get; private set; }

		public LayoutSideBarTab AddTab(string id, string text, string url)
		{
			var tab = new LayoutSideBarTab(id, text, url);
			Tabs.Add(tab);
			return tab;
		}

		/// <summary>
		/// Selects the tab or the menu item with this id, ignoring case; selecting a menu item also
		/// selects its tab. Returns false, leaving the selection unchanged, when no id matches.
		/// </summary>
		public bool SetSelected(string id)
		{
			if (id == null)
				return false;

			foreach (var tab in Tabs)
			{
				var menuItem = tab.MenuItems.FirstOrDefault(m => string.Equals(m.Id, id, StringComparison.OrdinalIgnoreCase));
				if (menuItem != null || string.Equals(tab.Id, id, StringComparison.OrdinalIgnoreCase))
				{
					ClearSelection();
					tab.IsSelected = true;
					if (menuItem != null)
						menuItem.IsSelected = true;
					return true;
				}
			}

			return false;
		}

		private void ClearSelection()
		{
			foreach (var tab in Tabs)
			{
				tab.IsSelected = false;
				foreach (var menuItem in tab.MenuItems)
					menuItem.IsSelected = false;
			}
		}
	}
}
