using System;
using System.Collections.Generic;
using System.Linq;
using SlamCms.Common;

namespace SlamCms.Data
{
    /// <summary>
    /// Fluent builder for content queries. Each method fills the QueryParameters and returns the
    /// builder; Get, GetFirstOrDefault, GetPage and Count run the query. SqlQueryGenerator
    /// writes the SQL and QueryResult reads the typed items. Unless caching is disabled, results
    /// are kept in the data context cache under "SLAMCMS_Query_..." (see GetCacheKey) for
    /// QueryParameters.Cache.Duration minutes, or until DataContextCache.InvalidateQueries.
    /// </summary>
    public class QueryBuilder
    {
        private const string MatchNothing = "1 = 0";

        private readonly DataContext _dataContext;
        private readonly QueryParameters _parameters;

        public QueryBuilder(DataContext dataContext)
        {
            Ensure.ArgumentNotNull(dataContext, "dataContext");

            _dataContext = dataContext;
            _parameters = new QueryParameters(dataContext.Configuration.ContentTypes);
        }

        public QueryParameters Parameters
        {
            get { return _parameters; }
        }

        #region Filters

        public QueryBuilder FilterContentTypes<T1>() where T1 : ContentItem
        {
            return FilterContentTypes(typeof(T1));
        }

        public QueryBuilder FilterContentTypes<T1, T2>() where T1 : ContentItem where T2 : ContentItem
        {
            return FilterContentTypes(typeof(T1), typeof(T2));
        }

        public QueryBuilder FilterContentTypes<T1, T2, T3>() where T1 : ContentItem where T2 : ContentItem where T3 : ContentItem
        {
            return FilterContentTypes(typeof(T1), typeof(T2), typeof(T3));
        }

        /// <summary>
        /// Keeps items of the given content types. Repeated calls add to the set.
        /// </summary>
        public QueryBuilder FilterContentTypes(params Type[] contentTypes)
        {
            foreach (var contentType in contentTypes ?? new Type[0])
            {
                if (contentType == null || !typeof(ContentItem).IsAssignableFrom(contentType))
                    throw new ArgumentException("{0} is not a content item type.".F(contentType), "contentTypes");

                if (!_parameters.ContentTypes.Contains(contentType))
                    _parameters.AddContentType(contentType);
            }
            return this;
        }

        /// <summary>
        /// Keeps the items with these primary content item ids, draft and live rows alike. An empty
        /// list matches no item.
        /// </summary>
        public QueryBuilder FilterContentItemId(params string[] contentItemIds)
        {
            if (contentItemIds == null || contentItemIds.Length == 0)
                return Filter(MatchNothing);

            _parameters.ContentItemIds.AddRange(contentItemIds.Select(x => x ?? string.Empty));
            return this;
        }

        /// <summary>
        /// Keeps the items sharing relatable tags with the given item, most shared tags first.
        /// </summary>
        public QueryBuilder FilterRelatedTo(string contentItemId)
        {
            _parameters.RelatedToContentItemId = contentItemId;
            return this;
        }

        /// <summary>
        /// Keeps the items tagged with every one of these tag identifiers. Null or empty adds no
        /// filter.
        /// </summary>
        public QueryBuilder FilterTaggedWithAll(params string[] tagIdentifiers)
        {
            return FilterTaggedWithAll((IEnumerable<string>)tagIdentifiers);
        }

        public QueryBuilder FilterTaggedWithAll(IEnumerable<string> tagIdentifiers)
        {
            AddDistinct(_parameters.TaggedWithAll, tagIdentifiers);
            return this;
        }

        /// <summary>
        /// Keeps the items tagged with at least one of these tag identifiers. Null or empty adds no
        /// filter.
        /// </summary>
        public QueryBuilder FilterTaggedWithAny(params string[] tagIdentifiers)
        {
            return FilterTaggedWithAny((IEnumerable<string>)tagIdentifiers);
        }

        public QueryBuilder FilterTaggedWithAny(IEnumerable<string> tagIdentifiers)
        {
            AddDistinct(_parameters.TaggedWithAny, tagIdentifiers);
            return this;
        }

        /// <summary>
        /// Keeps the items whose list belongs to a site of one of these zones. An empty list
        /// matches no item.
        /// </summary>
        public QueryBuilder FilterZone(params string[] zoneIds)
        {
            if (zoneIds == null || zoneIds.Length == 0)
                return Filter(MatchNothing);

            AddDistinct(_parameters.Zones, zoneIds);
            return this;
        }

