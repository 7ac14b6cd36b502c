/*
 * Picks the IHttpHandler for a routed request by calling a factory delegate with the request's
 * RequestContext.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
namespace SlamCms.Web.Mvc
{
    public class DelegateRouteHandler : IRouteHandler
    {
        public DelegateRouteHandler(Func<RequestContext, IHttpHandler> action)
        {
            HttpHandlerAction = action;
        }

        public Func<RequestContext, IHttpHandler> HttpHandlerAction { get; private set; }

        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            // The property is read once, so the null check and the call use the same delegate.
            var action = HttpHandlerAction;
            // A null delegate is accepted by the constructor and fails only here, on the first
            // request.
            if (action == null)
                throw new InvalidOperationException("No action specified");

            return action(requestContext);
        }
    }
}
