using System;
using System.Web;
using System.Web.Mvc;
using SlamCms.Areas.Default.Models;
using SlamCms.Configuration;
using SlamCms.Web;
using SlamCms.Common;

namespace SlamCms.Areas.Debug.Controllers
{
	/// <summary>
	/// Debug-area layout: the top bar title, the side bar tabs, and a tab strip built from the same
	/// model.
	/// </summary>
	public class LayoutController : DebugBaseController
	{
		[ChildActionOnly]
		public ActionResult TopBar()
		{
			var model = new LayoutTopBarViewModel
			{
				Title = "SlamCms Debugging tools"
			};

			ViewData.Model = model;

			return PartialView();
		}

		[ChildActionOnly]
		public ActionResult SideBar(string selected)
		{
			var cookieManager = HttpContext.GetCookieManager();

			var model = new LayoutSideBarViewModel();

			// Dashboard
			model.AddTab("dashboard", "Dashboard", "#")
				.WithIcon("home")
				.WithUrl(Url.Action("Index", "Dashboard"));

			// Stats & Reports
			var reports = model.AddTab("reports", "Stats & Reports", "#")
				.WithIcon("bar-chart");
			// Menu item keys are what SetSelected compares with the parent route's action or
			// controller name.
			reports.AddMenuItem("pulsus", "Log", Url.Action("Index", "Log")).WithIcon("table");
			reports.AddMenuItem("cache", "Cache", Url.Action("Cache", "Reports")).WithIcon("table");
			reports.AddMenuItem("routes", "Routes", Url.Action("Routes", "Reports")).WithIcon("table");

			// Settings
			var settings = model.AddTab("settings", "Settings", "#")
				.WithIcon("cog");
			settings.AddMenuItem("sysinfo", "System Information", Url.Action("Index", "Settings")).WithIcon("table");
			// A missing "_pf" cookie counts as "0", so the profiler shows as disabled until the
			// cookie holds "1".
			var profilerEnabled = (cookieManager.Get("_pf") ?? "0") == "1";
			settings.AddMenuItem("profiler", profilerEnabled ? "Disable Profiler" : "Enable Profiler", Url.Action("Profiler", "Settings")).WithIcon("table");

			// Is already selected?
			if (selected.IsNullOrWhiteSpace())
			{
				// No, lets figure out where we are within the debugging tools
				var action = this.ControllerContext.ParentActionViewContext.RouteData.Values["action"].ToString();

				// Try by action first, then by controller
				if (!model.SetSelected(action))
				{
					// Reached only when no key matches the parent action. The result is not
					// checked, unlike an explicit selection, which falls back to "dashboard".
					var controller = this.ControllerContext.ParentActionViewContext.RouteData.Values["controller"].ToString();

					model.SetSelected(controller);
				}
			}
			else
			{
				// Yes, lets set it as such
				if (!model.SetSelected(selected))
				{
					// If invalid selection, set to the dashboard
					model.SetSelected("dashboard");
				}
			}

			ViewData.Model = model;

			return PartialView();
		}

		/// <summary>
		/// The side bar's tabs as a tab strip (Html.RenderTabs), the given tab selected.
		/// </summary>
		[ChildActionOnly]
		public ActionResult Tabs(string selectedTab)
		{
			// Reuses SideBar's model and selection logic and swaps only the view name. The cast
			// holds because SideBar always returns PartialView().
			var result = (PartialViewResult)SideBar(selectedTab);
			result.ViewName = "Tabs";
			return result;
		}
	}
}
