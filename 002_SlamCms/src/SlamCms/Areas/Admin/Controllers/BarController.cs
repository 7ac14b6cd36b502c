using System;
using System.Web;
using System.Web.Mvc;
using SlamCms.Areas.Admin.Models;
using SlamCms.Areas.Default.Controllers;
using SlamCms.Common;
using SlamCms.Configuration;
using SlamCms.Web;
using SlamCms.Web.Mvc;

namespace SlamCms.Areas.Admin.Controllers
{
	public class BarController : AdminBaseController
	{
		private readonly ICookieManager _cookieManager;
		private readonly SlamCmsContext _slamCmsContext;

		public BarController(SlamCmsContext slamCmsContext)
		{
			_slamCmsContext = slamCmsContext;
			_cookieManager = slamCmsContext.HttpContext.GetCookieManager();
		}

		[ChildActionOnly]
		public ActionResult Index()
		{
			if (!_slamCmsContext.AdministrationBar.Visible)
				return new EmptyResult();

			return PartialView();
		}

		[HttpGet]
		public ActionResult Open(bool? goToAdmin)
		{
			_cookieManager.Set("_ab");

			if (goToAdmin.GetValueOrDefault())
				return Redirect(ConfigurationManager.Environment.DefaultApplication.AdminUrl);

			return this.RedirectToReferer();
		}

		[HttpGet]
		[OutputCache(Duration = 0)]
		public ActionResult TogglePreviewMode()
		{
			_cookieManager.Toggle("_pm");
			return this.RedirectToReferer();
		}

		[HttpGet]
		[OutputCache(Duration = 0)]
		public ActionResult Close()
		{
			_cookieManager.Remove("_pm", true, false);
			_cookieManager.Set("_ab", "0", true, false);
			return this.RedirectToReferer();
		}
	}
}
