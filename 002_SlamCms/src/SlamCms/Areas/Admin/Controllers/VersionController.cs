using System;
using System.Diagnostics;
using System.Reflection;
using System.Web.Mvc;
using SlamCms.Areas.Default.Controllers;
using SlamCms.Web.Mvc;

namespace SlamCms.Areas.Admin.Controllers
{
	/// <summary>
	/// _admin/version: the versions of the front end's application assembly (SlamCms) and of the
	/// SlamCms library (SlamCmsCore), as the SharePoint side's VersionCheck web part reads them.
	/// </summary>
	public class VersionController : AdminBaseController
	{
		[HttpGet]
		[OutputCache(Duration = 0)]
		[AuthenticatedOnly(AuthenticatedOnly.Disabled)]
		public ActionResult Index()
		{
			var core = typeof(VersionController).Assembly;
			var current = System.Web.HttpContext.Current;
			// The application's class is the base of the type ASP.NET compiles from global.asax.
			var type = current == null || current.ApplicationInstance == null ? null : current.ApplicationInstance.GetType();
			while (type != null && (type.Assembly.IsDynamic || type.Assembly.GetName().Name.StartsWith("App_", StringComparison.Ordinal)))
				type = type.BaseType;
			var frontEnd = type == null || type == typeof(System.Web.HttpApplication) ? core : type.Assembly;
			return Json(new { SlamCms = Describe(frontEnd), SlamCmsCore = Describe(core) }, JsonRequestBehavior.AllowGet);
		}

		private static object Describe(Assembly assembly)
		{
			var file = FileVersionInfo.GetVersionInfo(assembly.Location);
			return new { AssemblyVersion = assembly.GetName().Version.ToString(), file.ProductVersion, file.FileVersion };
		}
	}
}
