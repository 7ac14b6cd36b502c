/*
 * Maps the admin area under the _admin prefix: _admin alone reaches the Dashboard controller's
 * Index action, and the id segment may be left out.
 */
using System.Web.Mvc;

namespace SlamCms.Areas.Admin
{
    public class AdminAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                return "admin";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            context.MapRoute("Admin_default", "_admin/{controller}/{action}/{id}", new { Action = "Index", Controller = "Dashboard", Id = UrlParameter.Optional });
        }
    }
}
