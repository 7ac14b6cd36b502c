using System;
using System.Collections.Generic;
using System.Linq;

namespace SlamCms.Data
{
	/// <summary>
	/// Shapes a tag tree for display. The tree is changed in place and returned, so the calls
	/// chain; use them on a copy from DataContext.GetTagTree, never on a cached tree.
	/// </summary>
	public static class TagTreeExtensions
	{
		public static bool IsTag(this TagTreeNode node)
		{
			return node != null && node.Type == TagTreeNodeType.Tag;
		}

		/// <summary>
		/// True for the category node itself and every tag under it.
		/// </summary>
		public static bool BelongsToTagCategory(this TagTreeNode node, string tagCategoryId)
		{
			return node != null && node.TagCategory != null && node.TagCategory.TagCategoryId == tagCategoryId;
		}

		/// <summary>
		/// Removes the tags marked HideInTagMenu together with the tags under them.
		/// </summary>
		public static TagTree RemoveHiddenTagsForTagMenu(this TagTree tagTree)
		{
			RemoveNodes(tagTree, n => n.IsTag() && n.Tag != null && n.Tag.HideInTagMenu);
			return tagTree;
		}

		/// <summary>
		/// Sets ContentItemCount of every tag node to the number of the given items tagged with
		/// its tag (the items must have been queried with their tags). A tag category node gets
		/// the number of items tagged with any tag under it.
		/// </summary>
		public static TagTree UpdateContentItemCount(this TagTree tagTree, IEnumerable<ContentItem> contentItems)
		{
			if (tagTree == null)
				throw new ArgumentNullException("tagTree");

			var items = (contentItems ?? Enumerable.Empty<ContentItem>()).Where(x => x != null).ToList();

			// Tag id -> ids of the items tagged with it.
			var itemsByTag = new Dictionary<string, HashSet<string>>();
			foreach (var item in items)
			{
				if (item.Tags == null)
					continue;

				foreach (var tag in item.Tags.Where(t => t != null && t.TagId != null))
				{
					HashSet<string> ids;
					if (!itemsByTag.TryGetValue(tag.TagId, out ids))
					{
						ids = new HashSet<string>();
						itemsByTag.Add(tag.TagId, ids);
					}
					ids.Add(item.ContentItemId);
				}
			}

			if (tagTree.Root != null)
				CountItems(tagTree.Root, itemsByTag);

			return tagTree;
		}

		/// <summary>
		/// Removes the tags with no content items (see UpdateContentItemCount) unless a tag under
		/// them still has items.
		/// </summary>
		public static TagTree RemoveTagsWithNoItems(this TagTree tagTree)
		{
			RemoveNodesBottomUp(tagTree, n => n.IsTag() && (n.ContentItemCount ?? 0) == 0 && !n.Children.Any());
			return tagTree;
		}

		/// <summary>
		/// Removes the tag category nodes left without any tag.
		/// </summary>
		public static TagTree RemoveTagCategoriesWithNoTags(this TagTree tagTree)
		{
			RemoveNodesBottomUp(tagTree, n => n.Type == TagTreeNodeType.TagCategory && !n.Children.Any());
			return tagTree;
		}

		private static HashSet<string> CountItems(TagTreeNode node, IDictionary<string, HashSet<string>> itemsByTag)
		{
			var itemIds = new HashSet<string>();

			HashSet<string> tagged;
			if (node.IsTag() && node.Tag != null && itemsByTag.TryGetValue(node.Tag.TagId, out tagged))
				itemIds.UnionWith(tagged);

			if (node.IsTag())
				node.ContentItemCount = itemIds.Count;

			var underneath = new HashSet<string>(itemIds);
			foreach (var child in node.Children)
				underneath.UnionWith(CountItems(child, itemsByTag));

			if (node.Type == TagTreeNodeType.TagCategory)
				node.ContentItemCount = underneath.Count;

			return underneath;
		}

		// Removes every matching node with its subtree, testing parents before children.
		private static void RemoveNodes(TagTree tagTree, Func<TagTreeNode, bool> predicate)
		{
			if (tagTree == null)
				throw new ArgumentNullException("tagTree");

			if (tagTree.Root != null)
				RemoveNodes(tagTree.Root, predicate);
		}

		private static void RemoveNodes(TagTreeNode node, Func<TagTreeNode, bool> predicate)
		{
			node.Children.RemoveAll(c => predicate(c));
			foreach (var child in node.Children)
				RemoveNodes(child, predicate);
		}

		// Tests children before their parent, so a parent emptied by the removal is tested as
		// empty.
		private static void RemoveNodesBottomUp(TagTree tagTree, Func<TagTreeNode, bool> predicate)
		{
			if (tagTree == null)
				throw new ArgumentNullException("tagTree");

			if (tagTree.Root != null)
				RemoveNodesBottomUp(tagTree.Root, predicate);
		}

		private static void RemoveNodesBottomUp(TagTreeNode node, Func<TagTreeNode, bool> predicate)
		{
			foreach (var child in node.Children)
				RemoveNodesBottomUp(child, predicate);

			node.Children.RemoveAll(c => predicate(c));
		}
	}
}
