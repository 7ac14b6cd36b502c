namespace SlamCms.Data {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Web.Mvc;
	using Common;
	using Web;

	public static partial class TagTreeExtensions2 {

		/// <summary>
		/// Runs the action on the node and then on every node under it, depth first.
		/// </summary>
		public static void ApplyToTagTreeNode(this TagTreeNode node, Action<TagTreeNode> action) {
			if(node == null)
				throw new ArgumentNullException("node");
			if(action == null)
				throw new ArgumentNullException("action");

			action(node);
			foreach(var child in node.Children.ToList())
				child.ApplyToTagTreeNode(action);
		}

		/// <summary>
		/// Adds an empty column node (a root without text, so the display templates show only its
		/// children) and returns it.
		/// </summary>
		private static TagTreeNode ForFlyoutAddColumn(List<TagTreeNode> columnData) {
			var columnNode = new TagTreeNode {
				Id = "column{0}".F(columnData.Count + 1),
				Text = string.Empty,
				Type = TagTreeNodeType.Root
			};
			columnData.Add(columnNode);
			return columnNode;
		}

		/// <summary>
		/// Filtered tags that no selected node stands for (not in this tree, or in it under a tag
		/// that is not filtered) are added under the root as selected tags, each linking to the
		/// browser without it, so they can still be seen and switched off.
		/// </summary>
		private static void AddOrphanSelectedTags(TagTree tagTree, UrlHelper url, TagBrowserParameters parameters) {
			if(parameters.FilteredTags == null || parameters.FilteredTags.Length == 0)
				return;

			var selectedIdentifiers = tagTree.FindNodes(n => n.IsSelected && n.Identifier != null)
				.Select(n => n.Identifier)
				.ToList();

			var orphans = parameters.FilteredTags
				.Where(t => !t.IsNullOrEmpty() && !selectedIdentifiers.Contains(t, StringComparer.Ordinal))
				.Distinct(StringComparer.Ordinal)
				.ToList();

			foreach(var identifier in orphans) {
				var tag = tagTree.Context == null
					? null
					: tagTree.Context.Tags.FirstOrDefault(t => t.Identifier == identifier);

				var node = new TagTreeNode {
					Id = "o{0}".F(identifier),
					Parent = tagTree.Root,
					Type = TagTreeNodeType.Tag,
					Text = tag != null ? tag.DisplayName : identifier,
					Identifier = identifier,
					Identifiers = new[] { identifier },
					Tag = tag,
					Depth = tagTree.Root.Depth + 1,
					IsSelected = true,
					Url = url.TagBrowser(parameters).RemoveTags(new[] { identifier }).Render()
				};

				tagTree.Root.Children.Add(node);
			}
		}
	}
}
