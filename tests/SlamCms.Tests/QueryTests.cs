using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SlamCms.Data;
using SlamCmsDemo.Data;
using Xunit;

namespace SlamCms.Tests
{
    /// <summary>
    /// The content query chain (QueryBuilder, SqlQueryGenerator, QueryResult) and the data
    /// context's cached collections over the demo database: which demo items each filter, status
    /// and order gives, preview mode through SlamCmsContext, and the query cache.
    /// </summary>
    [Collection("Database")]
    public class QueryTests
    {
        // Articles: A1 live (with the pending draft A1-p), A2 live until 2099, A3 live, A4 expired,
        // A5 a new draft. Downloads: D1, D2 live, D3 retired. Events E1-E3 and questions F1-F3
        // live, F4 a draft.
        private const string A1 = "a0000000-0000-4000-8000-000000000001";
        private const string A1Pending = "a0000000-0000-4000-8000-000000000001-p";
        private const string A2 = "a0000000-0000-4000-8000-000000000002";
        private const string A3 = "a0000000-0000-4000-8000-000000000003";
        private const string A4 = "a0000000-0000-4000-8000-000000000004";
        private const string A5 = "a0000000-0000-4000-8000-000000000005";
        private const string D1 = "d0000000-0000-4000-8000-000000000001";
        private const string D2 = "d0000000-0000-4000-8000-000000000002";
        private const string D3 = "d0000000-0000-4000-8000-000000000003";
        private const string E1 = "e0000000-0000-4000-8000-000000000001";
        private const string E2 = "e0000000-0000-4000-8000-000000000002";
        private const string E3 = "e0000000-0000-4000-8000-000000000003";
        private const string F1 = "f0000000-0000-4000-8000-000000000001";
        private const string F2 = "f0000000-0000-4000-8000-000000000002";
        private const string F3 = "f0000000-0000-4000-8000-000000000003";

        private static readonly Guid KnowledgeCenterSite = new Guid("51000000-0000-4000-8000-000000000001");
        private static readonly Guid EventsSite = new Guid("51000000-0000-4000-8000-000000000002");

        private readonly DemoDatabase _database;

        public QueryTests(DemoDatabase database)
        {
            _database = database;
            // Other tests of the collection write to the content tables; xunit runs a class's
            // tests together, so once per class is enough.
            if (!_recreated)
            {
                DemoDatabase.Recreate();
                _recreated = true;
            }
        }

        private static bool _recreated;

        private QueryBuilder Query()
        {
            return _database.CreateDataContext().CreateQuery().Cache(false);
        }

        private static string[] Ids(IEnumerable<ContentItem> items)
        {
            return items.Select(i => i.ContentItemId).OrderBy(id => id, StringComparer.Ordinal).ToArray();
        }

