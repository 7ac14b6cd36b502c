/*
 * Registers the site's URL routes once the application has started. Routes are tried in the order
 * they are added, so the specific patterns come first and the catch-all controller/action/id route
 * comes last.
 */
using System.Web.Mvc;
using System.Web.Routing;
using SlamCms.Web;
using SlamCmsDemo.Data;

namespace SlamCmsDemo.Web.Core.Bootstrappers
{
    public class B01MvcAndRouting : Bootstrapper
    {
        public override void PostApplicationStart(PostApplicationStartContext context)
        {
            RegisterRoutes(RouteTable.Routes);
        }

        protected void RegisterRoutes(RouteCollection routes)
        {
            // Requests for .axd handler resources skip MVC routing.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapSharePointImages("ContentImages", "Content Images");
            // The slug segment only completes the URL; the Download action reads only
            // contentItemId.
            routes.MapRoute(
                "SharepointDownload",
                "download-file/{contentItemId}/{slug}",
                new { controller = "ContentItem", Action = "Download", id = UrlParameter.Optional }
            );
            routes.MapRoute("ContentItemDetailsLink", "link/{contentItemId}", new { controller = "ContentItem", action = "ContentItemDetailsLink" });
            // The contentType constraint limits this three-segment pattern to the four content
            // type names. A path such as Home/Index/5 therefore falls through to Default and is
            // not taken here.
            routes.MapRoute(
                "ContentItemDetails",
                "{contentType}/{contentItemId}/{slug}"
            )
            .AddDefaults(new { controller = "ContentItem", Action = "Details", id = UrlParameter.Optional })
            .AddConstraint("contentType", ListConstraint.Create("Article", "Download", "Event", "Faq"));

            routes.MapTagBrowser(Constants.TagBrowsers.KnowledgeCenter);

            // Maps the event id segment to the eventId parameter of the Add action.
            routes.MapRoute("CalendarAdd", "Calendar/Add/{eventId}", new { controller = "Calendar", action = "Add" });
            
            routes
                .MapTagBrowser(Constants.TagBrowsers.CalendarList, "Calendar/List")
                .AddDefaults(new { controller = "Calendar", action = "List" });
            
            routes.MapRoute(
                "Default",
                "{controller}/{action}/{id}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
