/*
 * Registers the default MVC area with a dedicated static-resource route and a general
 * controller/action/id route that defaults to Dashboard.Index.
 */
using System.Web.Mvc;

namespace SlamCms.Areas.Default
{
    public class DefaultAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                return "default";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            // Mapped first so default/Static/logo.gif binds logo.gif to name instead of matching
            // the general route as an action.
            context.MapRoute("Default_static", "default/Static/{name}", new { controller = "Static", action = "Index" });
            context.MapRoute("Default_default", "default/{controller}/{action}/{id}", new { Action = "Index", Controller = "Dashboard", Id = UrlParameter.Optional });
        }
    }
}
