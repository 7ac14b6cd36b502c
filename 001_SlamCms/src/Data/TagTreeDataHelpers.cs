/*
 * Adds Database extension queries for the tag hierarchy. The first loads every position row,
 * ordered by tree and sort order. The second counts the content items tagged at each top-level
 * position of one tree, limited to the given zones and content types. It can also keep only items
 * carrying any of the given tag identifiers, and it returns PositionId mapped to count.
 */
using System.Collections.Generic;
using System.Linq;
using Pulsus;
using SlamCms.Common;

namespace SlamCms.Data
{
	internal static class TagTreeDataHelpers 
	{
		public static IEnumerable<TagHierarchyPosition> GetTagHierarchy(this Database database)
		{
			var sql = @"select PositionId, ParentPositionId, TagId, TagCategoryId, SortOrder, TagTreeId
						from TagHierarchyPosition 
						order by TagTreeId, SortOrder";

			return database.Query<TagHierarchyPosition>(sql);
		}

		public static IDictionary<int, int> RetrieveTagTreeContentItemCount(this Database database, string tagTreeId, string[] zoneIds, string[] contentTypeIds, string[] taggedWithAny = null)
		{
			var taggedWithClause = string.Empty;
			string taggedWithIn;

			// With a null or empty taggedWithAny the clause stays empty, so placeholder {3} adds
			// no filter.
			if (taggedWithAny != null && taggedWithAny.Length > 0) {
				taggedWithIn = taggedWithAny.ToSqlIn();
				taggedWithClause = @"and exists (select 1 
										from ContentItemTag cit2 with (nolock)
										inner join Tag t with (nolock) on cit2.TagID = t.TagID
										where ContentItemID = ci.ContentItemID 
										and t.Identifier in ({0}))".F(taggedWithIn);
			}

			// Doubling single quotes keeps the id inside the quoted literal at {0}; a null id
			// becomes an empty string.
			var escapedTagTreeId = (tagTreeId ?? string.Empty).Replace("'", "''");

			var sql = @"select th.PositionID,
							   count(*) ContentItemCount
						from TagHierarchyPosition th with (nolock)
						inner join ContentItemTag cit with (nolock) on cit.TagID = th.TagID
						inner join ContentItem ci with (nolock) on ci.ContentItemId = cit.ContentItemId
						inner join [Slam].List li with (nolock) on li.ListId = ci.ListId
						inner join (select SiteID from ZoneSite with (nolock) where ZoneID in ({2})) s on s.SiteID = li.SiteID
						where th.TagTreeID = '{0}'
						and th.ParentPositionID is null
						and ci.ContentTypeId in ({1})
						{3}
						group by th.PositionID
						having count(*) > 0"
						.F(escapedTagTreeId, contentTypeIds.ToSqlIn(), zoneIds.ToSqlIn(), taggedWithClause);

			// Grouping by PositionID keeps keys unique, and positions with no matching items are
			// absent rather than mapped to zero.
			return database.Query<TagHierarchyPositionCount>(sql).ToDictionary(x => x.PositionId, x => x.ContentItemCount);
		}
	}
}
