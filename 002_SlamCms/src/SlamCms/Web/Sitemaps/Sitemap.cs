using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using SlamCms.Common;
using SlamCms.Data;

namespace SlamCms.Web.Sitemaps
{
	/// <summary>
	/// A tree of navigation nodes loaded from the Sitemap and SitemapNode tables. Subclasses can
	/// override Load to build or adjust their nodes; DataContext.GetSitemap caches the result.
	/// </summary>
	public class Sitemap
	{
		public string SitemapId { get; protected set; }
		public string Title { get; protected set; }
		public SitemapNode RootNode { get; protected set; }

		/// <summary>
		/// Creates a T (its constructor may be non-public) and loads it.
		/// </summary>
		public static T Build<T>(DataContext dataContext, string sitemapId) where T : Sitemap
		{
			var sitemap = (T)Activator.CreateInstance(typeof(T), true);
			sitemap.Load(dataContext, sitemapId);
			return sitemap;
		}

		/// <summary>
		/// Depth-first, parents before children, in node order; null when nothing matches.
		/// </summary>
		public SitemapNode FindNode(Predicate<SitemapNode> predicate)
		{
			return FindNodes(n => predicate(n)).FirstOrDefault();
		}

		public IEnumerable<SitemapNode> FindNodes(Func<SitemapNode, bool> predicate)
		{
			var found = new List<SitemapNode>();
			if (RootNode != null)
				CollectNodes(RootNode, predicate, found);
			return found;
		}

		/// <summary>
		/// Reads the sitemap's nodes ordered by Order. A node without parent is the root; when
		/// there are several, they hang below a root named after the sitemap that points to the
		/// application root. Urls starting with "~" are made absolute.
		/// </summary>
		protected virtual void Load(DataContext dataContext, string sitemapId)
		{
			var header = dataContext.Database.ExecuteReader<Data.Internal.Sitemap>(
				"select SitemapId, Title from Sitemap where SitemapId = @sitemapId",
				new { sitemapId }).FirstOrDefault();

			var rows = dataContext.Database.ExecuteReader<Data.Internal.SitemapNode>(
				"select PositionId, ParentPositionId, SitemapId, Title, Url, Properties, [Order] from SitemapNode where SitemapId = @sitemapId order by [Order]",
				new { sitemapId }).ToList();

			if (!rows.Any())
				throw new Exception("The sitemap {0} has no nodes.".F(sitemapId));

			SitemapId = sitemapId;
			Title = header != null ? header.Title : sitemapId;

			var nodes = rows.ToDictionary(r => r.PositionId, r => new SitemapNode
			{
				Id = r.PositionId,
				Title = r.Title,
				Url = ResolveUrl(r.Url),
				Properties = r.Properties
			});

			var topLevel = new List<SitemapNode>();
			foreach (var row in rows)
			{
				SitemapNode parent;
				if (row.ParentPositionId.HasValue && nodes.TryGetValue(row.ParentPositionId.Value, out parent))
				{
					nodes[row.PositionId].Parent = parent;
					parent.Children.Add(nodes[row.PositionId]);
				}
				else
				{
					topLevel.Add(nodes[row.PositionId]);
				}
			}

			if (topLevel.Count == 1)
			{
				RootNode = topLevel[0];
			}
			else
			{
				RootNode = new SitemapNode { Title = Title, Url = ResolveUrl("~/") };
				foreach (var node in topLevel)
				{
					node.Parent = RootNode;
					RootNode.Children.Add(node);
				}
			}

			SetDepth(RootNode, 0);
		}

		private static string ResolveUrl(string url)
		{
			if (url.IsNullOrWhiteSpace())
				return "#";
			if (url.StartsWith("~"))
				return HttpRuntime.AppDomainAppVirtualPath != null ? VirtualPathUtility.ToAbsolute(url) : url.Substring(1);
			return url;
		}

		private static void SetDepth(SitemapNode node, int depth)
		{
			node.Depth = depth;
			foreach (var child in node.Children)
				SetDepth(child, depth + 1);
		}

		private static void CollectNodes(SitemapNode node, Func<SitemapNode, bool> predicate, List<SitemapNode> found)
		{
			if (predicate(node))
				found.Add(node);
			foreach (var child in node.Children)
				CollectNodes(child, predicate, found);
		}
	}
}
