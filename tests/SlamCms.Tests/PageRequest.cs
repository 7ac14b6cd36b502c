using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;
using System.Web.Routing;
using Autofac;
using Autofac.Integration.Mvc;
using SlamCmsDemo.Web.Core.Bootstrappers;

namespace SlamCms.Tests
{
    /// <summary>
    /// One request to the demo site without a web server: the URL is routed through the demo's
    /// own routes (B01MvcAndRouting, in a fresh RouteCollection), the controller comes from the
    /// core bootstrapper's registrations in a request scope, and the action runs through MVC's
    /// action invoker (model binders, action selection); the result is kept, not executed.
    /// The MVC and SlamCms resolvers point at the request scope (RequestScope) until Dispose.
    /// </summary>
    public sealed class PageRequest : IDisposable
    {
        private static RouteCollection _routes;
        private readonly RequestScope _scope;

        public PageRequest(DemoDatabase database, string url)
        {
            HttpContext = new FakeHttpContext(url);
            RouteData = Routes.GetRouteData(HttpContext);
            if (RouteData == null)
                throw new InvalidOperationException("No route matches " + url);
            RequestContext = new RequestContext(HttpContext, RouteData);
            HttpContext.FakeRequest.RequestContext = RequestContext;
            Url = new UrlHelper(RequestContext, Routes);

            _scope = new RequestScope(database, HttpContext, b =>
            {
                b.RegisterInstance(RequestContext);
                b.RegisterInstance(Url);
                // As the core bootstrapper does; the fixture's container was built before the
                // site's assembly was loaded, so its scan did not see these controllers.
                b.RegisterControllers(typeof(SlamCmsDemo.Web.Controllers.HomeController).Assembly);
            });
        }

        /// <summary>
        /// The demo's routes, as B01MvcAndRouting maps them.
        /// </summary>
        public static RouteCollection Routes
        {
            get
            {
                if (_routes == null)
                {
                    var routes = new RouteCollection();
                    typeof(B01MvcAndRouting).GetMethod("RegisterRoutes", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(new B01MvcAndRouting(), new object[] { routes });
                    _routes = routes;
                }
                return _routes;
            }
        }

        public FakeHttpContext HttpContext { get; private set; }
        public RouteData RouteData { get; private set; }
        public RequestContext RequestContext { get; private set; }
        public UrlHelper Url { get; private set; }
        public Controller Controller { get; private set; }

        public T Resolve<T>()
        {
            return _scope.Resolve<T>();
        }

        /// <summary>
        /// Runs the routed controller's action and returns its result.
        /// </summary>
        public ActionResult Run()
        {
            var controllerName = RouteData.GetRequiredString("controller") + "Controller";
            var controllerType = typeof(SlamCmsDemo.Web.Controllers.HomeController).Assembly.GetTypes()
                .Single(t => typeof(Controller).IsAssignableFrom(t) && string.Equals(t.Name, controllerName, StringComparison.OrdinalIgnoreCase));

            Controller = (Controller)_scope.Resolve(controllerType);
            Controller.ControllerContext = new ControllerContext(RequestContext, Controller);
            Controller.Url = Url;
            // The route and query string values, as MVC's value provider factories give them for
            // a GET request (its form and query string factories need HttpContext.Current).
            Controller.ValueProvider = new ValueProviderCollection
            {
                new RouteDataValueProvider(Controller.ControllerContext),
                new NameValueCollectionValueProvider(HttpContext.Request.QueryString, CultureInfo.InvariantCulture)
            };

            var invoker = new ResultKeepingActionInvoker();
            if (!invoker.InvokeAction(Controller.ControllerContext, RouteData.GetRequiredString("action")))
                throw new InvalidOperationException("No action " + RouteData.GetRequiredString("action"));
            return invoker.Result;
        }

        public void Dispose()
        {
            _scope.Dispose();
        }
    }
}
