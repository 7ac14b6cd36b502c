/*
 * Route constraint that is satisfied only for incoming requests, so a route using it never matches
 * when URLs are generated.
 */
using System.Web;
using System.Web.Routing;
namespace System.Web.Mvc
{
    public class IncomingOnlyRouteConstraint : IRouteConstraint
    {
        public bool Match(HttpContextBase httpContext, Route route, string parameterName, RouteValueDictionary values, RouteDirection routeDirection)
        {
            return routeDirection == RouteDirection.IncomingRequest;
        }
    }
}
