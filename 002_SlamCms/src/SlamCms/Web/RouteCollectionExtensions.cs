using System.Web.Mvc;
using System.Web.Routing;
using SlamCms.Web.Mvc;

namespace SlamCms.Web
{
	public static class RouteCollectionExtensions
	{
		/// <summary>
		/// Maps a tag browser named tagBrowserId at url (default: the id) followed by the filtered
		/// tags, e.g. KnowledgeCenter/tag-a/tag-b?page=2. The controller defaults to the id and the
		/// action to Index. TagBrowserUrlBuilder generates links through this route name.
		/// </summary>
		public static Route MapTagBrowser(this RouteCollection routes, string tagBrowserId, string url = null)
		{
			var route = routes.MapRoute(
				tagBrowserId,
				(url ?? tagBrowserId).Trim('/') + "/{*" + TagBrowserParameters.TagsKey + "}",
				new { controller = tagBrowserId, action = "Index" });

			if (route.DataTokens == null)
				route.DataTokens = new RouteValueDictionary();
			route.DataTokens[TagBrowserParameters.TagBrowserIdDataToken] = tagBrowserId;

			return route;
		}

		/// <summary>
		/// Serves the images of the SharePoint library libraryTitle at the same relative path on
		/// this site, e.g. "Content Images/photo.jpg", through the Default area's
		/// SharepointImageController (size and crop come from the query string). The route only
		/// matches incoming requests.
		/// </summary>
		public static Route MapSharePointImages(this RouteCollection routes, string name, string libraryTitle)
		{
			var route = new Route(
				libraryTitle.Trim('/') + "/{*path}",
				new RouteValueDictionary(new { controller = "SharepointImage", action = "Index" }),
				new RouteValueDictionary(new { path = new IncomingOnlyRouteConstraint() }),
				new RouteValueDictionary(new
				{
					area = "default",
					Namespaces = new[] { "SlamCms.Areas.Default.Controllers" },
					UseNamespaceFallback = false
				}),
				new DelegateRouteHandler(requestContext =>
				{
					// The action reads the SharePoint url, relative to the admin site.
					requestContext.RouteData.Values["url"] = libraryTitle.Trim('/') + "/" + requestContext.RouteData.Values["path"];
					return new MvcHandler(requestContext);
				}));

			routes.Add(name, route);
			return route;
		}
	}
}
