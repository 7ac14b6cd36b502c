/*
 * Serves the debug dashboard: Index shows an empty DashboardIndexViewModel, and Profiler turns the
 * "_pf" cookie on or off, then returns to the referring page.
 */
using System;
using System.Web;
using System.Web.Mvc;
using SlamCms.Areas.Debug.Models;
using SlamCms.Common;
using SlamCms.Web.Mvc;

namespace SlamCms.Areas.Debug.Controllers
{
	public class DashboardController : DebugBaseController
	{
		[HttpGet]
		public ActionResult Index()
		{
			var model = new DashboardIndexViewModel();

			ViewData.Model = model;

			return View();
		}

		[HttpGet]
		public ActionResult Profiler()
		{
			// With no cookie, the profiler is turned on with "1"; an existing cookie of any value
			// is replaced by one that expired yesterday, which makes the browser drop it.
			if (Request.Cookies["_pf"] == null)
			{
				Response.AppendCookie(new HttpCookie("_pf", "1"));
			}
			else
			{
				var cookie = new HttpCookie("_pf") { Expires = DateTime.Now.AddDays(-1) };
			    Response.AppendCookie(cookie);
			}

			return this.RedirectToReferer();
		}
	}
}
