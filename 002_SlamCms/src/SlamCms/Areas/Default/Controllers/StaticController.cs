/*
 * Serves embedded resources by name over GET. Responses are excluded from tracking and
 * output-cached for an hour, varied by the If-None-Match header.
 */
using System.Web.Mvc;
using SlamCms.Web.Mvc;

namespace SlamCms.Areas.Default.Controllers
{
    public class StaticController : Controller
    {
        [HttpGet,Tracking(TrackingBehavior.NoTrack), OutputCache(Duration = 3600, VaryByHeader = "If-None-Match")]
        public ActionResult Index(string name)
        {
            return this.EmbeddedResource(name);
        }
    }
}