        private static string[] Sorted(params string[] ids)
        {
            return ids.OrderBy(id => id, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void ContentTypeFiltersAndTheResultTypeNarrowTheItems()
        {
            var faqs = Query().FilterContentTypes<Faq>().Get<Faq>().ToList();
            Assert.Equal(Sorted(F1, F2, F3), Ids(faqs));
            Assert.Equal("What is cloud computing?", faqs.Single(f => f.ContentItemId == F1).Question);

            // Each row is read as its own type, whatever type the query returns.
            var mixed = Query().FilterContentTypes<Article, Download>().Get().ToList();
            Assert.Equal(Sorted(A1, A2, A3, D1, D2), Ids(mixed));
            Assert.Equal(3, mixed.OfType<Article>().Count());
            Assert.Equal(2, mixed.OfType<Download>().Count());
            Assert.Equal(5, Query().FilterContentTypes<Article, Download>().Count());

            // Get<T> alone keeps the items of T; a type outside the filtered ones gives nothing.
            Assert.Equal(Sorted(A1, A2, A3), Ids(Query().Get<Article>()));
            Assert.Empty(Query().FilterContentTypes<Article>().Get<Faq>());
            Assert.Null(Query().FilterContentItemId(A1).GetFirstOrDefault<Download>());
            Assert.Equal("Getting started with cloud computing", Query().FilterContentItemId(A1).GetFirstOrDefault<Article>().Title);

            Assert.Throws<ArgumentException>(() => Query().FilterContentTypes(typeof(string)));
        }

        [Fact]
        public void ItemSiteAndZoneFiltersKeepTheirItemsAndAnEmptyListMatchesNothing()
        {
            Assert.Equal(Sorted(A1, F2), Ids(Query().FilterContentItemId(A1, F2).Get()));
            Assert.Equal(Sorted(E1, E2, E3), Ids(Query().FilterSite(new[] { EventsSite }).Get()));
            Assert.Equal(Sorted(A1, A2, A3, D1, D2, F1, F2, F3), Ids(Query().FilterSite(new[] { KnowledgeCenterSite }).Get()));
            Assert.Equal(11, Query().FilterZone("default").Get().Count());
            Assert.Empty(Query().FilterZone("elsewhere").Get());

            Assert.Empty(Query().FilterContentItemId().Get());
            Assert.Empty(Query().FilterSite(new Guid[0]).Get());
            Assert.Empty(Query().FilterZone().Get());
        }

        [Fact]
        public void TaggedWithAllNeedsEveryTagAndTaggedWithAnyOneOfThem()
        {
            Assert.Equal(Sorted(A1, D1, E1), Ids(Query().FilterTaggedWithAll("cloud-computing", "london").Get()));
            Assert.Equal(Sorted(A1, D1, E1, F1), Ids(Query().FilterTaggedWithAny("cloud-computing", "london").Get()));
            // Both together: tagged security, and with cloud computing or marketing.
            Assert.Equal(new[] { D1 }, Ids(Query().FilterTaggedWithAll("security").FilterTaggedWithAny("cloud-computing", "marketing").Get()));
        }

        [Fact]
        public void RelatedItemsAreOrderedByTheirSharedRelatableTags()
        {
            // A1's relatable tags are technology, cloud computing, Europe and London (its type
            // tag, news, is not relatable): E1 and D1 share four, F1 and A2 two, F2 and E2 one;
            // ties go to the latest modified. A1 itself and its draft are left out.
            var related = Query().FilterRelatedTo(A1).Get().Select(i => i.ContentItemId).ToArray();

            Assert.Equal(new[] { E1, D1, F1, A2, F2, E2 }, related);
        }

        [Fact]
        public void TakeOrderFilterExpressionsAndIncludedTags()
        {
            // By default the latest modified come first.
            Assert.Equal(new[] { A1, E1 }, Query().Take(2).Get().Select(i => i.ContentItemId));
            // With tags, Take counts items, not rows: both items keep all their tags.
            var tagged = Query().Take(2).IncludeTags().Get().ToList();
            Assert.Equal(new[] { A1, E1 }, tagged.Select(i => i.ContentItemId));
            Assert.Equal(new[] { "cloud-computing", "europe", "london", "news", "technology" }, tagged[0].Tags.Select(t => t.Identifier).OrderBy(t => t));
            Assert.Equal(5, tagged[1].Tags.Count);
            Assert.Empty(Query().FilterContentItemId(A1).Get().Single().Tags);

            Assert.Equal(new[] { F1, F2, F3 }, Query().FilterContentTypes<Faq>().Get().Select(i => i.ContentItemId));
            Assert.Equal(new[] { F3, F2, F1 }, Query().FilterContentTypes<Faq>().OrderBy("ContentItem.CreatedDate desc").Get().Select(i => i.ContentItemId));

            // A2 is the only live article with an expiration date (A4's has passed).
            Assert.Equal(new[] { A2 }, Ids(Query().Filter("ContentItem.ExpirationDate is not null").Get()));
            // A string argument goes inside the quotes of the expression, its own quote doubled.
            Assert.Equal(new[] { A2 }, Ids(Query().Filter("Article.Description = '{0}'", "Small daily habits that keep a team's systems safe.").Get()));
        }

        [Fact]
        public void StatusFiltersChooseLiveExpiredDraftAndRetiredItems()
        {
            Func<FilterStatus, string[]> articlesAndDownloads = status =>
                Ids(Query().FilterContentTypes<Article, Download>().FilterStatus(status).Get());

            Assert.Equal(Sorted(A1, A2, A3, D1, D2), articlesAndDownloads(FilterStatus.LiveAndNotExpired));
            Assert.Equal(Sorted(A1, A2, A3, A4, D1, D2), articlesAndDownloads(FilterStatus.Live));
            // The pending draft stands in for its live article; the retired download stays out.
            Assert.Equal(Sorted(A1Pending, A2, A3, A4, A5, D1, D2), articlesAndDownloads(FilterStatus.PreviewMode));
            Assert.Equal(Sorted(A1Pending, A5), articlesAndDownloads(FilterStatus.Draft));
            Assert.Equal(Sorted(A1, A2, A3, A4, D1, D2, D3), articlesAndDownloads(FilterStatus.LiveOrRetired));

            // An item asked for by its id comes as its draft in preview mode.
            var preview = Query().FilterStatus(FilterStatus.PreviewMode).FilterContentItemId(A1).Get<Article>().Single();
            Assert.Equal(A1Pending, preview.ContentItemId);
            Assert.Equal("Getting started with cloud computing (revised)", preview.Title);
        }

        [Fact]
        public void SiteQueriesShowDraftsOnlyInPreviewModeOfASignedInUserAndExpiredItemsWhenExpirationIsOff()
        {
            // Anonymous with the preview cookie, and the administrator without it: live content, cached.
            foreach (var http in new[] { Request(null, preview: true), Request("admin", preview: false) })
            {
                using (new RequestScope(_database, http))
                {
                    var query = _database.CreateSlamCmsContext(http).CreateQuery().FilterContentTypes<Article>();
                    Assert.Equal(FilterStatus.NotExpired, query.Parameters.Status);
                    Assert.NotEqual(QueryCacheBehavior.Disabled, query.Parameters.Cache.Behavior);
                    Assert.Equal(Sorted(A1, A2, A3), Ids(query.Get()));
                }
            }

            var previewing = Request("admin", preview: true);
            using (new RequestScope(_database, previewing))
            {
                var query = _database.CreateSlamCmsContext(previewing).CreateQuery("default").FilterContentTypes<Article>();
                Assert.Equal(QueryCacheBehavior.Disabled, query.Parameters.Cache.Behavior);
                Assert.Equal(Sorted(A1Pending, A2, A3, A4, A5), Ids(query.Get()));
            }

            var settings = (Dictionary<string, string>)SlamCms.Configuration.ConfigurationManager.Environment.Settings;
            settings["ContentExpiration.Enabled"] = "false";
            try
            {
                var http = Request(null, preview: false);
                using (new RequestScope(_database, http))
                {
                    var query = _database.CreateSlamCmsContext(http).CreateQuery().FilterContentTypes<Article>();
                    Assert.Equal(FilterStatus.Published, query.Parameters.Status);
                    Assert.Equal(Sorted(A1, A2, A3, A4), Ids(query.Get()));
                }
            }
            finally
            {
                settings.Remove("ContentExpiration.Enabled");
            }
        }

        private static FakeHttpContext Request(string userName, bool preview)
        {
            return new FakeHttpContext("/", userName, preview ? new[] { "_pm=1" } : new string[0]);
        }

        [Fact]
        public void IdenticalQueriesShareTheCachedResultUntilQueriesAreInvalidated()
        {
            var dataContext = _database.CreateDataContext();
            Func<string, QueryBuilder> query = marker => dataContext.CreateQuery().FilterContentTypes<Faq>().Filter("'{0}' <> ''", marker);

            var first = query("query-tests-cached").Get();
            Assert.Same(first, query("query-tests-cached").Get());
            Assert.Equal(Sorted(F1, F2, F3), Ids(first));

            dataContext.Cache.InvalidateQueries();
            var again = query("query-tests-cached").Get();
            Assert.NotSame(first, again);
            Assert.Same(again, query("query-tests-cached").Get());

            var uncached = query("query-tests-uncached").Cache(false);
            Assert.NotSame(uncached.Get(), uncached.Get());
            Assert.False(dataContext.Cache.Contains(QueryBuilder.GetCacheKey<ContentItem>(uncached.Parameters)));
            Assert.True(dataContext.Cache.Contains(QueryBuilder.GetCacheKey<ContentItem>(query("query-tests-cached").Parameters)));
        }

        [Fact]
        public void DataContextLinksTheCachedCollections()
        {
            var dataContext = _database.CreateDataContext();

            var zone = dataContext.Zones.Single();
            Assert.Equal(new[] { KnowledgeCenterSite, EventsSite }, zone.Sites.Select(s => s.SiteId).OrderBy(g => g));
            var events = dataContext.Sites.Find(EventsSite);
            Assert.Same(zone, events.Zones.Single());
            Assert.Equal("/", events.SiteCollection.ServerRelativeUrl);
            Assert.All(events.Lists, l => Assert.Same(events, l.Site));

            var admin = dataContext.Users.Single(u => u.UserName == "admin");
            Assert.True(admin.IsAdministrator());
            Assert.Equal(2, admin.Groups.Single().Sites.Count);
            Assert.Equal(new[] { "business", "technology" }, dataContext.Users.Single(u => u.UserName == "editor").OwnedTags.Select(t => t.Identifier).OrderBy(t => t));

            Assert.Equal(new[] { "Article", "Download", "Event" }, dataContext.FeatureLocations.Find("home").Scopes.Select(c => c.ContentTypeId).OrderBy(c => c));
            Assert.Equal("white-paper", dataContext.ContentTypes.Find("Download").DefaultTags.Single().Identifier);
            Assert.Equal("webinar", dataContext.SiteOrListDefaults.Find("events-list").DefaultTags.Single().Identifier);
            Assert.Equal("Event", dataContext.Tags.Single(t => t.Identifier == "webinar").Scopes.Single().ContentTypeId);

            // The tag tree of the zone puts London under Europe in the Location category.
            var london = dataContext.GetTagTree("default").FindNode(n => n.Identifier == "london");
            Assert.Equal("europe", london.Parent.Identifier);
            Assert.Equal("Location", london.TagCategory.Title);

            // Items read by a query are linked to the same cached objects.
            var item = dataContext.CreateQuery().Cache(false).FilterContentItemId(E1).Get().Single();
            Assert.Same(events, item.List.Site);
            Assert.Same(admin, item.CreatedByUser);
            Assert.Equal("Live", item.Status.Name);
        }

        [Fact]
        public void TagTreeCountsTheItemsUnderEachTopLevelTag()
        {
            // Internal and without a caller in the library; run as the library would call it.
            var count = typeof(DataContext).Assembly.GetType("SlamCms.Data.TagTreeDataHelpers")
                .GetMethod("RetrieveTagTreeContentItemCount", BindingFlags.Static | BindingFlags.Public);
            var database = _database.CreateDataContext().Database;
            Func<string[], string[], string[], IDictionary<int, int>> counts = (zones, types, taggedWithAny) =>
                (IDictionary<int, int>)count.Invoke(null, new object[] { database, "main", zones, types, taggedWithAny });

            // E1, the one event in London, is under technology (1), webinar (10) and Europe (12).
            Assert.Equal(new Dictionary<int, int> { { 1, 1 }, { 10, 1 }, { 12, 1 } }, counts(new[] { "default" }, new[] { "Event" }, new[] { "london" }));
            // Every event is a webinar; two are under technology, one under business and one in North America.
            Assert.Equal(new Dictionary<int, int> { { 1, 2 }, { 4, 1 }, { 10, 3 }, { 12, 1 }, { 15, 1 } }, counts(new[] { "default" }, new[] { "Event" }, null));
            Assert.Empty(counts(new[] { "elsewhere" }, new[] { "Event" }, null));
        }
    }
}
