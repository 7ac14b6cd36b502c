/*
 * Holds the criteria for a content query: which items, lists, sites, zones, content types and tags
 * to match, how featured items are filtered and ordered, how many items to take and how the result
 * is cached. The constructor gives every collection property an empty instance, so callers can add
 * to them straight away. AddContentType and ClearContentTypes edit the ContentTypes collection in
 * place. GetHashCode folds most of these criteria into one number, and the nested featured-filter
 * classes hash their own fields so they can take part in it. The nested PageFilter and
 * QueryCaching types carry paging and caching settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SlamCms.Data
{
    public class QueryParameters
    {
        /// <summary>
        /// KnownContentTypes is kept exactly as passed in, even if null. ContentTypes starts as a
        /// separate, empty collection rather than a copy of it.
        /// </summary>
        public QueryParameters(ContentTypeCollection knownContentTypes)
        {
            KnownContentTypes = knownContentTypes;
            ContentTypes = new ContentTypeCollection();
            AdditionalFilters = new List<string>();
            ContentItemIds = new List<string>();
            TaggedWithAll = new List<string>();
            TaggedWithAny = new List<string>();
            Lists = new List<Guid>();
            Sites = new List<Guid>();
            Zones = new List<string>();
            FeaturedOnAllTags = new List<FeaturedOnTagFilter>();
            FeaturedOnAnyTags = new List<FeaturedOnTagFilter>();
            // Cache gets a default Duration of 10, and its Behavior is left at the enum's default
            // value.
            Cache = new QueryCaching { Duration = 10 };
        }

        public string Name { get; set; }
        public QueryCaching Cache { get; set; }
        public bool CountOnly { get; set; }
        public ContentTypeCollection KnownContentTypes { get; set; }
        public List<string> ContentItemIds { get; set; }
        public List<Guid> Lists { get; set; }
        public List<Guid> Sites { get; set; }
        public List<string> Zones { get; set; }
        public ContentTypeCollection ContentTypes { get; set; }
        public FilterStatus Status { get; set; }
        public List<string> TaggedWithAll { get; set; }
        public List<string> TaggedWithAny { get; set; }
        public string RelatedToContentItemId { get; set; }
        public bool IncludeTags { get; set; }
        /// <summary>
        /// QueryResult stops collecting items once this many distinct items have been read. A value
        /// of 0 or less means no limit there.
        /// </summary>
        public int Take { get; set; }
        public List<FeaturedOnTagFilter> FeaturedOnAllTags { get; set; }
        public List<FeaturedOnTagFilter> FeaturedOnAnyTags { get; set; }
        public FeaturedOnLocationFilter FeaturedOnLocation { get; set; }
        public List<string> AdditionalFilters { get; set; }
        public string OrderByFeatureOnTagLevel { get; set; }
        public string OrderByFeatureOnLocationLevel { get; set; }
        public string OrderBy { get; set; }

        public void AddContentType(Type type)
        {
            ContentTypes.Add(type);
        }

        public void ClearContentTypes()
        {
            ContentTypes.Clear();
        }

        /// <summary>
        /// Starts at 17 and, for each value in turn, multiplies by 23 and adds that value's hash.
        /// List elements are folded in one at a time, so order within a list matters: ["a","b"]
        /// hashes differently from ["b","a"]. A null list or string is skipped, so it hashes the
        /// same as an empty list. Name, CountOnly, Cache and KnownContentTypes are not included, so
        /// parameter sets that differ only in these give the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;

            if (ContentItemIds != null)
                hash = ContentItemIds.Aggregate(hash, (current, item) => current * 23 + item.GetHashCode());

            if (Lists != null)
                hash = Lists.Aggregate(hash, (current, item) => current * 23 + item.GetHashCode());

            if (Sites != null)
                hash = Sites.Aggregate(hash, (current, item) => current * 23 + item.GetHashCode());

            if (Zones != null)
                hash = Zones.Aggregate(hash, (current, item) => current * 23 + item.GetHashCode());

            if (ContentTypes != null)
                hash = ContentTypes.Aggregate(hash, (current, item) => current * 23 + item.GetHashCode());

            // Status, IncludeTags and Take are always mixed in, even at their defaults. For
            // example, with every list empty the hash here is 17 * 23 + Status hash, that is 391 +
            // Status hash.
            hash = hash * 23 + Status.GetHashCode();

            if (TaggedWithAll != null)
                hash = TaggedWithAll.Aggregate(hash, (current, item) => current * 23 + item.GetHashCode());

            if (TaggedWithAny != null)
                hash = TaggedWithAny.Aggregate(hash, (current, item) => current * 23 + item.GetHashCode());

            if (RelatedToContentItemId != null)
                hash = hash * 23 + RelatedToContentItemId.GetHashCode();

            hash = hash * 23 + IncludeTags.GetHashCode();
            hash = hash * 23 + Take.GetHashCode();

            if (FeaturedOnAllTags != null)
                hash = FeaturedOnAllTags.Aggregate(hash, (current, item) => current * 23 + item.GetHashCode());

            if (FeaturedOnAnyTags != null)
                hash = FeaturedOnAnyTags.Aggregate(hash, (current, item) => current * 23 + item.GetHashCode());

            if (FeaturedOnLocation != null)
                hash = hash * 23 + FeaturedOnLocation.GetHashCode();

            if (AdditionalFilters != null)
                hash = AdditionalFilters.Aggregate(hash, (current, item) => current * 23 + item.GetHashCode());

            if (OrderByFeatureOnTagLevel != null)
                hash = hash * 23 + OrderByFeatureOnTagLevel.GetHashCode();

            if (OrderByFeatureOnLocationLevel != null)
                hash = hash * 23 + OrderByFeatureOnLocationLevel.GetHashCode();

            if (OrderBy != null)
                hash = hash * 23 + OrderBy.GetHashCode();

            return hash;
        }

        public class FeaturedOnTagFilter
        {
            /// <summary>
            /// Builds the filter in one call, and no argument is checked.
            /// </summary>
            public static FeaturedOnTagFilter Create(string tagIdentifier, FilterOperator filterOperator, int featureLevel)
            {
                return new FeaturedOnTagFilter
                {
                    TagIdentifier = tagIdentifier,
                    FilterOperator = filterOperator,
                    FeatureLevel = featureLevel
                };
            }

            public string TagIdentifier { get; set; }
            public FilterOperator FilterOperator { get; set; }
            public int FeatureLevel { get; set; }

            /// <summary>
            /// Uses the same 17/23 scheme as the outer hash. TagIdentifier must be set, because its
            /// GetHashCode is called without a null check. FeatureLevel is added as its raw value,
            /// so levels 1 and 2 change the result by exactly 1.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = 17;
                hash = hash * 23 + TagIdentifier.GetHashCode();
                hash = hash * 23 + FilterOperator.GetHashCode();
                hash = hash * 23 + FeatureLevel;
                return hash;
            }
        }

        public class FeaturedOnLocationFilter
        {
            public static FeaturedOnLocationFilter Create(string location, FilterOperator filterOperator, int featureLevel)
            {
                return new FeaturedOnLocationFilter
                {
                    Location = location,
                    FilterOperator = filterOperator,
                    FeatureLevel = featureLevel
                };
            }

            public string Location { get; set; }
            public FilterOperator FilterOperator { get; set; }
            public int FeatureLevel { get; set; }

            /// <summary>
            /// Uses the same scheme as FeaturedOnTagFilter, so Location must be non-null when
            /// hashing.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = 17;
                hash = hash * 23 + Location.GetHashCode();
                hash = hash * 23 + FilterOperator.GetHashCode();
                hash = hash * 23 + FeatureLevel;
                return hash;
            }
        }

        public class PageFilter
        {
            /// <summary>
            /// There is no range check: the page number and page size are stored as given.
            /// </summary>
            public static PageFilter Create(int pageNumber, int pageSize)
            {
                return new PageFilter { Number = pageNumber, PageSize = pageSize };
            }

            public int Number { get; set; }
            public int PageSize { get; set; }
        }

        public class QueryCaching
        {
            public QueryCacheBehavior Behavior { get; set; }
            public int Duration { get; set; }
        }
    }
}
