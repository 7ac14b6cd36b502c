/*
 * Sends the browser back where it came from after an action, keeping TempData for the next
 * request. The target is chosen in this order: a local returnUrl request value, then the Referer
 * header, then the instance default, then the static DefaultUrl.
 */
using System;
using System.Web.Mvc;
using SlamCms.Common;

namespace SlamCms.Web.Mvc
{
    public class RedirectToRefererResult : ActionResult
    {
        /// <summary>
        /// This is the shared fallback for instances that have no default of their own. Changing it
        /// affects every result created without one.
        /// </summary>
        public static string DefaultUrl = "/";

        protected string defaultUrl { get; set; }

        public RedirectToRefererResult()
            : this(null)
        {
        }

        public RedirectToRefererResult(string defaultUrl)
        {
            this.defaultUrl = defaultUrl;
        }

        public override void ExecuteResult(ControllerContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (context.IsChildAction)
            {
                throw new InvalidOperationException("Cannot use redirect in a child action.");
            }

            string redirectUrl = string.Empty;

            // We must defer to HttpRequestBase otherwise the TempData might not get propagated correctly.
            string returnUrl = context.RequestContext.HttpContext.Request["returnUrl"];
            // A returnUrl that is not local is ignored, and the referrer is tried instead.
            if (returnUrl != null && IsLocalUrl(returnUrl, context.RequestContext.HttpContext.Request.Url))
            {
                redirectUrl = returnUrl;
            }

            if(redirectUrl.IsNullOrWhiteSpace())
            {
                Uri referrer = context.RequestContext.HttpContext.Request.UrlReferrer;
                if(referrer != null)
                    redirectUrl = referrer.ToString();
            }

            if(redirectUrl.IsNullOrWhiteSpace())
            {
                redirectUrl = defaultUrl ?? DefaultUrl;
            }

            context.Controller.TempData.Keep();
            // Passing false leaves the request running instead of ending it at this point.
            context.HttpContext.Response.Redirect(redirectUrl, false);
        }

        private static bool IsLocalUrl(string url, Uri requestUrl)
        {
            if (url.IsNullOrWhiteSpace())
                return false;

            // Examples: "/" and "/news" count as local, while "//host" and "/\host" do not,
            // because they can point to another host.
            if (url.StartsWith("/", StringComparison.Ordinal))
                return url.Length == 1 || (url[1] != '/' && url[1] != '\\');

            if (url.StartsWith("~/", StringComparison.Ordinal))
                return true;

            Uri absolute;
            return requestUrl != null
                && Uri.TryCreate(url, UriKind.Absolute, out absolute)
                && (absolute.Scheme == Uri.UriSchemeHttp || absolute.Scheme == Uri.UriSchemeHttps)
                && string.Equals(absolute.Host, requestUrl.Host, StringComparison.OrdinalIgnoreCase);
        }
    }
}
