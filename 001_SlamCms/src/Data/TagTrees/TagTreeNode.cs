using System.Collections.Generic;

namespace SlamCms.Data
{
	/// <summary>
	/// A node of a tag tree: the root, a tag category (depth 1) or a tag. Identifiers holds the
	/// identifiers of the tag and its ancestor tags, from the top down.
	/// </summary>
	public class TagTreeNode
	{
		public TagTreeNode()
		{
			Children = new List<TagTreeNode>();
			Identifiers = new string[0];
		}

		public string Id { get; set; }
		public string Text { get; set; }
		public TagTreeNodeType Type { get; set; }
		public TagTreeNode Parent { get; set; }
		public List<TagTreeNode> Children { get; set; }
		public int Depth { get; set; }
		public string Identifier { get; set; }
		public string[] Identifiers { get; set; }
		public Tag Tag { get; set; }
		public TagCategory TagCategory { get; set; }
		public bool IsSelected { get; set; }
		public string Url { get; set; }

		/// <summary>
		/// The number of content items tagged with this node's tag, set by UpdateContentItemCount;
		/// null until counted.
		/// </summary>
		public int? ContentItemCount { get; set; }
	}
}
