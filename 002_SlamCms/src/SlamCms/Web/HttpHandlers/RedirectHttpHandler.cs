using System.Web;
using System.Web.Routing;
namespace SlamCms.Web.HttpHandlers
{
    /// <summary>
    /// Represents an HTTP handler that redirects all requests to the target url.
    /// </summary>
    public class RedirectHttpHandler : IHttpHandler, IRouteHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RedirectHttpHandler"/> class.
        /// </summary>
        /// <param name="targetUrl">The target destination url</param>
        /// <param name="permanent">if set to <c>true</c> the redirect is permanent (301), otherwise the redirect is temporary (302).</param>
        /// <param name="isReusable">A value indicating whether <see cref="RedirectHttpHandler"/> object can be
        /// reused.</param>
        public RedirectHttpHandler(string targetUrl, bool permanent, bool isReusable)
        {
            // targetUrl is stored as given and is not checked here.
            TargetUrl = targetUrl;
            Permanent = permanent;
            IsReusable = isReusable;
        }
        /// <summary>
        /// Gets or sets the target url.
        /// </summary>
        /// <value>The target url.</value>
        public string TargetUrl { get; set; }
        /// <summary>
        /// Gets a value indicating whether the redirect is permanent (301) or temporary (302).
        /// </summary>
        /// <value><c>true</c> if the redirect is permanent (301), <c>false</c> if the redirect is temporary (302).</value>
        public bool Permanent { get; private set; }
        /// <summary>
        /// Gets a value indicating whether another request can use the current
        /// <see cref="RedirectHttpHandler"/> object.
        /// </summary>
        /// <returns>true if the current <see cref="RedirectHttpHandler"/> object is reusable; otherwise, false.</returns>
        public bool IsReusable { get; private set; }
        /// <summary>
        /// Enables processing of HTTP Web requests by redirecting to the target destination url
        /// </summary>
        /// <param name="context">An object that encapsulates HTTP-specific information about each HTTP
        /// request such as the <see cref="HttpRequest"/>.</param>
        public void ProcessRequest(HttpContext context)
        {
            Redirect(context.Response, TargetUrl, Permanent);
        }
        private static void Redirect(HttpResponse response, string url, bool permanent)
        {
            // The branches differ in more than the status code. The permanent redirect ends the
            // response at once, while the temporary one sets the Location header and lets request
            // processing continue.
            if (permanent)
            {
                response.RedirectPermanent(url, true);
            }
            else
            {
                response.Redirect(url, false);
            }
        }

        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            // As a route handler it returns itself, so every request matched by the route shares
            // this instance and its settable TargetUrl, whatever IsReusable says.
            return this;
        }
    }
}
