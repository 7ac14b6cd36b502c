/*
 * Serves the debug-area log page with no model; the base class sets its tab.
 */
using System.Web.Mvc;
using SlamCms.Web.Mvc;

namespace SlamCms.Areas.Debug.Controllers
{
	public class LogController : DebugBaseController
	{
		[HttpGet]
		public ActionResult Index()
		{
			return View();
		}
	}
}
