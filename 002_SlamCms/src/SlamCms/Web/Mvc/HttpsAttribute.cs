using System;
using System.Web;
using System.Web.Mvc;
using SlamCms.Common;
using SlamCms.Data;

namespace SlamCms.Web.Mvc
{
    /// <summary>
    /// Redirects GET requests between http and https according to HttpsBehavior. Child actions are
    /// skipped.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public class HttpsAttribute : FilterAttribute, IAuthorizationFilter
    {
        public HttpsAttribute(HttpsBehavior httpsBehavior)
        {
            HttpsBehavior = httpsBehavior;
        }

        /// <summary>
        /// Gets or sets the port used for rewriting http to https.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Gets or sets the host name used for rewriting http to https.
        /// </summary>
        public string HostName { get; set; }

        public HttpsBehavior HttpsBehavior { get; set; }

        public virtual void OnAuthorization(AuthorizationContext filterContext)
        {
            if (filterContext == null)
            {
                throw new ArgumentNullException("filterContext");
            }

            if (filterContext.IsChildAction || !ConfigurationHelpers.GetEnvironmentSetting<bool>("HttpsEnabled", true))
            {
                return;
            }

            if (HttpsBehavior == Mvc.HttpsBehavior.Enabled && !filterContext.HttpContext.Request.IsSecureConnection)
            {
                HandleNonHttpsRequest(filterContext);
            }
            else if ((HttpsBehavior == Mvc.HttpsBehavior.Disabled) && filterContext.HttpContext.Request.IsSecureConnection)
            {
                HandleHttpsRequest(filterContext);
            }
        }

        /// <summary>
        /// Non-GET requests are left alone rather than redirected.
        /// </summary>
        protected virtual void HandleNonHttpsRequest(AuthorizationContext filterContext)
        {
            // only redirect for GET requests, otherwise the browser might not propagate the verb and request
            // body correctly
            if (!string.Equals(filterContext.HttpContext.Request.HttpMethod, "GET", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            string url = RebuildURL(filterContext, "https");
            filterContext.Result = new RedirectResult(url);
        }

        protected virtual void HandleHttpsRequest(AuthorizationContext filterContext)
        {
            // only redirect for GET requests, otherwise the browser might not propagate the verb and request
            // body correctly
            if (!string.Equals(filterContext.HttpContext.Request.HttpMethod, "GET", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            string url = RebuildURL(filterContext, "http");
            filterContext.Result = new RedirectResult(url);
        }

        protected virtual string RebuildURL(AuthorizationContext filterContext, string scheme)
        {
            string host = String.IsNullOrEmpty(HostName) ? filterContext.HttpContext.Request.Url.Host : HostName;
            string port = (Port > 0) ? ":" + Port : String.Empty;
            return String.Format("{0}://{1}{2}{3}", scheme, host, port, filterContext.HttpContext.Request.RawUrl);
        }
    }
}
