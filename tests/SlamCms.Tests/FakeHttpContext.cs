/*
 * Stands in for the ASP.NET request pipeline in tests. FakeHttpContext joins a FakeHttpRequest
 * parsed from a path-and-query string with a FakeHttpResponse that records status, headers,
 * cookies and body in memory, plus a MapPath rooted at a folder. RequestScope opens a per-request
 * Autofac lifetime scope on the DemoDatabase container and installs itself as both MVC's and the
 * library's dependency resolver. Disposing it restores the resolvers found when it was created, so
 * nested scopes must be disposed in reverse order. ResultKeepingActionInvoker lets MVC run an
 * action with its filters but records the result instead of executing it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Autofac;
using Autofac.Core.Lifetime;
using Autofac.Integration.Mvc;
using SlamCms.Common;
using SlamCms.Web;

namespace SlamCms.Tests
{
    /// <summary>
    /// A request to http://demo.local as the library's filters, controllers and services read it:
    /// URL and query string, cookies, headers, user; a response that keeps what is written to it;
    /// Server.MapPath over ApplicationFolder. The request context carries an empty RouteData
    /// until a router (PageRequest) sets its own.
    /// </summary>
    public class FakeHttpContext : HttpContextBase
    {
        private readonly FakeHttpRequest _request;
        private readonly FakeHttpResponse _response = new FakeHttpResponse();
        /// <summary>
        /// Items belong to this context only and start empty for each request.
        /// </summary>
        private readonly Hashtable _items = new Hashtable();

        /// <param name="url">The path and query: "/account?x=1", or application-relative "~/Calendar".</param>
        /// <param name="userName">The signed-in user; anonymous when null.</param>
        /// <param name="cookies">Request cookies as "name=value".</param>
        public FakeHttpContext(string url, string userName = null, params string[] cookies)
        {
            _request = new FakeHttpRequest(url);
            foreach (var cookie in cookies)
                _request.Cookies.Add(new HttpCookie(cookie.Split('=')[0], cookie.Split('=')[1]));
            // A null user becomes an identity with an empty name, which GenericIdentity reports as
            // not authenticated.
            User = new GenericPrincipal(new GenericIdentity(userName ?? string.Empty), new string[0]);
            // Custom errors are on by default; ErrorHandlingTests turns them off to see the raw
            // exception.
            CustomErrors = true;
            ApplicationFolder = AppDomain.CurrentDomain.BaseDirectory;
            // The request context refers back to this context and starts with empty route data.
            _request.RequestContext = new RequestContext(this, new RouteData());
        }

        public FakeHttpRequest FakeRequest { get { return _request; } }
        public FakeHttpResponse FakeResponse { get { return _response; } }
        public bool CustomErrors { get; set; }

        /// <summary>
        /// The physical folder "~/" maps to.
        /// </summary>
        public string ApplicationFolder { get; set; }

        public override HttpRequestBase Request { get { return _request; } }
        public override HttpResponseBase Response { get { return _response; } }
        /// <summary>
        /// A new utility is made on each access and reads ApplicationFolder at that moment, so
        /// changing the folder takes effect at once.
        /// </summary>
        public override HttpServerUtilityBase Server { get { return new FakeServerUtility(ApplicationFolder); } }
        public override IDictionary Items { get { return _items; } }
        public override IPrincipal User { get; set; }
        public override bool IsCustomErrorEnabled { get { return CustomErrors; } }
        public override System.Web.Caching.Cache Cache { get { return HttpRuntime.Cache; } }

        public override object GetService(Type serviceType)
        {
            // Every service lookup answers null.
            return null;
        }

        private class FakeServerUtility : HttpServerUtilityBase
        {
            private readonly string _root;

            public FakeServerUtility(string root)
            {
                _root = root;
            }

            public override string MapPath(string path)
            {
                // "~/Content/a.css" loses its leading "~" and "/" and becomes root\Content\a.css.
                // Without the trim, the path would be rooted and Path.Combine would return it as
                // it is.
                return Path.Combine(_root, path.TrimStart('~', '/'));
            }
        }
    }

    public class FakeHttpRequest : HttpRequestBase
    {
        private readonly string _path;
        private readonly string _query;
        private readonly NameValueCollection _queryString;
        private readonly NameValueCollection _form = new NameValueCollection();
        private readonly NameValueCollection _serverVariables = new NameValueCollection();
        private readonly HttpCookieCollection _cookies = new HttpCookieCollection();
        private readonly NameValueCollection _headers = new NameValueCollection();

        /// <param name="url">The path and query, with or without a leading "~".</param>
        public FakeHttpRequest(string url)
        {
            // The split is at the first '?' only: "~/Calendar?a=b?c" gives the path "/Calendar"
            // and the query "a=b?c".
            var parts = url.TrimStart('~').Split(new[] { '?' }, 2);
            // A path without a leading slash gets one, so "account" becomes "/account".
            _path = parts[0].StartsWith("/") ? parts[0] : "/" + parts[0];
            _query = parts.Length > 1 ? parts[1] : string.Empty;
            // ParseQueryString URL-decodes the names and values.
            _queryString = HttpUtility.ParseQueryString(_query);
            HttpMethodValue = "GET";
            Agent = "SlamCms.Tests";
            Accept = new[] { "text/html" };
        }

        public string HttpMethodValue { get; set; }
        public bool Secure { get; set; }
        public Uri Referrer { get; set; }
        public string Agent { get; set; }
        public string[] Accept { get; set; }

        public override string AppRelativeCurrentExecutionFilePath { get { return "~" + _path; } }
        public override string PathInfo { get { return string.Empty; } }
        public override string ApplicationPath { get { return "/"; } }
        public override string Path { get { return _path; } }
        public override string FilePath { get { return _path; } }
        public override string CurrentExecutionFilePath { get { return _path; } }
        public override string RawUrl { get { return _path + (_query.Length > 0 ? "?" + _query : string.Empty); } }
        /// <summary>
        /// The host is always demo.local, and the scheme follows Secure.
        /// </summary>
        public override Uri Url { get { return new Uri((Secure ? "https" : "http") + "://demo.local" + RawUrl); } }
        public override Uri UrlReferrer { get { return Referrer; } }
        public override string HttpMethod { get { return HttpMethodValue; } }
        /// <summary>
        /// Setting RequestType changes HttpMethod too, since both share one value.
        /// </summary>
        public override string RequestType { get { return HttpMethodValue; } set { HttpMethodValue = value; } }
        public override bool IsSecureConnection { get { return Secure; } }
        /// <summary>
        /// Never authenticated, whatever User holds.
        /// </summary>
        public override bool IsAuthenticated { get { return false; } }
        public override bool IsLocal { get { return true; } }
        public override string UserHostAddress { get { return "127.0.0.1"; } }
        public override string UserAgent { get { return Agent; } }
        public override string ContentType { get { return string.Empty; } set { } }
        public override string[] AcceptTypes { get { return Accept; } }
        public override NameValueCollection QueryString { get { return _queryString; } }
        public override NameValueCollection Form { get { return _form; } }
        public override NameValueCollection Headers { get { return _headers; } }
        public override NameValueCollection ServerVariables { get { return _serverVariables; } }
        public override HttpCookieCollection Cookies { get { return _cookies; } }
        public override HttpFileCollectionBase Files { get { return new NoFiles(); } }
        public override RequestContext RequestContext { get; set; }

        /// <summary>
        /// Built anew on each read, in the order query, form, cookies, server variables. A name
        /// found in more than one source joins its values, so a=1 in the query and a cookie a=2
        /// give "1,2".
        /// </summary>
        public override NameValueCollection Params
        {
            get
            {
                var all = new NameValueCollection(_queryString);
                all.Add(_form);
                foreach (string name in _cookies)
                    all.Add(name, _cookies[name].Value);
                all.Add(_serverVariables);
                return all;
            }
        }

        /// <summary>
        /// As HttpRequest's: the query string, form, cookie or server variable of that name.
        /// </summary>
        public override string this[string key] { get { return Params[key]; } }

        /// <summary>
        /// Input validation is a no-op here, so no value is ever rejected.
        /// </summary>
        public override void ValidateInput()
        {
        }

        /// <summary>
        /// An empty upload collection, so every request reads as having no files.
        /// </summary>
        private class NoFiles : HttpFileCollectionBase
        {
            public override int Count { get { return 0; } }
            public override string[] AllKeys { get { return new string[0]; } }
        }
    }

    /// <summary>
    /// A response keeping its status, headers, cookies and body; Text is the body as UTF-8, whether
    /// written through Output or OutputStream.
    /// </summary>
    public class FakeHttpResponse : HttpResponseBase
    {
        private readonly MemoryStream _body = new MemoryStream();
        private readonly StreamWriter _output;
        private readonly HttpCookieCollection _cookies = new HttpCookieCollection();
        private readonly NameValueCollection _headers = new NameValueCollection();

        public FakeHttpResponse()
        {
            // No byte-order mark, so Text starts with the body itself. AutoFlush makes each write
            // visible to Text at once.
            _output = new StreamWriter(_body, new UTF8Encoding(false)) { AutoFlush = true };
            StatusCode = 200;
            ContentEncoding = Encoding.UTF8;
        }

        /// <summary>
        /// Decodes the whole stream, including bytes written straight to OutputStream.
        /// </summary>
        public string Text { get { return Encoding.UTF8.GetString(_body.ToArray()); } }
        /// <summary>
        /// Setting Output is ignored, so writes always reach the same body stream.
        /// </summary>
        public override TextWriter Output { get { return _output; } set { } }
        public override Stream OutputStream { get { return _body; } }
        public override NameValueCollection Headers { get { return _headers; } }
        public override HttpCookieCollection Cookies { get { return _cookies; } }
        public override string ContentType { get; set; }
        public override Encoding ContentEncoding { get; set; }
        public override string Charset { get; set; }
        public override int StatusCode { get; set; }
        public override string RedirectLocation { get; set; }
        public override bool SuppressContent { get; set; }
        public override bool TrySkipIisCustomErrors { get; set; }

        public override void Write(string s) { _output.Write(s); }
        public override void AddHeader(string name, string value) { _headers.Add(name, value); }
        public override void AppendHeader(string name, string value) { _headers.Add(name, value); }
        /// <summary>
        /// Appending can leave several cookies with the same name, while SetCookie replaces the
        /// existing one.
        /// </summary>
        public override void AppendCookie(HttpCookie cookie) { _cookies.Add(cookie); }
        public override void SetCookie(HttpCookie cookie) { _cookies.Set(cookie); }
        public override string ApplyAppPathModifier(string virtualPath) { return virtualPath; }
        /// <summary>
        /// Records the location and 302 only. Nothing is written to the body, and endResponse is
        /// ignored, so code after the call keeps running.
        /// </summary>
        public override void Redirect(string url, bool endResponse) { RedirectLocation = url; StatusCode = 302; }
        /// <summary>
        /// Only the body is emptied; the headers, cookies and status stay as they were.
        /// </summary>
        public override void Clear() { _body.SetLength(0); }
    }

    /// <summary>
    /// One request's scope of the core bootstrapper's container (with the request's HttpContextBase
    /// and anything register adds), serving MVC's resolver calls and the library's
    /// (SlamCmsConfiguration.DependencyResolver), as a web request's scope would, until Dispose.
    /// </summary>
    public sealed class RequestScope : AutofacDependencyResolver, SlamCms.Services.IDependencyResolver, IDisposable
    {
        private readonly ILifetimeScope _scope;
        /// <summary>
        /// The resolvers that were current when this scope was made, put back on Dispose.
        /// </summary>
        private readonly System.Web.Mvc.IDependencyResolver _previousMvcResolver;
        private readonly SlamCms.Services.IDependencyResolver _previousSlamCmsResolver;

        /// <summary>
        /// The scope must exist before the base constructor runs, hence the static BeginScope
        /// inside the chained call.
        /// </summary>
        public RequestScope(DemoDatabase database, HttpContextBase httpContext, Action<ContainerBuilder> register = null)
            : this(BeginScope(database, httpContext, register))
        {
        }

        private RequestScope(ILifetimeScope scope)
            : base(scope)
        {
            _scope = scope;
            // The current resolvers are saved before this scope replaces them.
            _previousMvcResolver = DependencyResolver.Current;
            _previousSlamCmsResolver = SlamCmsConfiguration.Instance.DependencyResolver;
            DependencyResolver.SetResolver(this);
            SlamCmsConfiguration.Instance.DependencyResolver = this;
        }

        private static ILifetimeScope BeginScope(DemoDatabase database, HttpContextBase httpContext, Action<ContainerBuilder> register)
        {
            // Tagging the scope as a request scope lets registrations that are per web request
            // resolve inside it.
            return database.Container.BeginLifetimeScope(MatchingScopeLifetimeTags.RequestLifetimeScopeTag, b =>
            {
                // The test's context is the HttpContextBase that anything in this scope receives.
                b.RegisterInstance(httpContext).As<HttpContextBase>();
                // The core registration reads FormsAuthentication.CookieDomain, which Mono cannot
                // read outside a web host; the cookie domain is the only difference.
                b.Register(c => new CookieManager(httpContext, null)).As<ICookieManager>();
                // The caller's registrations are applied last, so they can override the ones
                // above.
                if (register != null)
                    register(b);
            });
        }

        /// <summary>
        /// Resolves from this request scope, so per-request services are shared within it.
        /// </summary>
        public T Resolve<T>() { return _scope.Resolve<T>(); }

        public object Resolve(Type serviceType) { return _scope.Resolve(serviceType); }

        /// <summary>
        /// RequestScope lists IDisposable itself, so a using block calls this method rather than
        /// the base one it hides. The resolvers are restored before the scope is disposed.
        /// </summary>
        public new void Dispose()
        {
            DependencyResolver.SetResolver(_previousMvcResolver);
            SlamCmsConfiguration.Instance.DependencyResolver = _previousSlamCmsResolver;
            _scope.Dispose();
        }
    }

    /// <summary>
    /// MVC's action invoker (action selection, model binding, filters) keeping the action's result
    /// instead of executing it.
    /// </summary>
    public class ResultKeepingActionInvoker : ControllerActionInvoker
    {
        public ActionResult Result { get; private set; }

        protected override void InvokeActionResult(ControllerContext controllerContext, ActionResult actionResult)
        {
            // The result is only stored; the base invoker's execution of it is skipped, so the
            // response stays untouched.
            Result = actionResult;
        }
    }
}
