using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Autofac;
using Autofac.Core.Lifetime;
using Autofac.Integration.Mvc;
using SlamCms.Common;
using SlamCmsDemo.Web.Core.Bootstrappers;

namespace SlamCms.Tests
{
    /// <summary>
    /// One request to the demo site without a web server: the URL is routed through the demo's
    /// own routes (B01MvcAndRouting, in a fresh RouteCollection), the controller comes from the
    /// core bootstrapper's registrations in a request scope, and the action runs through MVC's
    /// action invoker (model binders, action selection); the result is kept, not executed.
    /// The MVC and SlamCms resolvers point at the request scope until Dispose.
    /// </summary>
    public sealed class PageRequest : IDisposable
    {
        private static RouteCollection _routes;
        private readonly ILifetimeScope _scope;
        private readonly System.Web.Mvc.IDependencyResolver _previousMvcResolver;
        private readonly Services.IDependencyResolver _previousSlamCmsResolver;

        public PageRequest(DemoDatabase database, string url)
        {
            HttpContext = new TestHttpContext(url);
            RouteData = Routes.GetRouteData(HttpContext);
            if (RouteData == null)
                throw new InvalidOperationException("No route matches " + url);
            RequestContext = new RequestContext(HttpContext, RouteData);
            HttpContext.TestRequest.RequestContext = RequestContext;
            Url = new UrlHelper(RequestContext, Routes);

            _scope = database.Container.BeginLifetimeScope(MatchingScopeLifetimeTags.RequestLifetimeScopeTag, b =>
            {
                b.RegisterInstance(HttpContext).As<HttpContextBase>();
                b.RegisterInstance(RequestContext);
                b.RegisterInstance(Url);
                // The core registration reads FormsAuthentication.CookieDomain, which Mono cannot
                // read outside a web host; the cookie domain is the only difference.
                b.RegisterInstance(new Web.CookieManager(HttpContext, null)).As<Web.ICookieManager>();
                // As the core bootstrapper does; the fixture's container was built before the
                // site's assembly was loaded, so its scan did not see these controllers.
                b.RegisterControllers(typeof(SlamCmsDemo.Web.Controllers.HomeController).Assembly);
            });

            _previousMvcResolver = DependencyResolver.Current;
            _previousSlamCmsResolver = SlamCmsConfiguration.Instance.DependencyResolver;
            var resolver = new ScopeResolver(_scope);
            DependencyResolver.SetResolver(resolver);
            SlamCmsConfiguration.Instance.DependencyResolver = resolver;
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

        public TestHttpContext HttpContext { get; private set; }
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

            var invoker = new KeepingActionInvoker();
            if (!invoker.InvokeAction(Controller.ControllerContext, RouteData.GetRequiredString("action")))
                throw new InvalidOperationException("No action " + RouteData.GetRequiredString("action"));
            return invoker.Result;
        }

        public void Dispose()
        {
            DependencyResolver.SetResolver(_previousMvcResolver);
            SlamCmsConfiguration.Instance.DependencyResolver = _previousSlamCmsResolver;
            _scope.Dispose();
        }

        private class KeepingActionInvoker : ControllerActionInvoker
        {
            public ActionResult Result { get; private set; }

            protected override void InvokeActionResult(ControllerContext controllerContext, ActionResult actionResult)
            {
                Result = actionResult;
            }
        }

        private class ScopeResolver : AutofacDependencyResolver, Services.IDependencyResolver
        {
            public ScopeResolver(ILifetimeScope scope)
                : base(scope)
            {
            }
        }
    }

    public class TestHttpContext : HttpContextBase
    {
        private readonly Hashtable _items = new Hashtable();

        public TestHttpContext(string url)
        {
            TestRequest = new TestHttpRequest(url);
            TestResponse = new TestHttpResponse();
            User = new GenericPrincipal(new GenericIdentity(string.Empty), new string[0]);
        }

        public TestHttpRequest TestRequest { get; private set; }
        public TestHttpResponse TestResponse { get; private set; }
        public override HttpRequestBase Request { get { return TestRequest; } }
        public override HttpResponseBase Response { get { return TestResponse; } }
        public override IDictionary Items { get { return _items; } }
        public override IPrincipal User { get; set; }
        public override System.Web.Caching.Cache Cache { get { return HttpRuntime.Cache; } }

