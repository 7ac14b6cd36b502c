/*
 * Checks SlamCms tracking from the request down to the reporting queries. Each test opens a
 * RequestScope over a fake HTTP context, resolves ITrackingService or ITrackingRepository from it,
 * records pages, tag hits or not-found URLs, and then reads the rows back. It reads them with
 * direct Dapper queries or the repository's report methods. Requests that share a visit pass the
 * same visit GUID, so the tests can check per-visit rules.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Dapper;
using SlamCms.Data;
using SlamCms.Data.Repositories;
using SlamCms.Tracking;
using SlamCms.Web.Mvc;
using Xunit;

namespace SlamCms.Tests
{
    [Collection("Database")]
    public class TrackingTests
    {
        private const string Article = "a0000000-0000-4000-8000-000000000001";
        private static readonly Guid KnowledgeCenter = new Guid("51000000-0000-4000-8000-000000000001");
        private readonly DemoDatabase _database;

        public TrackingTests(DemoDatabase database)
        {
            _database = database;
            // xUnit builds a new instance for each test, so every test starts from the database as
            // Recreate builds it, and counts don't include rows written by other tests.
            DemoDatabase.Recreate();
        }

        private static FakeHttpContext Request(string url, string user = "reader", Guid? visit = null)
        {
            // With a visit given, the GUID goes into the request as "_t=" followed by 32 hex
            // digits, the same name as the cookie the first test reads from the response.
            return visit.HasValue ? new FakeHttpContext(url, user, "_t=" + visit.Value.ToString("N")) : new FakeHttpContext(url, user);
        }

        [Fact]
        public void TrackedPagesOfAVisitShowInEveryReport()
        {
            var first = Request("/article/" + Article + "/getting-started");
            // The "_tt" cookie value ends up in the How column of the tracked page.
            first.Request.Cookies.Add(new HttpCookie("_tt", "related"));
            first.Request.RequestContext.RouteData.Values["contentItemId"] = Article;
            using (var scope = new RequestScope(_database, first))
                scope.Resolve<ITrackingService>().TrackCurrentPage();
            // The first tracked request starts a visit and returns its ID in the "_t" response
            // cookie. The second request sends it back.
            var visit = Guid.Parse(first.Response.Cookies["_t"].Value);

            using (var scope = new RequestScope(_database, Request("/", visit: visit)))
            {
                scope.Resolve<ITrackingService>().TrackPage("/faq", null, Article);
                var repository = scope.Resolve<ITrackingRepository>();
                var today = DateTime.Today;

                var pages = scope.Resolve<IDbConnection>().Query<TrackPage>("select * from TrackPage").ToList();
                Assert.Equal(2, pages.Count);
                Assert.All(pages, p => Assert.Equal(visit, p.TrackVisitId));
                Assert.Equal("related", pages.Single(p => p.What.StartsWith("/article/")).How);

                // Both pages name the same article, so the site report counts two clicks for the
                // one user.
                var clicks = repository.GetSiteContentItemClicks(KnowledgeCenter, today, today).Single();
                Assert.Equal(3, clicks.UserId);
                Assert.Equal(2, clicks.Clicks);
                Assert.Equal(2, repository.GetContentItemClicksByZone("default", today, today).Single().Clicks);
                Assert.Equal(new[] { 3 }, repository.GetLoggedInUsersByZone("default", today, today).ToArray());
                // A range that ends yesterday excludes today's rows.
                Assert.Empty(repository.GetSiteContentItemClicks(KnowledgeCenter, today.AddDays(-3), today.AddDays(-1)));
            }
        }

        [Fact]
        public void AverageLengthOfStayIsMinutesBetweenFirstAndLastPageOfAVisit()
        {
            using (var scope = new RequestScope(_database, Request("/")))
            {
                var repository = scope.Resolve<ITrackingRepository>();
                var visit = Guid.NewGuid();
                var start = DateTime.Today.AddHours(9);
                // Pages at minutes 0, 4 and 10 of one visit: the length of stay is 10 − 0 = 10
                // minutes, and the page at minute 4 has no effect.
                repository.Save(new[] { 0, 4, 10 }.Select(m => new TrackPage { TrackPageId = Guid.NewGuid(), TrackVisitId = visit, UserId = 2, What = "/p" + m, Date = start.AddMinutes(m), ContentItemId = Article }));

                var als = repository.GetUsersALSByZone("default", DateTime.Today, DateTime.Today).Single();
                Assert.Equal(2, als.UserId);
                Assert.Equal(10, als.ALS);
            }
        }

        [Fact]
        public void TagHitsCountKnownTagsOncePerVisit()
        {
            var visit = Guid.NewGuid();
            for (var i = 0; i < 2; i++)
                using (var scope = new RequestScope(_database, Request("/knowledge-center", visit: visit)))
                    scope.Resolve<ITrackingService>().TrackTagHits(new[] { "technology", "Technology", "no-such-tag" });

            using (var scope = new RequestScope(_database, Request("/")))
            {
                var hits = scope.Resolve<IDbConnection>().Query<string>("select TagId from TrackTagHit").ToList();
                Assert.Equal(new[] { "101" }, hits);
            }
        }

        [Fact]
        public void NotFoundUrlsAreCountedPerReferrerAndSearchable()
        {
            for (var i = 0; i < 2; i++)
                using (var scope = new RequestScope(_database, Request("/old-page", user: null)))
                    scope.Resolve<ITrackingService>().TrackNotFound("/old-page");

            using (var scope = new RequestScope(_database, Request("/")))
            {
                var repository = scope.Resolve<ITrackingRepository>();
                // "old" matches part of "/old-page", and the two identical reports are merged into
                // one row with a count of 2.
                var row = repository.GetNotFound("old").Single();
                Assert.Equal("/old-page", row.Url);
                Assert.Equal(2, row.Count);
                Assert.Null(row.UserId);
                Assert.Empty(repository.GetNotFound("other"));
                // A null search returns every row.
                Assert.Single(repository.GetNotFound(null));

                repository.ClearNotFound();
                Assert.Empty(repository.GetNotFound(null));
            }
        }

        [Fact]
        public void TrackingAttributeSkipsCrawlersChildActionsAndNoTrack()
        {
            Func<FakeHttpContext, ActionExecutedContext> executed = c =>
                new ActionExecutedContext(new ControllerContext(c, new RouteData(), new EmptyController()), new ReflectedActionDescriptor(typeof(EmptyController).GetMethod("Index"), "Index", new ReflectedControllerDescriptor(typeof(EmptyController))), false, null);

            var crawler = Request("/crawled");
            crawler.FakeRequest.Agent = "Googlebot";
            var ajax = Request("/ajax");
            ajax.FakeRequest.Headers["X-Requested-With"] = "XMLHttpRequest";
            var child = Request("/child");
            var skipped = Request("/skipped");
            var page = Request("/page");

            foreach (var pair in new[] { Tuple.Create(crawler, new TrackingAttribute()), Tuple.Create(ajax, new TrackingAttribute()), Tuple.Create(skipped, new TrackingAttribute(TrackingBehavior.NoTrack)), Tuple.Create(page, new TrackingAttribute()) })
                using (new RequestScope(_database, pair.Item1))
                    pair.Item2.OnActionExecuted(executed(pair.Item1));
            using (new RequestScope(_database, child))
            {
                var childContext = executed(child);
                // MVC treats a request with the ParentActionViewContext data token as a child
                // action.
                childContext.RouteData.DataTokens["ParentActionViewContext"] = new ViewContext();
                new TrackingAttribute().OnActionExecuted(childContext);
            }

            using (var scope = new RequestScope(_database, Request("/")))
                Assert.Equal(new[] { "/page" }, scope.Resolve<IDbConnection>().Query<string>("select What from TrackPage").ToArray());
        }

        public class EmptyController : Controller
        {
            public ActionResult Index() { return new EmptyResult(); }
        }
    }
}