        /// <summary>
        /// Keeps the items whose list belongs to one of these sites. An empty list matches no item.
        /// </summary>
        public QueryBuilder FilterSite(IEnumerable<Guid> siteIds)
        {
            var ids = (siteIds ?? Enumerable.Empty<Guid>()).ToList();
            if (ids.Count == 0)
                return Filter(MatchNothing);

            _parameters.Sites.AddRange(ids.Where(x => !_parameters.Sites.Contains(x)).Distinct());
            return this;
        }

        /// <summary>
        /// Replaces the status filter; the last call wins.
        /// </summary>
        public QueryBuilder FilterStatus(FilterStatus status)
        {
            _parameters.Status = status;
            return this;
        }

        /// <summary>
        /// Adds an SQL condition over the query's tables, e.g. "ContentItem.ExpirationDate is not
        /// null". With arguments, the expression is a format string; string arguments have their
        /// single quotes doubled, since the format puts them inside quotes.
        /// </summary>
        public QueryBuilder Filter(string expression, params object[] args)
        {
            if (expression.IsNullOrEmpty())
                return this;

            if (args != null && args.Length > 0)
            {
                var escaped = args.Select(x => x is string ? (object)((string)x).Replace("'", "''") : x).ToArray();
                expression = expression.F(escaped);
            }

            _parameters.AdditionalFilters.Add("({0})".F(expression));
            return this;
        }

        #endregion

        #region Shape and order

        /// <summary>
        /// Fills each item's Tags from the ContentItemTag rows.
        /// </summary>
        public QueryBuilder IncludeTags(bool includeTags = true)
        {
            _parameters.IncludeTags = includeTags;
            return this;
        }

        /// <summary>
        /// Returns at most count items; 0 means no limit.
        /// </summary>
        public QueryBuilder Take(int count)
        {
            if (count < 0)
                throw new ArgumentOutOfRangeException("count");

            _parameters.Take = count;
            return this;
        }

        /// <summary>
        /// An SQL order list over the query's columns, e.g. "ContentItem.ExpirationDate asc". It
        /// takes precedence over the feature level orders.
        /// </summary>
        public QueryBuilder OrderBy(string orderBy)
        {
            _parameters.OrderBy = orderBy;
            return this;
        }

        /// <summary>
        /// Orders by the items' feature level at the feature location, highest first, then by
        /// modification date; each item's FeatureLevel is set (-10 when not featured there).
        /// </summary>
        public QueryBuilder OrderByFeaturedOnLocation(string location)
        {
            _parameters.OrderByFeatureOnLocationLevel = location;
            if (!location.IsNullOrEmpty())
                _parameters.OrderByFeatureOnTagLevel = null;
            return this;
        }

        /// <summary>
        /// Orders by the items' feature level on the tag, highest first, then by modification date;
        /// each item's FeatureLevel is set (-10 when not featured on it). A null or empty tag leaves
        /// the order unchanged.
        /// </summary>
        public QueryBuilder OrderByFeaturedOnTag(string tagIdentifier)
        {
            _parameters.OrderByFeatureOnTagLevel = tagIdentifier;
            if (!tagIdentifier.IsNullOrEmpty())
                _parameters.OrderByFeatureOnLocationLevel = null;
            return this;
        }

        public QueryBuilder Cache(QueryCacheBehavior behavior)
        {
            _parameters.Cache.Behavior = behavior;
            return this;
        }

        public QueryBuilder Cache(bool enabled)
        {
            return Cache(enabled ? QueryCacheBehavior.CacheResults : QueryCacheBehavior.Disabled);
        }

        #endregion

        #region Execution

        public QueryResult<ContentItem> Get()
        {
            return Get<ContentItem>();
        }

        /// <summary>
        /// Runs the query, or returns the cached result. For a content type T, only items of T (and
        /// of its subtypes) among the filtered types are returned.
        /// </summary>
        public QueryResult<T> Get<T>() where T : ContentItem
        {
            return Execute<T>(CreateParameters(typeof(T)));
        }

        public ContentItem GetFirstOrDefault()
        {
            return GetFirstOrDefault<ContentItem>();
        }

        public T GetFirstOrDefault<T>() where T : ContentItem
        {
            var parameters = CreateParameters(typeof(T));
            parameters.Take = 1;
            return Execute<T>(parameters).FirstOrDefault();
        }

