/*
 * Registers the debug MVC area, routing URLs under _debug/ to its controllers, so a bare _debug/
 * reaches Dashboard.Index.
 */
using System.Web.Mvc;

namespace SlamCms.Areas.Debug
{
    public class DebugAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                return "debug";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
			context.MapRoute("Debug_default", "_debug/{controller}/{action}/{id}", new { Action = "Index", Controller = "Dashboard", Id = UrlParameter.Optional });
        }
    }
}
