/*
 * Base class for debug-area controllers: before each top-level action, it stores the controller's
 * name in ViewData["DebugTabSelected"], and child actions skip this step.
 */
using System.Web.Mvc;

namespace SlamCms.Areas.Debug.Controllers
{
	public abstract class DebugBaseController : Controller
	{
		protected override void OnActionExecuting(ActionExecutingContext filterContext)
		{
			if (filterContext.IsChildAction)
				return;

			// Determine current tab
			var debugTab = filterContext.ActionDescriptor.ControllerDescriptor.ControllerName;

			SetCurrentTab(debugTab);

			base.OnActionExecuting(filterContext);
		}

		protected void SetCurrentTab(string key)
		{
			ViewData["DebugTabSelected"] = key;
		}
	}
}
