/*
 * Exercises the library's MVC filters without a web host. HandleException is tested on a throwing
 * controller run through ResultKeepingActionInvoker, HttpsAttribute through a hand-built
 * AuthorizationContext, and CacheInvalidatorFilterAttribute through an ActionExecutingContext
 * after flags are written into the Cache table. The invoker keeps the result the filter chose, so
 * a test can check the view name, the model and the status left on the FakeHttpContext response.
 * The settings a test changes are set for each case; HttpsEnabled is put back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using System.Web.Routing;
using Dapper;
using SlamCms.Caching;
using SlamCms.Collections;
using SlamCms.Web;
using SlamCms.Web.Mvc;
using Xunit;

namespace SlamCms.Tests
{
    [Collection("Database")]
    public class ErrorHandlingTests
    {
        private readonly DemoDatabase _database;

        public ErrorHandlingTests(DemoDatabase database)
        {
            _database = database;
        }

        /// <summary>
        /// Three actions, each throwing one kind of exception under HandleException.
        /// </summary>
        public class ThrowingController : Controller
        {
            [HandleException]
            public ActionResult Crash() { throw new InvalidOperationException("disk on fire"); }

            [HandleException]
            public ActionResult Refuse() { throw new ApplicationException("You may not do that."); }

            [HandleException]
            public ActionResult Missing() { throw new HttpException(404, "no such page"); }
        }

        /// <summary>
        /// The Crash descriptor is used only to fill the filter contexts built by Redirect and
        /// Execute. Those helpers call one filter method each and never run the action.
        /// </summary>
        private static readonly ActionDescriptor CrashAction =
            new ReflectedActionDescriptor(typeof(ThrowingController).GetMethod("Crash"), "Crash", new ReflectedControllerDescriptor(typeof(ThrowingController)));

        /// <summary>
        /// InvokeAction runs action selection, the filters and the action. The invoker stores the
        /// final result instead of executing it, so any exception a filter does not handle
        /// propagates to the caller.
        /// </summary>
        private static ActionResult Invoke(string action, FakeHttpContext context)
        {
            var controller = new ThrowingController();
            controller.ControllerContext = new ControllerContext(context, new RouteData(), controller);
            var invoker = new ResultKeepingActionInvoker();
            invoker.InvokeAction(controller.ControllerContext, action);
            return invoker.Result;
        }

        [Fact]
        public void AFailingActionRendersTheErrorViewWithStatus500()
        {
            // The demo's Web.config sets ShowErrorDetails; the test host has no such file.
            foreach (var showDetails in new[] { true, false })
            {
                // The setting is changed on each pass, so both values are tested in one run.
                WebConfigurationManager.AppSettings.Set("ShowErrorDetails", showDetails.ToString());
                var context = new FakeHttpContext("/crash");
                var view = Assert.IsType<ViewResult>(Invoke("Crash", context));

                Assert.Equal("Error", view.ViewName);
                var model = Assert.IsType<ErrorViewModel>(view.ViewData.Model);
                Assert.Equal(showDetails, model.ShowTechnicalDetails);
                Assert.Contains("disk on fire", model.TechnicalDetails);
                // Whether details are shown or not, the response status becomes 500.
                Assert.Equal(500, context.Response.StatusCode);
            }
        }

        [Fact]
        public void AnApplicationExceptionIsAMessageForTheUser()
        {
            var context = new FakeHttpContext("/refuse");
            // A status set before the failure; the message is an ordinary page.
            context.Response.StatusCode = 403;
            var view = Assert.IsType<ViewResult>(Invoke("Refuse", context));
            Assert.Equal("Message", view.ViewName);
            Assert.Equal("You may not do that.", ((MessageViewModel)view.ViewData.Model).Description.ToString());
            Assert.Equal(200, context.Response.StatusCode);

            var ajax = new FakeHttpContext("/refuse");
            ajax.FakeRequest.Headers["X-Requested-With"] = "XMLHttpRequest";
            // The same exception on an AJAX request (the X-Requested-With header) answers JSON
            // instead of a view.
            Assert.IsType<NewtonJsonResult>(Invoke("Refuse", ajax));
        }

        [Fact]
        public void NotFoundAndDisabledCustomErrorsAreLeftToAspNet()
        {
            // An HttpException with 404 is rethrown, not turned into a view.
            Assert.Equal(404, Assert.Throws<HttpException>(() => Invoke("Missing", new FakeHttpContext("/missing"))).GetHttpCode());

            // With custom errors off, the original exception escapes the invoker.
            var detailed = new FakeHttpContext("/crash") { CustomErrors = false };
            Assert.Throws<InvalidOperationException>(() => Invoke("Crash", detailed));
        }

        [Fact]
        public void HttpsRedirectsGetRequestsToTheRequiredScheme()
        {
            var settings = SlamCms.Configuration.ConfigurationManager.Environment.Settings;
            var previous = settings["HttpsEnabled"];
            // Removing the setting lets HttpsBehavior alone decide. The setting is added back as
            // "false" below.
            settings.Remove("HttpsEnabled");
            try
            {
                // Worked case: a plain GET under Enabled is sent to https with the same host, path
                // and query. Disabled on a secure request goes the other way.
                Assert.Equal("https://demo.local/account?x=1", Redirect(HttpsBehavior.Enabled, false, "GET"));
                Assert.Equal("http://demo.local/account?x=1", Redirect(HttpsBehavior.Disabled, true, "GET"));
                Assert.Null(Redirect(HttpsBehavior.Enabled, true, "GET"));
                Assert.Null(Redirect(HttpsBehavior.Disabled, false, "GET"));
                // A POST is never redirected, whatever the scheme.
                Assert.Null(Redirect(HttpsBehavior.Enabled, false, "POST"));

                settings.Add("HttpsEnabled", "false");
                // HttpsEnabled "false" cancels the redirect that Enabled gave above.
                Assert.Null(Redirect(HttpsBehavior.Enabled, false, "GET"));
            }
            finally
            {
                settings.Remove("HttpsEnabled");
                if (previous != null)
                    settings.Add("HttpsEnabled", previous);
            }
        }

        /// <summary>
        /// Runs HttpsAttribute for one scheme and method, and returns the redirect URL or null when
        /// there is none.
        /// </summary>
        private static string Redirect(HttpsBehavior behavior, bool secure, string method)
        {
            var context = new FakeHttpContext("/account?x=1");
            context.FakeRequest.Secure = secure;
            context.FakeRequest.HttpMethodValue = method;
            var controller = new ThrowingController();
            var filterContext = new AuthorizationContext(new ControllerContext(context, new RouteData(), controller), CrashAction);
            new HttpsAttribute(behavior).OnAuthorization(filterContext);
            var result = filterContext.Result as RedirectResult;
            return result == null ? null : result.Url;
        }

        [Fact]
        public void AnInvalidationFlaggedInTheCacheTableReloadsThatPartOfTheCache()
        {
            // The database is rebuilt first because this test writes to Tag and Cache rows.
            DemoDatabase.Recreate();
            using (var scope = new RequestScope(_database, new FakeHttpContext("/")))
            {
                var slamCms = scope.Resolve<SlamCmsContext>();
                var database = slamCms.Data.Database;
                Assert.Equal("Technology", slamCms.Data.Tags.Find("101").DisplayName);
                database.ExecuteNonQuery("update Tag set DisplayName = 'Tech' where TagID = '101'");
                // Flags the tag part for invalidation, with a call time five seconds in the past.
                database.ExecuteNonQuery("update [Cache] set MustInvalidate = 1, LastInvalidationCalled = @date where Id = 'tag'", new { date = DateTime.Now.AddSeconds(-5) });

                // Admin requests do not check; the next site request does, once.
                Execute(scope, "admin");
                // After an admin-area request, a new data context still sees the old name.
                Assert.Equal("Technology", _database.CreateDataContext().Tags.Find("101").DisplayName);
                Execute(scope, null);

                // After a site request the tags are reloaded, the User entry stays cached, and the
                // flags of both Cache rows are cleared.
                Assert.Equal("Tech", _database.CreateDataContext().Tags.Find("101").DisplayName);
                Assert.True(scope.Resolve<ICacheManager>().Contains("SLAMCMS_User", false));
                Assert.Equal(new[] { false, false }, scope.Resolve<IDbConnection>().Query<bool>("select MustInvalidate from [Cache] order by Id").ToArray());
                // Marks the tags dirty so that the next data context reloads them, instead of
                // keeping this test's renamed tag in the cache.
                slamCms.Data.Cache.InvalidateTags();
            }
        }

        [Fact]
        public void CacheKeysCanBeEnumeratedWhileEntriesAreAdded()
        {
            // InvalidateKeys walks the keys while other requests save entries.
            var dictionary = new SafeDictionary<string, int>();
            dictionary["SLAMCMS_Query1"] = 1;
            // Adding entries while enumerating does not throw. The loop sees only the one key
            // present when it started, so there are two keys afterwards, not more.
            foreach (var key in dictionary.Keys)
                dictionary[key + "_copy"] = 2;
            Assert.Equal(2, dictionary.Keys.Count());
        }

        /// <summary>
        /// A null area stands for a site request and "admin" for an admin one. Only
        /// OnActionExecuting runs.
        /// </summary>
        private static void Execute(RequestScope scope, string area)
        {
            var controller = new ThrowingController();
            var routeData = new RouteData();
            routeData.Values["area"] = area;
            var context = new ActionExecutingContext(new ControllerContext(new FakeHttpContext("/"), routeData, controller), CrashAction, new Dictionary<string, object>());
            new CacheInvalidatorFilterAttribute().OnActionExecuting(context);
        }
    }
}