        /// <summary>
        /// The number of matching items, counted by the database. Take, tags and order do not
        /// apply, and the count is not cached.
        /// </summary>
        public int Count()
        {
            var parameters = CreateParameters(typeof(ContentItem));
            parameters.CountOnly = true;
            parameters.IncludeTags = false;
            parameters.Take = 0;

            var sql = SqlQueryGenerator.Generate(parameters);
            return _dataContext.Database.ExecuteScalar<int>(sql) ?? 0;
        }

        protected QueryResult<T> Execute<T>(QueryParameters parameters) where T : ContentItem
        {
            if (parameters.Cache.Behavior == QueryCacheBehavior.Disabled)
                return new QueryResult<T>(_dataContext, parameters);

            var key = GetCacheKey<T>(parameters);

            // Invalidated entries are only marked dirty by the cache manager, so they are not read.
            var result = _dataContext.Cache.Get<QueryResult<T>>(key, false);
            if (result != null)
                return result;

            result = new QueryResult<T>(_dataContext, parameters);

            var duration = parameters.Cache.Duration > 0 ? TimeSpan.FromMinutes(parameters.Cache.Duration) : (TimeSpan?)null;
            _dataContext.Cache.Save(key, result, duration);

            return result;
        }

        /// <summary>
        /// "Query_&lt;type&gt;_&lt;parameters hash&gt;_&lt;MD5 of the SQL&gt;", stored as "SLAMCMS_Query_...". The
        /// SQL tells apart parameter sets whose hashes collide; the hash tells apart those that give
        /// the same SQL (Take with IncludeTags is applied while reading).
        /// </summary>
        public static string GetCacheKey<T>(QueryParameters parameters) where T : ContentItem
        {
            return "Query_{0}_{1}_{2}".F(typeof(T).Name, parameters.GetHashCode(), SqlQueryGenerator.Generate(parameters).GetMD5Hash());
        }

        /// <summary>
        /// A copy of the parameters for one run, narrowed to the content types that can be read
        /// as resultType. When none can, the query matches nothing.
        /// </summary>
        protected QueryParameters CreateParameters(Type resultType)
        {
            var parameters = CopyParameters(_parameters);

            if (resultType == typeof(ContentItem))
                return parameters;

            var candidates = parameters.ContentTypes.Any() ? parameters.ContentTypes.ToList() : parameters.KnownContentTypes.ToList();
            var matching = candidates.Where(resultType.IsAssignableFrom).ToList();

            parameters.ClearContentTypes();
            foreach (var contentType in matching)
                parameters.AddContentType(contentType);

            if (matching.Count == 0)
                parameters.AdditionalFilters.Add(MatchNothing);

            return parameters;
        }

        private static QueryParameters CopyParameters(QueryParameters source)
        {
            var copy = new QueryParameters(source.KnownContentTypes)
            {
                Name = source.Name,
                Cache = new QueryParameters.QueryCaching { Behavior = source.Cache.Behavior, Duration = source.Cache.Duration },
                CountOnly = source.CountOnly,
                ContentItemIds = source.ContentItemIds.ToList(),
                Lists = source.Lists.ToList(),
                Sites = source.Sites.ToList(),
                Zones = source.Zones.ToList(),
                Status = source.Status,
                TaggedWithAll = source.TaggedWithAll.ToList(),
                TaggedWithAny = source.TaggedWithAny.ToList(),
                RelatedToContentItemId = source.RelatedToContentItemId,
                IncludeTags = source.IncludeTags,
                Take = source.Take,
                FeaturedOnAllTags = source.FeaturedOnAllTags.ToList(),
                FeaturedOnAnyTags = source.FeaturedOnAnyTags.ToList(),
                FeaturedOnLocation = source.FeaturedOnLocation,
                AdditionalFilters = source.AdditionalFilters.ToList(),
                OrderByFeatureOnTagLevel = source.OrderByFeatureOnTagLevel,
                OrderByFeatureOnLocationLevel = source.OrderByFeatureOnLocationLevel,
                OrderBy = source.OrderBy
            };

            foreach (var contentType in source.ContentTypes)
                copy.AddContentType(contentType);

            return copy;
        }

        private static void AddDistinct(List<string> target, IEnumerable<string> values)
        {
            if (values == null)
                return;

            foreach (var value in values)
            {
                if (!value.IsNullOrEmpty() && !target.Contains(value))
                    target.Add(value);
            }
        }

        #endregion
    }
}
