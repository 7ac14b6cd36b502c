using System;
using System.Web;
using System.Web.Routing;
namespace SlamCms.Web.HttpHandlers
{
    /// <summary>
    /// Represents an HTTP handler specific to SlamCms whose implementation is determined via
    /// an action delegate.
    /// </summary>
    public class DelegateHttpHandler : IHttpHandler
    {
        private readonly Action<RequestContext> _action;
        private readonly RouteData _routeData;
        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateHttpHandler"/> class.
        /// </summary>
        /// <param name="action">The action that handles the <see cref="HttpContext"/> to which the
        /// current <see cref="DelegateHttpHandler"/> object belongs.</param>
        /// <param name="routeData">The constraint values of the route.</param>
        /// <param name="isReusable">A value indicating whether <see cref="DelegateHttpHandler"/> object can be
        /// reused.</param>
        public DelegateHttpHandler(Action<RequestContext> action, RouteData routeData, bool isReusable)
        {
            // Both arguments are checked here, so a misconfigured route fails when the handler is
            // created rather than on each request.
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            if (routeData == null)
            {
                throw new ArgumentNullException("routeData");
            }

            // When true, ASP.NET may hand this one instance, with its action and RouteData, to
            // later requests.
            IsReusable = isReusable;
            _action = action;
            _routeData = routeData;
        }
        /// <summary>
        /// Gets a value indicating whether another request can use the current
        /// <see cref="DelegateHttpHandler"/> object.
        /// </summary>
        /// <returns>true if the current <see cref="DelegateHttpHandler"/> object is reusable; otherwise, false.</returns>
        public bool IsReusable
        {
            get;
            private set;
        } 
        /// <summary>
        /// Enables processing of HTTP Web requests by executing the action specified in the constructor.
        /// </summary>
        /// <param name="context">An object that encapsulates HTTP-specific information about each HTTP
        /// request such as the <see cref="HttpRequest"/>.</param>
        public void ProcessRequest(HttpContext context)
        {
            // A fresh RequestContext wraps each request's HttpContext, but the same RouteData
            // instance is passed every time. When the handler is reused, the action runs for many
            // requests against that shared RouteData.
            _action(new RequestContext(new HttpContextWrapper(context), _routeData));
        }
    }
}
