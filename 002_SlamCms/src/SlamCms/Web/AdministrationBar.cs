/*
 * Holds the state of an administration bar: whether it is visible, preview mode, an optional
 * content item, custom edit overrides and menu items keyed by id. Each setter method returns the
 * same instance, so calls can be chained, and the constructor is internal, so instances are
 * created only inside the assembly.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using SlamCms.Data;

namespace SlamCms.Web
{
	public class AdministrationBar
	{
		public bool PreviewMode { get; set; }
		public bool Visible { get; set; }
		public ContentItem ContentItem { get; set; }
		public string CustomEditUrl { get; set; }
		public bool? CustomCanEdit { get; set; }
		public IDictionary<string, AdministrationBarMenuItem> MenuItems { get; set; }

		internal AdministrationBar(bool visible, bool previewMode)
		{
			Visible = visible;
			PreviewMode = previewMode;
			// Starts empty, but the public setter can replace it with any dictionary.
			MenuItems = new ConcurrentDictionary<string, AdministrationBarMenuItem>();
		}

		public AdministrationBar SetContentItem(ContentItem contentItem)
		{
			ContentItem = contentItem;
			return this;
		}

		public AdministrationBar SetCustomEditUrl(string customEditUrl)
		{
			CustomEditUrl = customEditUrl;
			return this;
		}

		public AdministrationBar SetCustomCanEdit(bool customCanEdit)
		{
			CustomCanEdit = customCanEdit;
			return this;
		}

		public AdministrationBar AddMenuItem(string id, string text, string javascriptCallback)
		{
			// Dictionary Add throws on a duplicate id instead of replacing the existing item.
			MenuItems.Add(id, new AdministrationBarMenuItem
			                  	{
			                  		Id = id,
			                  		Text = text,
			                  		JavascriptCallback = javascriptCallback
			                  	});
			return this;
		}
	}

	public class AdministrationBarMenuItem
	{
		public string Id { get; set; }
		public string Text { get; set; }
		public string JavascriptCallback { get; set; }
		/// <summary>
		/// AddMenuItem never fills Url, so it stays null unless set directly.
		/// </summary>
		public string Url { get; set; }
	}
}
