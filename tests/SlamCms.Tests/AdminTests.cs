/*
 * Drives the admin and debug controllers directly against the demo database. Each test builds a
 * FakeHttpContext with a path, a user and cookies, and opens a RequestScope when the controller
 * needs per-request services. It then wires the controller through Create and checks the returned
 * ActionResult, its model, or the cookies and cache entries left behind. State between requests
 * travels in cookies, here _ab for the bar, _pm for preview mode and _pf for the profiler. Toggles
 * are therefore tested as one request that sets a cookie and a later request, sent with that
 * cookie, that expires it. Cache tests read HttpRuntimeCacheManager keys and metadata before and
 * after an invalidation.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
using SlamCms.Areas.Admin.Controllers;
using SlamCms.Areas.Admin.Models;
using SlamCms.Areas.Debug.Models;
using SlamCms.Areas.Default.Controllers;
using SlamCms.Areas.Default.Models;
using SlamCms.Caching;
using SlamCms.Common;
using SlamCms.Data;
using SlamCms.Data.Repositories;
using SlamCms.Services;
using SlamCms.Web;
using SlamCms.Web.Mvc;
using SlamCmsDemo.Web.Controllers;
using Xunit;
using DebugDashboardController = SlamCms.Areas.Debug.Controllers.DashboardController;
using DebugLayoutController = SlamCms.Areas.Debug.Controllers.LayoutController;
using ReportsController = SlamCms.Areas.Debug.Controllers.ReportsController;

namespace SlamCms.Tests
{
    /// <summary>
    /// The admin bar, cache administration, sign-in, debug area, static resources and URL manager,
    /// driven through their controllers over a FakeHttpContext.
    /// </summary>
    [Collection("Database")]
    public class AdminTests
    {
        /// <summary>
        /// Fixture of the "Database" collection. Every test here shares one demo database and one
        /// container.
        /// </summary>
        private readonly DemoDatabase _database;

        public AdminTests(DemoDatabase database)
        {
            _database = database;
        }

        // The admin bar

        [Fact]
        public void AdministratorGetsTheBarAndReaderDoesNot()
        {
            // An admin with no cookies: creating the context is enough to make the bar visible and
            // to write _ab=1 on the response.
            var admin = new FakeHttpContext("/", "admin");
            using (new RequestScope(_database, admin))
            {
                var adminContext = _database.CreateSlamCmsContext(admin);
                Assert.Equal("admin", adminContext.User.UserName);
                Assert.True(adminContext.AdministrationBar.Visible);
                Assert.Equal("1", admin.Response.Cookies["_ab"].Value);
            }

            // The reader sends _ab=1, yet BarController.Index returns an EmptyResult, so the
            // cookie alone does not show the bar to this user.
            var reader = new FakeHttpContext("/", "reader", "_ab=1");
            using (new RequestScope(_database, reader))
            {
                Assert.NotNull(_database.CreateSlamCmsContext(reader).User);
                Assert.IsType<EmptyResult>(Create(new BarController(_database.CreateSlamCmsContext(reader)), reader, "admin").Index());
            }
        }

        [Fact]
        public void BarHtmlDescribesThePreviewModeAndTheShownContentItem()
        {
            // Both _ab and _pm are sent, so the model reports preview mode.
            var http = new FakeHttpContext("/", "admin", "_ab=1", "_pm=1");
            ContentItem item;
            JavascriptEmbeddedHtmlViewResult result;
            using (new RequestScope(_database, http))
            {
                var slamCmsContext = _database.CreateSlamCmsContext(http);
                // A known demo item. SetContentItem must run before IndexHtml so that the bar's
                // model describes this item.
                item = slamCmsContext.CreateQuery().FilterContentItemId("a0000000-0000-4000-8000-000000000002").GetFirstOrDefault();
                slamCmsContext.AdministrationBar.SetContentItem(item);

                // The result is taken inside the scope, while its model is checked after the scope
                // has been disposed.
                result = Assert.IsType<JavascriptEmbeddedHtmlViewResult>(Create(new BarController(slamCmsContext), http, "admin").IndexHtml());
            }

            var model = Assert.IsType<BarIndexViewModel>(result.Model);
            Assert.Equal("IndexHtml", result.ViewName);
            Assert.True(model.PreviewMode);
            Assert.Equal(item.ContentItemId, model.ContentItem.ContentItemId);
            Assert.Contains("to=editform", model.ContentItem.EditUrl);
            Assert.True(model.ContentItem.ShowExpirationBox);
            Assert.False(model.ContentItem.Expired);
        }

        [Fact]
        public void TogglePreviewModeSetsThenRemovesTheCookie()
        {
            var http = new FakeHttpContext("/", "admin", "_ab=1");
            using (new RequestScope(_database, http))
                Assert.IsType<RedirectToRefererResult>(Create(new BarController(_database.CreateSlamCmsContext(http)), http, "admin").TogglePreviewMode());
            // The first toggle has no _pm cookie to read, so it sets _pm=1.
            Assert.Equal("1", http.Response.Cookies["_pm"].Value);

            var again = new FakeHttpContext("/", "admin", "_ab=1", "_pm=1");
            using (new RequestScope(_database, again))
                Create(new BarController(_database.CreateSlamCmsContext(again)), again, "admin").TogglePreviewMode();
            // Removal shows as an Expires in the past: the second toggle, sent with _pm=1, answers
            // an expired _pm cookie.
            Assert.True(again.Response.Cookies["_pm"].Expires < DateTime.Now);

            var close = new FakeHttpContext("/", "admin", "_ab=1", "_pm=1");
            using (new RequestScope(_database, close))
                Create(new BarController(_database.CreateSlamCmsContext(close)), close, "admin").Close();
            // Close writes _ab as "0" rather than expiring it.
            Assert.Equal("0", close.Response.Cookies["_ab"].Value);
        }

        // Cache administration

        [Fact]
        public void InvalidateTagsMarksTheTagEntriesDirtyAndAnswersJson()
        {
            var http = new FakeHttpContext("/", "admin");
            // The request asks for JSON, and Invalidate then returns a JsonResult.
            http.FakeRequest.Accept = new[] { "application/json" };
            using (new RequestScope(_database, http))
            {
            var controller = Create(new CacheController(_database.CreateSlamCmsContext(http)), http, "admin");
            var cache = new HttpRuntimeCacheManager();
            // Entries live in the process-wide runtime cache across tests. The tag entry must
            // start clean for the change below to show.
            Assert.False(cache.GetCacheEntryMetadata("SLAMCMS_Tag").IsDirty);

            Assert.IsType<JsonResult>(controller.Invalidate("tags"));

            Assert.True(cache.GetCacheEntryMetadata("SLAMCMS_Tag").IsDirty);
            // "tags" dirties both the Tag and the TagTree entries, while the User entry stays
            // clean.
            Assert.True(cache.GetCacheEntryMetadata("SLAMCMS_TagTree").IsDirty);
            Assert.False(cache.GetCacheEntryMetadata("SLAMCMS_User").IsDirty);
            // Creating a new data context reloads the dirty entries, so the Tag entry is clean
            // again.
            _database.CreateDataContext();
            Assert.False(cache.GetCacheEntryMetadata("SLAMCMS_Tag").IsDirty);
            }
        }

        [Fact]
        public void InvalidateAllQueriesStopsServingCachedResults()
        {
            var http = new FakeHttpContext("/", "admin");
            using (new RequestScope(_database, http))
            {
            var slamCmsContext = _database.CreateSlamCmsContext(http);
            // One query is run so that SLAMCMS_Query entries exist in the cache.
            slamCmsContext.Data.CreateQuery().Get().ToList();
            var cache = new HttpRuntimeCacheManager();
            // Only query keys are collected, leaving out those ending in "_m".
            var keys = cache.Keys.Where(k => k.StartsWith("SLAMCMS_Query") && !k.EndsWith("_m")).ToList();
            Assert.NotEmpty(keys);

            var result = Create(new CacheController(slamCmsContext), http, "admin").InvalidateAllQueries();

            Assert.IsType<RedirectToRefererResult>(result);
            // After InvalidateAllQueries, every collected key reads back as null.
            Assert.All(keys, k => Assert.Null(cache.Get<object>(k, false)));
            }
        }

        [Fact]
        public void InvalidateWithoutNameOnlyRedirects()
        {
            // An anonymous request with no Referrer. Executing the result of Invalidate(null)
            // leaves "/" as the redirect location.
            var http = new FakeHttpContext("/");
            using (new RequestScope(_database, http))
            {
                var controller = Create(new CacheController(_database.CreateSlamCmsContext(http)), http, "admin");
                controller.Invalidate(null).ExecuteResult(controller.ControllerContext);
            }

            Assert.Equal("/", http.Response.RedirectLocation);
        }

        // Login target: forms sign-in with the configured credentials. Signing in with the
        // Web.config credentials needs the web host's configuration (checked on the running
        // demo); here, the refusals.

        [Fact]
        public void LoginRefusesAWrongOrMissingPasswordWithoutACookie()
        {
            // Sets the app virtual path and a real HttpContext.Current, for code that reads them
            // outside a web host. The finally block restores both, so later tests see the previous
            // values.
            var previousPath = AppDomain.CurrentDomain.GetData(".appVPath");
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            try
            {
                // A wrong password and an empty one must fail the same way: invalid model state,
                // the return URL passed back to the view, and no cookie written.
                foreach (var password in new[] { "wrong", "" })
                {
                    var http = new FakeHttpContext("/");
                    // A null area leaves out the area data token.
                    var controller = Create(new MembershipController(), http, null);
                    var view = Assert.IsType<ViewResult>(controller.Login("admin", password, "http://localhost/_admin/UrlHandler"));
                    Assert.False(controller.ModelState.IsValid);
                    Assert.Equal("http://localhost/_admin/UrlHandler", view.ViewData["ReturnUrl"]);
                    Assert.Empty(http.Response.Cookies.AllKeys);
                }
            }
            finally
            {
                HttpContext.Current = null;
                AppDomain.CurrentDomain.SetData(".appVPath", previousPath);
            }
        }

        // Debug area

        [Fact]
        public void CacheReportSeparatesQueryResultsFromOtherEntries()
        {
            var http = new FakeHttpContext("/", "admin");
            using (new RequestScope(_database, http))
                _database.CreateSlamCmsContext(http).Data.CreateQuery().Get().ToList();
            // A runtime cache entry the library did not make. The report should list it under
            // Other with the type name "Object".
            HttpRuntime.Cache.Insert("admin-tests-plain", new object());

            // The reports controller takes its cache manager lazily, so a new manager is built
            // only when the report reads it.
            var controller = Create(new ReportsController(new Lazy<HttpRuntimeCacheManager>(() => new HttpRuntimeCacheManager())), http, "debug");
            controller.Cache();

            var model = Assert.IsType<ReportsCacheViewModel>(controller.ViewData.Model);
            var query = model.SlamCmsQueryResults.First(e => e.ContentType == "ContentItem");
            // The ContentItem query result counts at least one item, from the query run above.
            Assert.True(query.Items > 0);
            Assert.Contains(model.SlamCms, e => e.Key == "SLAMCMS_User" && e.Data != null);
            Assert.Contains(model.Other, e => e.Key == "admin-tests-plain" && e.Type == "Object");
            // Keys ending in "_m" are not listed among the SlamCms entries.
            Assert.DoesNotContain(model.SlamCms, e => e.Key.EndsWith("_m"));
        }

        [Fact]
        public void ProfilerToggleAndTabsOfTheDebugArea()
        {
            var http = new FakeHttpContext("/");
            // With no _pf cookie, Profiler sets _pf=1. The next request, sent with _pf=1, gets the
            // cookie expired.
            Create(new DebugDashboardController(), http, "debug").Profiler();
            Assert.Equal("1", http.Response.Cookies["_pf"].Value);

            var enabled = new FakeHttpContext("/", null, "_pf=1");
            Create(new DebugDashboardController(), enabled, "debug").Profiler();
            Assert.True(enabled.Response.Cookies["_pf"].Expires < DateTime.Now);

            PartialViewResult tabs;
            using (new RequestScope(_database, enabled))
                tabs = Assert.IsType<PartialViewResult>(Create(new DebugLayoutController(), enabled, "debug").Tabs("reports"));
            var model = Assert.IsType<LayoutSideBarViewModel>(tabs.Model);
            Assert.Equal("Tabs", tabs.ViewName);
            // Tabs("reports") marks exactly one tab as selected. For this request, sent with
            // _pf=1, the settings tab offers "Disable Profiler".
            Assert.Equal("reports", model.Tabs.Single(t => t.IsSelected).Id);
            Assert.Contains(model.Tabs.Single(t => t.Id == "settings").MenuItems, m => m.Text == "Disable Profiler");
        }

        // Static resources

        [Fact]
        public void StaticResourceHasAnETagAndARepeatGets304()
        {
            var http = new FakeHttpContext("/");
            var controller = Create(new StaticController(), http, "default");
            controller.Index("admin-bar.css").ExecuteResult(controller.ControllerContext);

            // The first response's ETag is sent back as If-None-Match. The repeat must get 304
            // with nothing written to the body.
            var etag = http.Response.Headers["ETag"];
            Assert.Equal(200, http.Response.StatusCode);
            Assert.Equal("text/css", http.Response.ContentType);
            Assert.Contains("#adminBar", http.FakeResponse.Text);

            var repeat = new FakeHttpContext("/");
            repeat.Request.Headers["If-None-Match"] = etag;
            var again = Create(new StaticController(), repeat, "default");
            again.Index("admin-bar.css").ExecuteResult(again.ControllerContext);
            Assert.Equal(304, repeat.Response.StatusCode);
            Assert.Equal(0, repeat.Response.OutputStream.Length);
        }

        [Fact]
        public void EveryResourceNamedByTheViewsIsEmbeddedAndOthersAre404()
        {
            // Each listed name must map to an embedded resource. Index is called with no
            // controller context, so finding a resource needs no request.
            var names = new[] { "admin-bar.css", "bootstrap-w-font-awesome.css", "jquery.pageslide.css", "style.css", "bootstrap.min.js", "jquery.pageslide.min.js",
                "madmin.js", "application.js", "slamcmslogo.jpg", "draft.jpg", "preview-on.jpg", "preview-off.jpg", "edit-on.jpg", "edit-off.jpg", "arrowbutton.jpg",
                "xbox.jpg", "not-available.gif" };
            foreach (var name in names)
                Assert.True(new StaticController().Index(name) is EmbeddedResourceFileResult, name);

            Assert.Equal(404, Assert.Throws<HttpException>(() => new StaticController().Index("missing.css")).GetHttpCode());
            // A name climbing out with "../" is refused with 404, the same as an unknown name.
            Assert.Equal(404, Assert.Throws<HttpException>(() => new StaticController().Index("../SlamCms.dll")).GetHttpCode());
        }

        // URL manager

        [Fact]
        public void UrlHandlersAreAddedEditedAndDeleted()
        {
            var http = new FakeHttpContext("/", "admin");
            using (new RequestScope(_database, http))
            {
            // The repository has its own connection from configuration. The rows it writes use the
            // "/admin-tests-old" URL and are deleted at the end.
            var repository = new UrlHandlerRepository(new DefaultDbConnectionResolver(SlamCmsConfiguration.Instance).GetConnection());
            var controller = Create(new UrlHandlerController(repository, _database.CreateSlamCmsContext(http)), http, "admin");

            // Unlike the next add, this one has no RedirectUrl. It fails validation and returns
            // the Edit view.
            var invalid = Assert.IsType<ViewResult>(controller.Add(new UrlHandler { Url = "/old", StatusCode = 301 }));
            Assert.Equal("Edit", invalid.ViewName);
            Assert.False(controller.ModelState.IsValid);

            // A fresh controller, so the errors left in ModelState by the failed add do not carry
            // over.
            controller = Create(new UrlHandlerController(repository, _database.CreateSlamCmsContext(http)), http, "admin");
            Assert.IsType<RedirectToRouteResult>(controller.Add(new UrlHandler { Url = "/admin-tests-old", StatusCode = 301, RedirectUrl = "/new" }));
            var added = repository.GetAll().Single(h => h.Url == "/admin-tests-old");
            // For the admin request, the row records user 1 as its creator.
            Assert.Equal(1, added.CreatedByUserId);

            controller.Edit(added.UrlHandlerId, new UrlHandler { Url = "/admin-tests-old", StatusCode = 410 });
            var edited = repository.GetAll().Single(h => h.Url == "/admin-tests-old");
            Assert.Equal(410, edited.StatusCode);
            // After the edit the old id is no longer found, so Edit stores the handler under a new
            // id.
            Assert.Null(repository.Get(added.UrlHandlerId));

            controller.Delete(edited.UrlHandlerId);
            Assert.DoesNotContain(repository.GetAll(), h => h.Url == "/admin-tests-old");
            // Editing a deleted id answers HttpNotFoundResult.
            Assert.IsType<HttpNotFoundResult>(controller.Edit(edited.UrlHandlerId));
            }
        }

        // Helpers

        [Fact]
        public void VersionAnswersTheAssemblyVersionsVersionCheckReads()
        {
            var http = new FakeHttpContext("/_admin/version");
            var result = Assert.IsType<JsonResult>(Create(new VersionController(), http, "admin").Index());
            // Data is read by reflection, one property at a time, because the JSON payload is an
            // anonymous object.
            Func<object, string, object> get = (o, name) => o.GetType().GetProperty(name).GetValue(o);
            // SlamCmsCore reports the version of the assembly that holds VersionController.
            Assert.Equal(typeof(VersionController).Assembly.GetName().Version.ToString(), get(get(result.Data, "SlamCmsCore"), "AssemblyVersion"));
            Assert.NotNull(get(get(result.Data, "SlamCms"), "AssemblyVersion"));
        }

        /// <summary>
        /// Gives a controller just enough MVC context to run outside a pipeline. The controller
        /// name is the type name without "Controller" (BarController gives "Bar"), and the action
        /// is always Index. The area token is set only when an area is given, and the UrlHelper
        /// works over an empty route collection.
        /// </summary>
        private static T Create<T>(T controller, HttpContextBase http, string area) where T : Controller
        {
            var routeData = new RouteData();
            routeData.Values["controller"] = typeof(T).Name.Replace("Controller", "");
            routeData.Values["action"] = "Index";
            if (area != null)
                routeData.DataTokens["area"] = area;
            controller.ControllerContext = new ControllerContext(http, routeData, controller);
            controller.Url = new UrlHelper(new RequestContext(http, routeData), new RouteCollection());
            return controller;
        }
    }
}
