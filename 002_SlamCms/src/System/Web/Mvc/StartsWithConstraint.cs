/*
 * Route constraint that matches when the named route value, with leading slashes removed, starts
 * with a configured prefix.
 */
using System.Web.Routing;

namespace System.Web.Mvc
{
    public class StartsWithConstraint : IRouteConstraint
    {
        public StartsWithConstraint(string startsWith)
        {
            StartsWith = startsWith;
        }

        public string StartsWith { get; set; }
        
        public bool Match(HttpContextBase httpContext, Route route, string parameterName, RouteValueDictionary values, RouteDirection routeDirection)
        {
            // A missing or null value never matches, whichever direction the route is used in.
            var value = values[parameterName];
            if (value == null)
            {
                return false;
            }

            //remove the possible leading slash (/acronyms/hm => acronyms/hm)
            var urlValue = value.ToString().TrimStart('/');

            // The comparison is case-sensitive. With StartsWith "acronyms", the value
            // "/acronyms/hm" matches but "/Acronyms/hm" does not.
            return urlValue.StartsWith(StartsWith);
        }

        public static StartsWithConstraint Create(string startsWith)
        {
            return new StartsWithConstraint(startsWith);
        }
    }
}