        public override object GetService(Type serviceType)
        {
            return null;
        }
    }

    public class TestHttpRequest : HttpRequestBase
    {
        private readonly string _path;
        private readonly string _query;
        private readonly NameValueCollection _queryString;
        private readonly NameValueCollection _empty = new NameValueCollection();
        private readonly HttpCookieCollection _cookies = new HttpCookieCollection();

        /// <param name="url">An application-relative URL such as ~/KnowledgeCenter/a?page=2.</param>
        public TestHttpRequest(string url)
        {
            var parts = url.Split(new[] { '?' }, 2);
            _path = parts[0];
            _query = parts.Length > 1 ? parts[1] : string.Empty;
            _queryString = HttpUtility.ParseQueryString(_query);
        }

        public override string AppRelativeCurrentExecutionFilePath { get { return _path; } }
        public override string PathInfo { get { return string.Empty; } }
        public override string ApplicationPath { get { return "/"; } }
        public override string Path { get { return _path.Substring(1); } }
        public override string FilePath { get { return Path; } }
        public override string CurrentExecutionFilePath { get { return Path; } }
        public override string RawUrl { get { return Path + (_query.Length > 0 ? "?" + _query : string.Empty); } }
        public override Uri Url { get { return new Uri("http://127.0.0.1:18080" + RawUrl); } }
        public override Uri UrlReferrer { get { return null; } }
        public override string HttpMethod { get { return "GET"; } }
        public override string RequestType { get { return "GET"; } set { } }
        public override NameValueCollection QueryString { get { return _queryString; } }
        public override NameValueCollection Form { get { return _empty; } }
        public override NameValueCollection Headers { get { return _empty; } }
        public override NameValueCollection ServerVariables { get { return _empty; } }
        public override NameValueCollection Params { get { return _queryString; } }
        public override HttpCookieCollection Cookies { get { return _cookies; } }
        public override HttpFileCollectionBase Files { get { return new NoFiles(); } }
        public override bool IsAuthenticated { get { return false; } }
        public override bool IsLocal { get { return true; } }
        public override bool IsSecureConnection { get { return false; } }
        public override string UserHostAddress { get { return "127.0.0.1"; } }
        public override string UserAgent { get { return "SlamCms.Tests"; } }
        public override string ContentType { get { return string.Empty; } set { } }
        public override string[] AcceptTypes { get { return new[] { "text/html" }; } }
        public override RequestContext RequestContext { get; set; }

        public override string this[string key] { get { return _queryString[key]; } }

        public override void ValidateInput()
        {
        }

        private class NoFiles : HttpFileCollectionBase
        {
            public override int Count { get { return 0; } }
            public override string[] AllKeys { get { return new string[0]; } }
        }
    }

    public class TestHttpResponse : HttpResponseBase
    {
        private readonly StringWriter _output = new StringWriter();
        private readonly HttpCookieCollection _cookies = new HttpCookieCollection();
        private readonly NameValueCollection _headers = new NameValueCollection();

        public TestHttpResponse()
        {
            StatusCode = 200;
            ContentEncoding = Encoding.UTF8;
        }

        public string Text { get { return _output.ToString(); } }
        public override TextWriter Output { get { return _output; } set { } }
        public override NameValueCollection Headers { get { return _headers; } }
        public override HttpCookieCollection Cookies { get { return _cookies; } }
        public override string ContentType { get; set; }
        public override Encoding ContentEncoding { get; set; }
        public override string Charset { get; set; }
        public override int StatusCode { get; set; }
        public override string RedirectLocation { get; set; }

        public override void Write(string s)
        {
            _output.Write(s);
        }

        public override void AddHeader(string name, string value)
        {
            _headers.Add(name, value);
        }

        public override void AppendHeader(string name, string value)
        {
            _headers.Add(name, value);
        }

        public override void AppendCookie(HttpCookie cookie)
        {
            _cookies.Add(cookie);
        }

        public override void SetCookie(HttpCookie cookie)
        {
            _cookies.Set(cookie);
        }

        public override string ApplyAppPathModifier(string virtualPath)
        {
            return virtualPath;
        }
    }
}
