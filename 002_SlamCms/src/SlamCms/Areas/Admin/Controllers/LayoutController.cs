using System;
using System.Web;
using System.Web.Mvc;
using SlamCms.Areas.Default.Controllers;
using SlamCms.Areas.Default.Models;
using SlamCms.Configuration;
using SlamCms.Common;

namespace SlamCms.Areas.Admin.Controllers
{
	/// <summary>
	/// Admin-area layout pieces: the top bar title and the side bar tabs with one selected.
	/// </summary>
	public class LayoutController : AdminBaseController
	{
		[ChildActionOnly]
		public ActionResult TopBar()
		{
			var model = new LayoutTopBarViewModel
			{
				Title = "SlamCms Administration tools"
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

			// Manage
			var manager = model.AddTab("manager", "Manage", "#")
				.WithIcon("cog");
			// The key "urlhandler" is what SetSelected compares with the parent route's action or
			// controller name.
			manager.AddMenuItem("urlhandler", "URL Manager", Url.Action("Index", "UrlHandler")).WithIcon("table");

			// Is already selected?
			if (selected.IsNullOrWhiteSpace())
			{
				// No, lets figure out where we are within the admin
				var action = this.ControllerContext.ParentActionViewContext.RouteData.Values["action"].ToString();

				// Try by action first, then by controller
				if (!model.SetSelected(action))
				{
					// Reached only when no key matches the parent action's name. The result is
					// ignored here, unlike an explicit selection, which falls back to "dashboard".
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
	}
}
