using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
namespace SlamCms.Web.Mvc
{
	/// <summary>
	/// Wraps a route so that its generated urls are normalized to lower case and, optionally, a trailing slash.
	/// </summary>
	public class NormalizeRoute : RouteBase
	{
	    /// <summary>
	    /// Defaults: lower case on, trailing slash off.
	    /// </summary>
	    public NormalizeRoute(RouteBase route)
            : this(route, true, false)
        {
        }

		public NormalizeRoute(RouteBase route, bool requireLowerCase, bool appendTrailingSlash)
		{
			if (route == null) throw new ArgumentNullException("route");

			__DebugRoute = route;
			AppendTrailingSlash = appendTrailingSlash;
			RequireLowerCase = requireLowerCase;
		}

		internal RouteBase __DebugRoute { get; private set; } //exposed to debug route table

		public bool AppendTrailingSlash { get; private set; }
		public bool RequireLowerCase { get; private set; }

		public override VirtualPathData GetVirtualPath(RequestContext requestContext, RouteValueDictionary values)
		{
			var routeBase = __DebugRoute as Route;
			// Returning null means a Route with a literal URL never generates links through this
			// wrapper. Incoming matching below still uses that route.
			if (routeBase != null && !routeBase.Url.Contains("{")) //exclude static urls, since they are meant to be defined like this
			{
				return null;
			}

			VirtualPathData r = __DebugRoute.GetVirtualPath(requestContext, values);
			if (r != null)
			{
				string virtualPath = r.VirtualPath;
				if (RequireLowerCase) virtualPath = virtualPath.ToLowerInvariant();
				if (AppendTrailingSlash)
				{
					// The slash goes before any query string. Example with both options on:
					// 'Home/About?Id=A' becomes 'home/about/?id=a', because lowercasing also
					// covered the query.
					int queryStartIndex = virtualPath.IndexOf('?');
					string queryPart = string.Empty;
					if (queryStartIndex > -1)
					{
						queryPart = virtualPath.Substring(queryStartIndex);
						virtualPath = virtualPath.Substring(0, queryStartIndex);
					}
					if (!virtualPath.EndsWith("/")) virtualPath = virtualPath + "/";
					virtualPath = virtualPath + queryPart;
				}
				r.VirtualPath = virtualPath;
			}
			return r;
		}

		public override RouteData GetRouteData(HttpContextBase httpContext)
		{
			return __DebugRoute.GetRouteData(httpContext);
		}
	}
}
