/*
 * Fluent helpers that merge route defaults or constraints into a Route and return the same Route
 * for chaining. Anonymous objects are turned into RouteValueDictionary entries from their public
 * properties.
 */
using System.Web.Routing;

namespace System.Web.Mvc
{
    public static class RouteExtensions
    {
        public static Route AddDefault(this Route route, string name, object @default)
        {
            var value = new RouteValueDictionary { { name, @default } };

            return AddDefaults(route, value);
        }

        public static Route AddDefaults(this Route route, object defaults)
        {
            return AddDefaults(route, new RouteValueDictionary(defaults));
        }

        public static Route AddDefaults(this Route route, RouteValueDictionary defaults)
        {
            // When the route has no defaults yet, the passed dictionary itself is assigned, so
            // later changes to it also change the route. Otherwise each key is copied over, and a
            // key that already exists is overwritten.
            if (route.Defaults == null)
            {
                route.Defaults = defaults;
            }
            else
            {
                foreach (var key in defaults.Keys)
                {
                    route.Defaults[key] = defaults[key];
                }
            }

            return route;
        }


        public static Route AddConstraint(this Route route, string name, object constraint)
        {
            var value = new RouteValueDictionary { { name, constraint } };

            return AddConstraints(route, value);
        }

        public static Route AddConstraints(this Route route, object constraints)
        {
            return AddConstraints(route, new RouteValueDictionary(constraints));
        }

        public static Route AddConstraints(this Route route, RouteValueDictionary constraints)
        {
            // Same merge rule as AddDefaults. With no constraints, the given dictionary becomes
            // the route's own; otherwise each key is copied in and replaces any existing entry.
            if (route.Constraints == null)
            {
                route.Constraints = constraints;
            }
            else
            {
                foreach (var key in constraints.Keys)
                {
                    route.Constraints[key] = constraints[key];
                }
            }

            return route;
        }
    }
}
