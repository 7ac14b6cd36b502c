using System.Collections.Generic;

namespace SlamCms.Web.Sitemaps
{
	/// <summary>
	/// A node of a Sitemap. Depth is 0 for the root node.
	/// </summary>
	public class SitemapNode
	{
		public SitemapNode()
		{
			Children = new List<SitemapNode>();
		}

		public int Id { get; set; }
		public string Title { get; set; }
		public string Url { get; set; }
		/// <summary>
		/// The node's properties as stored, in one string.
		/// </summary>
		public string Properties { get; set; }
		public int Depth { get; set; }
		public SitemapNode Parent { get; set; }
		public IList<SitemapNode> Children { get; private set; }

		/// <summary>
		/// The path from the root node down to this node's parent, followed by this node when
		/// includeCurrent is true.
		/// </summary>
		public IEnumerable<SitemapNode> GetBreadcrumb(bool includeCurrent)
		{
			var nodes = new List<SitemapNode>();
			for (var node = includeCurrent ? this : Parent; node != null; node = node.Parent)
			{
				nodes.Add(node);
			}
			nodes.Reverse();
			return nodes;
		}
	}
}
