using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Routing;

namespace System.Web.Mvc
{
    /// <summary>
    /// A route constraint that matches a parameter against a fixed list, ignoring case. Scope In
    /// requires the value to be in the list; Scope NotIn requires it not to be.
    /// </summary>
    public class ListConstraint : IRouteConstraint
    {
        private ListConstraint(ListConstraintScope scope, IEnumerable<string> values)
        {
            Values = values;
            Scope = scope;
        }

        public static ListConstraint Create(params string[] values)
        {
            return new ListConstraint(ListConstraintScope.In, values);
        }

        public static ListConstraint Create(IEnumerable<string> values)
        {
            return new ListConstraint(ListConstraintScope.In, values);
        }

        public static ListConstraint Create(ListConstraintScope scope, params string[] values)
        {
            return new ListConstraint(scope, values);
        }

        public static ListConstraint Create(ListConstraintScope scope, IEnumerable<string> values)
        {
            return new ListConstraint(scope, values);
        }

        public ListConstraintScope Scope { get; set; }

        public IEnumerable<string> Values { get; set; }

        public bool Match(HttpContextBase httpContext, Route route, string parameterName, RouteValueDictionary values, RouteDirection routeDirection)
        {
            // A missing route value makes ToString throw, so the parameter must always have a
            // value, for example a route default.
            var value = values[parameterName].ToString();
            if (Scope == ListConstraintScope.NotIn)
            {
                // Key not within our list
                return !Values.Contains(value, StringComparer.InvariantCultureIgnoreCase);
            }
            else
            {
                // Key within our list
                return Values.Contains(value, StringComparer.InvariantCultureIgnoreCase);
            }
        }
    }
}
