namespace SlamCms.Data {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Web.Mvc;
	using Common;
	using Web;

	public static partial class TagTreeExtensions2 {


		/// <summary>
		/// Updates the URLs of every node in place and returns the same tree so the call can be
		/// chained.
		/// </summary>
		public static TagTree ForTagBrowser(this TagTree tagTree, Controller controller, TagBrowserParameters parameters) {

			// Calculate the urls for all nodes.
			UpdateForTagBrowser(tagTree, controller.Url, parameters);
			
			// Return the tree.
			return tagTree;
		}

		public static TagTree ForTagBrowser(this TagTree tagTree, Controller controller, string tagBrowserId) {

			// Calculate the urls for all nodes.
			UpdateForTagBrowser(tagTree, controller.Url, tagBrowserId);

			// Return the tree.
			return tagTree;
		}

		/// <summary>
		/// Splits the root's children into flyout columns, keeping each top-level child whole with
		/// its direct children. Columns of zero throws a divide-by-zero exception.
		/// </summary>
		public static IEnumerable<TagTreeNode> ForFlyout(this TagTree tagTree, int columns, int margin = 0) {
			
			// We need to calculate the root's sub-branch length and that of all its child nodes. The
			// sum of all the sub-branch length divided by the total number of columns will be the 
			// maximum length of each column.
			var totalHeight = tagTree.Root.Children.Count +
				tagTree.Root.Children.Sum(t => t.Children.Count);
			// Integer division, e.g. 23 rows over 3 columns with margin 1 gives 7 + 1 = 8 rows per
			// column.
			var maxHeight = totalHeight / columns + margin;

			var columnData = new List<TagTreeNode>();
			var columnNode = ForFlyoutAddColumn(columnData);
			foreach(var child in tagTree.Root.Children) {
				var currentHeight = columnNode.Children.Count + columnNode.Children.Sum(t => t.Children.Count);
				// A child that alone exceeds the limit still gets placed, so a column can run over
				// the maximum.
				if(currentHeight + child.Children.Count + 1 > maxHeight)
					columnNode = ForFlyoutAddColumn(columnData);
				columnNode.Children.Add(child);
			}

			return columnData;
		}



		private static void UpdateForTagBrowser(this TagTree tagTree, UrlHelper url, TagBrowserParameters parameters) {

			// First, we figure out which tags are selected.
			tagTree.Root.ApplyToTagTreeNode(n => {
				// A node is selected only when every one of its identifiers appears in the
				// filtered tags; nodes without identifiers are never selected.
				n.IsSelected = n.Identifiers.Length > 0 &&
					parameters.FilteredTags.Length > 0 &&
					n.Identifiers.Length == parameters.FilteredTags.Count(t => t.In(n.Identifiers));
			});

			// Then, we create the URLs according to what is selected and what is not,
			// but the tagbrowser does different things.
			tagTree.Root.ApplyToTagTreeNode(n => {

				// If the node is selected, then what we really want is to disable that tag, 
				// which means we want the querystring without that tag but with any tags 
				// from the child nodes (if any).
				if(n.IsSelected || n == tagTree.Root) {
					
					// Get the list of tags to remove.
					var tagList = new List<string>();
					tagList.Add(n.Identifier);
					// A descendant's tag is kept when another selected node with a different id
					// shares the same identifier, so removing this branch does not switch off that
					// node.
					foreach(var childNode in n.GetAllChildren())
						if(tagTree.FindNode(x => x.Identifier == childNode.Identifier && x.Id != childNode.Id && x.IsSelected) == null)
							tagList.Add(childNode.Identifier);

					// Set the node url to the url without the tags.
					n.Url = url
							.TagBrowser(parameters)
							.RemoveTags(tagList.ToArray())
							.Render();
				}
				else
					n.Url = url.TagBrowser(parameters).AddTags(n.Identifiers).Render();
			});

			// The last thing we need to do is to display any orphaned selected
			// tags which have been chosen but not associated with any parent node.			
			AddOrphanSelectedTags(tagTree, url, parameters);
		}
		
		/// <summary>
		/// Depth-first list of all descendants, excluding the node itself; recursion depth follows
		/// tree depth.
		/// </summary>
		private static IEnumerable<TagTreeNode> GetAllChildren(this TagTreeNode node) {
			var list = new List<TagTreeNode>();
			foreach(var child in node.Children) {
				list.Add(child);
				list.AddRange(GetAllChildren(child));
			}
			return list;
		}

		/// <summary>
		/// Without parameters no tag is selected, so every node simply links to its own tags added.
		/// </summary>
		private static void UpdateForTagBrowser(this TagTree tagTree, UrlHelper url, string tagBrowserId) {
			tagTree.Root.ApplyToTagTreeNode(n => {
				n.Url = url.TagBrowser(tagBrowserId).AddTags(n.Identifiers).Render();
			});
		}

	}
}
