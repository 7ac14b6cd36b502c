using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
namespace SlamCms.Web.Mvc
{
    /// <summary>
    ///  Provides access to the <see cref="HttpHandler"/> created by the route being handled.
    /// </summary>
	public class HttpHandlerRouteHandler : IRouteHandler
    {
        public HttpHandlerRouteHandler(IHttpHandler httpHandler)
        {
            HttpHandler = httpHandler;
        }

        public IHttpHandler HttpHandler { get; private set; }

        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            // The same handler instance is handed out for every request the route matches, so it
            // must be able to serve all of them.
            return HttpHandler;
        }
    }
}
