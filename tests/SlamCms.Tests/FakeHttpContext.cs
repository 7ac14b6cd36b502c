using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Autofac;
using Autofac.Core.Lifetime;
using SlamCms.Common;
using SlamCms.Web;

namespace SlamCms.Tests
{
    /// <summary>
    /// A request as the library's filters and services read it: URL, cookies, headers, user.
    /// </summary>
    public class FakeHttpContext : HttpContextBase
    {
        private readonly FakeHttpRequest _request;
        private readonly FakeHttpResponse _response = new FakeHttpResponse();
        private readonly Hashtable _items = new Hashtable();

        public FakeHttpContext(string url, string userName = null)
        {
            _request = new FakeHttpRequest(new Uri(new Uri("http://demo.local"), url));
            User = new GenericPrincipal(new GenericIdentity(userName ?? string.Empty), new string[0]);
            CustomErrors = true;
            _request.RequestContext = new RequestContext(this, new RouteData());
        }

        public override HttpRequestBase Request { get { return _request; } }
        public override HttpResponseBase Response { get { return _response; } }
        public override IDictionary Items { get { return _items; } }
        public override IPrincipal User { get; set; }
        public override bool IsCustomErrorEnabled { get { return CustomErrors; } }
        public bool CustomErrors { get; set; }

        public FakeHttpRequest FakeRequest { get { return _request; } }
    }

    public class FakeHttpRequest : HttpRequestBase
    {
        private readonly Uri _url;
        private readonly HttpCookieCollection _cookies = new HttpCookieCollection();
        private readonly NameValueCollection _headers = new NameValueCollection();

        public FakeHttpRequest(Uri url)
        {
            _url = url;
            HttpMethodValue = "GET";
        }

        public string HttpMethodValue { get; set; }
        public bool Secure { get; set; }
        public Uri Referrer { get; set; }
        public string Agent { get; set; }

        public override Uri Url { get { return _url; } }
        public override string RawUrl { get { return _url.PathAndQuery; } }
        public override string HttpMethod { get { return HttpMethodValue; } }
        public override bool IsSecureConnection { get { return Secure; } }
        public override Uri UrlReferrer { get { return Referrer; } }
        public override string UserAgent { get { return Agent; } }
        public override HttpCookieCollection Cookies { get { return _cookies; } }
        public override NameValueCollection Headers { get { return _headers; } }
        public override NameValueCollection QueryString { get { return new NameValueCollection(); } }
        public override NameValueCollection Form { get { return new NameValueCollection(); } }
        public override string this[string key] { get { return _headers[key]; } }
        public override RequestContext RequestContext { get; set; }
        public override void ValidateInput() { }
    }

    public class FakeHttpResponse : HttpResponseBase
    {
        private readonly HttpCookieCollection _cookies = new HttpCookieCollection();

        public override HttpCookieCollection Cookies { get { return _cookies; } }
        public override void AppendCookie(HttpCookie cookie) { _cookies.Add(cookie); }
        public override int StatusCode { get; set; }
        public override bool TrySkipIisCustomErrors { get; set; }
        public override void Clear() { }
    }

    /// <summary>
    /// One request's scope of the core bootstrapper's container, serving MVC's resolver calls
    /// and the library's (SlamCmsConfiguration.Services), as a web request's scope would.
    /// </summary>
    public sealed class RequestScope : IDependencyResolver, SlamCms.Services.IDependencyResolver
    {
        private readonly ILifetimeScope _scope;
        private readonly IDependencyResolver _previous;
        private readonly SlamCms.Services.IDependencyResolver _previousLibrary;

        public RequestScope(DemoDatabase database, HttpContextBase httpContext)
        {
            _scope = database.Container.BeginLifetimeScope(MatchingScopeLifetimeTags.RequestLifetimeScopeTag,
                b =>
                {
                    b.RegisterInstance(httpContext).As<HttpContextBase>();
                    // Outside ASP.NET FormsAuthentication (the default cookie domain) is not initialised.
                    b.Register(c => new CookieManager(httpContext, null)).As<ICookieManager>();
                });
            _previous = DependencyResolver.Current;
            DependencyResolver.SetResolver(this);
            _previousLibrary = SlamCmsConfiguration.Instance.DependencyResolver;
            SlamCmsConfiguration.Instance.DependencyResolver = this;
        }

        public T Resolve<T>() { return _scope.Resolve<T>(); }

        public object GetService(Type serviceType) { return _scope.ResolveOptional(serviceType); }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            return (IEnumerable<object>)_scope.Resolve(typeof(IEnumerable<>).MakeGenericType(serviceType));
        }

        public void Dispose()
        {
            DependencyResolver.SetResolver(_previous);
            SlamCmsConfiguration.Instance.DependencyResolver = _previousLibrary;
            _scope.Dispose();
        }
    }
}
