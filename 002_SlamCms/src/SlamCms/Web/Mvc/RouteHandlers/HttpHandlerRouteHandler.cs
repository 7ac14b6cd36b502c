using System;
using System.Web;
using System.Web.Routing;
namespace SlamCms.Web.Mvc.RouteHandlers
{
    /// <summary>
    /// Represents an object that is responsible for processing requests for a specified type of <see cref="IHttpHandler"/>.
    /// </summary>
    public class HttpHandlerRouteHandler<THttpHandler> : IRouteHandler
        where THttpHandler : IHttpHandler
    {
        private readonly Func<RequestContext, THttpHandler> _handlerFactory;

        /// <summary>
        /// handlerFactory is not checked for null. A null factory fails only when a request is
        /// routed here.
        /// </summary>
        public HttpHandlerRouteHandler(Func<RequestContext, THttpHandler> handlerFactory)
        {
            _handlerFactory = handlerFactory;
        }

        /// <summary>
        /// Returns the <see cref="IHttpHandler"/> object that needs to process the request.
        /// </summary>
        /// <param name="requestContext">An object that encapsulates information about the request.</param>
        /// <returns>
        /// An object that processes the request.
        /// </returns>
        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            // Invoked once per request, so the factory decides whether handlers are new or shared.
            return _handlerFactory(requestContext);
        }
    }
}
