using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Caching;
using System.Web.Mvc;
using SlamCms.Data;
using SlamCms.Web;
using SlamCms.Web.Sitemaps;

namespace SlamCms.Data
{
	public static class QueryBuilderExtensions
	{
		/// <summary>
		/// Applies <see cref="FilterTaggedWithSpecificTags"/> using the tags of the specified content item.
		/// </summary>
		/// <param name="slamQuery">The parent <see cref="QueryBuilder"/>-instance on which the filtering should be applied.</param>
		/// <param name="contentItem">The content item whose tags are used for the filtering.</param>
		public static QueryBuilder FilterTaggedWithSpecificTagsOf(this QueryBuilder slamQuery, ContentItem contentItem)
		{
			// Each tag contributes its Identifier; Tags must not be null.
			return slamQuery.FilterTaggedWithSpecificTags(contentItem.Tags.Select(t => t.Identifier));
		}

		/// <summary>
		/// Restricts the specified tags to those that are leaf tags in the tag tree and returns items tagged
		/// with any of the remaining tags.
		/// </summary>
		/// <param name="slamQuery">The parent <see cref="QueryBuilder"/>-instance on which the filtering should be applied.</param>
		/// <param name="tagIdentifiers">A list of tag-identifiers to filter by.</param>
		public static QueryBuilder FilterTaggedWithSpecificTags(this QueryBuilder slamQuery, IEnumerable<string> tagIdentifiers)
		{
			// Resolved on every call through the MVC dependency resolver, so one must be
			// configured.
			var slamContext = DependencyResolver.Current.GetService<SlamCmsContext>();
			TagTree tree = slamContext.GetTagTree(null);
			// Only Tag nodes without children count, so category nodes and parent tags are
			// dropped.
			IEnumerable<TagTreeNode> leafNodes = tree.FindNodes(n => n.Type == TagTreeNodeType.Tag && !n.Children.Any());
			IEnumerable<string> leafTags = leafNodes.Select(n => n.Identifier).Distinct();
			// Intersect also removes duplicates. Passing a parent tag and its child keeps only the
			// child; if none match, an empty set is filtered on.
			IEnumerable<string> relevantTags = leafTags.Intersect(tagIdentifiers);
			return slamQuery.FilterTaggedWithAny(relevantTags);
		}
	}
}
