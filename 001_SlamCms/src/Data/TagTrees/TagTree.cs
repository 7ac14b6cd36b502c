using System;
using System.Collections.Generic;
using System.Linq;

namespace SlamCms.Data
{
	/// <summary>
	/// A tree of tag categories and tags under one root. The trees cached by the DataContext are
	/// shared, so callers change only the copies given by DataContext.GetTagTree (Clone).
	/// </summary>
	public class TagTree : ICloneable
	{
		public string TagTreeId { get; set; }
		public string Title { get; set; }
		public int SortOrder { get; set; }
		public TagTreeNode Root { get; set; }
		public DataContext Context { get; set; }

		/// <summary>
		/// The first node, root included, with this id; null when there is none.
		/// </summary>
		public TagTreeNode FindNode(string id)
		{
			return FindNode(n => n.Id == id);
		}

		/// <summary>
		/// The first node in depth-first order, root included, that matches; null when none does.
		/// </summary>
		public TagTreeNode FindNode(Func<TagTreeNode, bool> predicate)
		{
			return FindNodes(predicate).FirstOrDefault();
		}

		/// <summary>
		/// Every node, root included, that matches, in depth-first order.
		/// </summary>
		public IEnumerable<TagTreeNode> FindNodes(Func<TagTreeNode, bool> predicate)
		{
			if (predicate == null)
				throw new ArgumentNullException("predicate");

			var found = new List<TagTreeNode>();
			if (Root != null)
				CollectNodes(Root, predicate, found);
			return found;
		}

		private static void CollectNodes(TagTreeNode node, Func<TagTreeNode, bool> predicate, List<TagTreeNode> found)
		{
			if (predicate(node))
				found.Add(node);

			foreach (var child in node.Children)
				CollectNodes(child, predicate, found);
		}

		/// <summary>
		/// A deep copy of the nodes. Tags and tag categories are shared with this tree, as is the
		/// context.
		/// </summary>
		public object Clone()
		{
			return new TagTree
			{
				TagTreeId = TagTreeId,
				Title = Title,
				SortOrder = SortOrder,
				Context = Context,
				Root = Root == null ? null : CloneNode(Root, null)
			};
		}

		private static TagTreeNode CloneNode(TagTreeNode node, TagTreeNode parent)
		{
			var copy = new TagTreeNode
			{
				Id = node.Id,
				Text = node.Text,
				Type = node.Type,
				Parent = parent,
				Depth = node.Depth,
				Identifier = node.Identifier,
				Identifiers = node.Identifiers == null ? new string[0] : (string[])node.Identifiers.Clone(),
				Tag = node.Tag,
				TagCategory = node.TagCategory,
				IsSelected = node.IsSelected,
				Url = node.Url,
				ContentItemCount = node.ContentItemCount
			};

			foreach (var child in node.Children)
				copy.Children.Add(CloneNode(child, copy));

			return copy;
		}
	}
}
