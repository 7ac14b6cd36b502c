/*
 * Runs a content query as soon as it is constructed and holds the resulting content items in
 * memory for enumeration, ranking and paging. The constructor calls Execute, which builds SQL from
 * the QueryParameters, runs it through the data context's database, and turns reader rows into
 * typed content items using deserializers cached per content type name. Each item's users, status,
 * list and content type are then looked up in the data context's cached collections. If any lookup
 * misses, the affected caches are invalidated and reloaded, and the lookups are retried once over
 * all results. Timings for each stage are recorded in Statistics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;

using SlamCms.Common;

namespace SlamCms.Data
{
    public class QueryResult<T> : IEnumerable<T> where T : ContentItem
    {
        /// <summary>
        /// This field is static, so it is shared by every QueryResult of the same T, across
        /// threads, and access to it is locked. Keys are content type names, and values are the
        /// typed reader delegates stored as object.
        /// </summary>
        private static Dictionary<string, object> _deserializers = new Dictionary<string, object>();

        /// <summary>
        /// The three dirty flags are set when a relationship lookup misses and are read by
        /// CheckDirtyCollections. Nothing in this class resets them.
        /// </summary>
        private bool _dirtyUsers;
        private bool _dirtyStatus;
        private bool _dirtyLists;
        private IDataReader _dataReader;
        private string _sql;
        private readonly DataContext _dataContext;
        private readonly QueryParameters _parameters;
        protected List<T> _results;

        /// <summary>
        /// The query runs inside the constructor, so creating the object costs a database round
        /// trip and any query error is thrown from construction.
        /// </summary>
        internal QueryResult(DataContext dataContext, QueryParameters parameters)
        {
            _results = new List<T>();
            _dataContext = dataContext;
            _parameters = parameters;
            Execute();
        }

        public QueryParameters Parameters
        {
            get { return _parameters; }
        }

        public QueryStatistics Statistics { get; protected set; }

        protected void Execute()
        {
            // Statistics must be reset first, because GenerateQuery and the reader callback write
            // into it.
            ResetStatistics();
            var stopwatch = Stopwatch.StartNew();
            ExecuteQuery();
            stopwatch.Stop();
            Statistics.Total = stopwatch.Elapsed;
        }

        protected void ExecuteQuery()
        {
            GenerateQuery();

            // Deserialization happens inside this callback, while the reader is open. _dataReader
            // keeps the reader so that deserializers built during the read can use it.
            _dataContext.Database.ExecuteReader(_sql, reader =>
            {
                _dataReader = reader;
                Statistics.QueryExecution = _dataContext.Database.LastCommandExecutionTime;
                DeserializeResults();
            });

            // This runs after the reader callback returns, so any cache reload happens only after
            // the result set has been fully read.
            CheckDirtyCollections();
        }

        protected void GenerateQuery()
        {
            var generator = new SqlQueryGenerator(_parameters);
            _sql = generator.Generate();
            Statistics.QueryBuilding = generator.QueryBuildElapsedTime;
        }

        protected void DeserializeResults()
        {
            var stopwatch = Stopwatch.StartNew();
            DeserializeContentItems();
            stopwatch.Stop();
            Statistics.Deserialization = stopwatch.Elapsed;
        }

        protected void DeserializeContentItems()
        {
            var reader = _dataReader;
            // Ordinals are looked up once before the loop. A missing column makes GetOrdinal throw
            // here, outside the try block.
            int discriminatorIndex = reader.GetOrdinal("ContentTypeDiscriminator");
            int contentItemIdIndex = reader.GetOrdinal("ContentItem.ContentItemId");
            // When tags are not requested the index is 0, and it is never read.
            int tagIdIndex = _parameters.IncludeTags ? reader.GetOrdinal("TagId") : 0;
            T contentItem = default(T);

            try
            {
                while (reader.Read())
                {
                    if (reader.IsDBNull(discriminatorIndex))
                        continue;

                    string contentItemId = reader.GetString(contentItemIdIndex);

                    // Rows for the same item arrive one after another, one per tag when tags are
                    // included, so a new item is built only when the id changes. For example, ids
                    // A, A, B give two items, and both A rows add their tags to the first.
                    if (contentItem == null || contentItem.ContentItemId != contentItemId)
                    {
                        // Take is checked only when a new item starts, so the last collected item
                        // still receives all of its tag rows. For example, with Take 2 and rows A,
                        // B, C, reading stops at C with A and B collected.
                        if (_parameters.Take > 0 && _results.Count >= _parameters.Take)
                            return;

                        contentItem = DeserializeContentItem(reader, discriminatorIndex);

                        // An id that appears again later is not added a second time. The check
                        // scans the whole list, so its cost grows with the number of results.
                        if (!_results.Any(ci => ci.ContentItemId == contentItem.ContentItemId))
                            _results.Add(contentItem);
                    }

                    if (_parameters.IncludeTags && !reader.IsDBNull(tagIdIndex))
                    {
                        string tagId = reader.GetString(tagIdIndex);
                        var tag = _dataContext.Tags.Find(tagId);
                        if (tag != null)
                            contentItem.Tags.Add(tag);
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps any failure inside the loop, putting the generated SQL into the message
                // and keeping the original exception as the inner exception.
                throw new Exception("Error deserializing content items. See the inner exception for details.\r\n\r\n{0}".F(_sql), ex);
            }
        }

        protected T DeserializeContentItem(IDataReader reader, int discriminatorIndex)
        {
            string typeName = reader.GetString(discriminatorIndex);
            Type type = typeof(ContentItem);

            // An empty discriminator maps to the base ContentItem type and uses that type's name
            // as the cache key. Any other name must be a configured content type, or an exception
            // is thrown.
            if (typeName.IsNullOrEmpty())
            {
                typeName = type.Name;
            }
            else
            {
                type = _dataContext.Configuration.ContentTypes.GetTypeByName(typeName);
                if (type == null)
                    throw new Exception("Cannot get deserializer for {0}. It's not a known content type.".F(typeName));
            }

            var deserializer = GetDeserializer<T>(typeName, type);
            T contentItem = deserializer(reader);
            // Relationships are loaded right after each item is built, so lookup misses set the
            // dirty flags while the reader is still being read.
            LoadContentItemRelationships(contentItem);
            return contentItem;
        }

        /// <summary>
        /// Fills only navigation properties that are still null, so running it twice on an item
        /// redoes only the lookups that missed. Each lookup that finds nothing sets a dirty flag. A
        /// missing content type sets the lists flag, which triggers the same core cache
        /// invalidation as a missing status or list.
        /// </summary>
        protected void LoadContentItemRelationships(T contentItem)
        {
            if (contentItem.Tags == null)
                contentItem.Tags = new List<Tag>();

            if (contentItem.ModifiedByUser == null)
            {
                var user = _dataContext.Users.Find(contentItem.ModifiedByUserId);
                if (user != null)
                    contentItem.ModifiedByUser = user;
                else
                    _dirtyUsers = true;
            }

            if (contentItem.CreatedByUser == null)
            {
                var user = _dataContext.Users.Find(contentItem.CreatedByUserId);
                if (user != null)
                    contentItem.CreatedByUser = user;
                else
                    _dirtyUsers = true;
            }

            // VerifiedByUser is looked up only when a verifier id exists, so unverified items
            // never set the users flag.
            if (contentItem.VerifiedByUser == null && contentItem.VerifiedByUserId.HasValue)
            {
                var user = _dataContext.Users.Find(contentItem.VerifiedByUserId.Value);
                if (user != null)
                    contentItem.VerifiedByUser = user;
                else
                    _dirtyUsers = true;
            }

            if (contentItem.Status == null)
            {
                var status = _dataContext.Status.Find(contentItem.StatusID);
                if (status != null)
                    contentItem.Status = status;
                else
                    _dirtyStatus = true;
            }

            if (contentItem.List == null)
            {
                var list = _dataContext.Lists.Find(contentItem.ListId);
                if (list != null)
                    contentItem.List = list;
                else
                    _dirtyLists = true;
            }

            if (contentItem.ContentType == null)
            {
                var contentType = _dataContext.ContentTypes.Find(contentItem.ContentTypeId);
                if (contentType != null)
                    contentItem.ContentType = contentType;
                else
                    _dirtyLists = true;
            }
        }

        protected void CheckDirtyCollections()
        {
            var stopwatch = Stopwatch.StartNew();

            // When nothing missed, the method returns before the stopwatch is read, so the
            // CheckDirtyCollections statistic stays zero.
            if (!_dirtyUsers && !_dirtyStatus && !_dirtyLists)
                return;

            if (_dirtyUsers)
                _dataContext.Cache.InvalidateUsers();

            // Status and list misses share one invalidation of the core cache, while users are
            // invalidated separately.
            if (_dirtyStatus || _dirtyLists)
                _dataContext.Cache.InvalidateCore();

            // After the reload, every result is revisited once. Anything still missing stays null
            // and sets its flag again, but no further pass is made.
            _dataContext.EnsureCache();
            LoadNullContentItemRelationships();

            stopwatch.Stop();
            Statistics.CheckDirtyCollections = stopwatch.Elapsed;
        }

        protected void LoadNullContentItemRelationships()
        {
            foreach (var contentItem in _results)
                LoadContentItemRelationships(contentItem);
        }

        /// <summary>
        /// Moves to the next result set, reads ContentItemId/TagID pairs, and attaches each known
        /// tag to the matching item already in the results. Pairs for unknown items or unknown tags
        /// are skipped. Each row searches the results from the start.
        /// </summary>
        protected void DeserializeTags()
        {
            var reader = _dataReader;
            reader.NextResult();

            int contentItemIdIndex = reader.GetOrdinal("ContentItemId");
            int tagIdIndex = reader.GetOrdinal("TagID");

            while (reader.Read())
            {
                string contentItemId = reader.GetString(contentItemIdIndex);
                string tagId = reader.GetString(tagIdIndex);

                var contentItem = this.FirstOrDefault(ci => ci.ContentItemId == contentItemId);
                if (contentItem != null)
                {
                    if (contentItem.Tags == null)
                        contentItem.Tags = new List<Tag>();

                    var tag = _dataContext.Tags.Find(tagId);
                    if (tag != null)
                        contentItem.Tags.Add(tag);
                }
            }
        }

        /// <summary>
        /// If two threads miss the cache at the same time, both build a deserializer. Each uses its
        /// own for this call, and only the first one stored is kept for later calls.
        /// </summary>
        protected Func<IDataReader, U> GetDeserializer<U>(string typeName, Type type)
        {
            var deserializer = GetDeserializerFromCache<U>(typeName);
            if (deserializer == null)
            {
                deserializer = Deserializer.GetClassDeserializer<U>(_dataReader, type, 0, -1, false);
                SaveDeserializerToCache(typeName, deserializer);
            }
            return deserializer;
        }

        private static Func<IDataReader, U> GetDeserializerFromCache<U>(string key)
        {
            object deserializer;
            lock (_deserializers)
            {
                if (!_deserializers.TryGetValue(key, out deserializer))
                    return null;
            }

            // Returns null both on a miss and when the stored object is not a delegate for U;
            // either way the caller builds a new deserializer.
            return deserializer as Func<IDataReader, U>;
        }

        private void SaveDeserializerToCache(string key, object deserializer)
        {
            // Reads and writes are locked. If two threads build a deserializer for the same key, the
            // first one stored is kept.
            lock (_deserializers)
            {
                if (!_deserializers.ContainsKey(key))
                    _deserializers[key] = deserializer;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _results.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _results.GetEnumerator();
        }

        /// <summary>
        /// Calls the ranking function once per item and reorders the results by rank, highest
        /// first. OrderByDescending is stable, so items with equal rank keep their previous order;
        /// for example, ranks 1, 3, 1 for X, Y, Z give Y, X, Z. The list is replaced and the same
        /// instance is returned, so calls can be chained.
        /// </summary>
        public QueryResult<T> Rank(Func<T, int> rankingFunction)
        {
            if (rankingFunction == null)
                throw new ArgumentNullException("rankingFunction");

            var rankedResults = new List<KeyValuePair<int, T>>();

            foreach (var contentItem in _results)
            {
                int rank = rankingFunction(contentItem);
                rankedResults.Add(new KeyValuePair<int, T>(rank, contentItem));
            }

            _results = rankedResults.OrderByDescending(x => x.Key).Select(x => x.Value).ToList();

            return this;
        }

        public QueryPagedResult<T> GetPage(int pageNumber, int pageSize = 10)
        {
            var page = new QueryPagedResult<T>(this, pageNumber, pageSize);
            return page;
        }

        protected void ResetStatistics()
        {
            Statistics = new QueryStatistics();
        }

        public class QueryStatistics
        {
            internal QueryStatistics()
            {
            }

            public TimeSpan QueryBuilding { get; internal set; }
            public TimeSpan QueryExecution { get; internal set; }
            public TimeSpan Deserialization { get; internal set; }
            public TimeSpan CheckDirtyCollections { get; internal set; }
            public TimeSpan ResultsRanking { get; internal set; }
            public TimeSpan Total { get; internal set; }

            public override string ToString()
            {
                var builder = new StringBuilder();
                builder.AppendLine(AddDuration("Query Building", QueryBuilding));
                builder.AppendLine(AddDuration("Query Execution", QueryExecution));
                builder.AppendLine(AddDuration("Deserialization", Deserialization));
                builder.AppendLine(AddDuration("Check Dirty Collections", CheckDirtyCollections));
                builder.AppendLine(AddDuration("Results Ranking", ResultsRanking));
                builder.AppendLine("Total: {0}".F(Total));
                return builder.ToString();
            }

            protected string AddDuration(string name, TimeSpan duration)
            {
                return "{0}: {1} - {2}%".F(name, duration, GetPercent(duration));
            }

            /// <summary>
            /// Divides by Total in double arithmetic, so a zero Total produces NaN or infinity text
            /// instead of an exception. For example, 50 ms of a 200 ms Total formats as 25.00. The
            /// stages are timed separately, so the percentages need not add up to 100.
            /// </summary>
            protected string GetPercent(TimeSpan duration)
            {
                return (duration.TotalMilliseconds / Total.TotalMilliseconds * 100d).ToString("0.00");
            }
        }
    }
}
