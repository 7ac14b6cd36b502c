/*
 * Reads and writes cookies through an HttpContextBase, counting a cookie as present if the request
 * carries it or the response already queues it. Cookies get the Forms authentication cookie domain
 * unless another domain is passed in or defaultDomain is true.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;


namespace SlamCms.Web
{
    public class CookieManager : ICookieManager
    {
        private readonly HttpContextBase httpContext;
        private readonly string domain;

        public CookieManager(HttpContextBase httpContext)
            : this(httpContext, FormsAuthentication.CookieDomain)
        {
        }

        public CookieManager(HttpContextBase httpContext, string domain)
        {
            this.httpContext = httpContext;
            this.domain = domain;
        }

        public void Set(string name)
        {
            Set(name, "1");
        }

        public void Set(string name, string value, bool httpOnly = true, bool defaultDomain = false)
        {
            var cookie = new HttpCookie(name, value);
            if (!defaultDomain) cookie.Domain = domain;
            cookie.HttpOnly = httpOnly;
            httpContext.Response.AppendCookie(cookie);
        }

        public bool Contains(string name)
        {
            // Response cookies are checked through AllKeys because the Response.Cookies indexer
            // adds an empty cookie for a missing name. A cookie removed earlier in the same
            // request still counts, since its expired copy sits in the response.
            return httpContext.Request.Cookies[name] != null || httpContext.Response.Cookies.AllKeys.Any(x => x == name);
        }

        public void Toggle(string name)
        {
           if (Contains(name)) Remove(name);
           else Set(name);
        }

        public string Get(string name)
        {
            // The request value wins, so a value set earlier in the same request stays hidden when
            // the browser already sent this cookie.
            var cookie = httpContext.Request.Cookies[name];
            if (cookie != null) return cookie.Value;
            if (httpContext.Response.Cookies.AllKeys.Any(x => x == name))
                return httpContext.Response.Cookies[name].Value;
            return null;
        }

        public void Remove(string name, bool httpOnly = true, bool defaultDomain = false)
        {
           var cookie = new HttpCookie(name, string.Empty);
           // Pass the same defaultDomain as in Set, because a browser only drops a cookie whose
           // domain matches.
           if (!defaultDomain) cookie.Domain = domain;
           cookie.HttpOnly = httpOnly; 
           cookie.Expires = DateTime.Now.AddDays(-1d);
           httpContext.Response.AppendCookie(cookie);
        }
    }
}
