/*
 * Offers GET endpoints that clear parts of the data cache in SlamCmsContext.Data.Cache. Invalidate
 * picks a region by name, and the other two actions clear cached queries. Each action answers with
 * {succeeded: true} as JSON when the first Accept type is application/json, and otherwise
 * redirects to the referrer.
 */
using System;
using System.Web.Mvc;
using SlamCms.Areas.Default.Controllers;
using SlamCms.Web;
using SlamCms.Web.Mvc;

namespace SlamCms.Areas.Admin.Controllers
{
	public class CacheController : AdminBaseController
	{
		readonly SlamCmsContext slamContext;

		public CacheController(SlamCmsContext slamContext)
		{
			this.slamContext = slamContext;
		}

		[HttpGet]
		[OutputCache(Duration = 0)]
		[AuthenticatedOnly(AuthenticatedOnly.Disabled)]
		public ActionResult Invalidate(string id)
		{
			// The id is matched without regard to case; a null id becomes empty and, like any
			// unknown name, clears nothing but still reports success.
			switch ((id ?? String.Empty).ToLowerInvariant())
			{
				case "tags":
					slamContext.Data.Cache.InvalidateTags();
					break;

				case "users":
					slamContext.Data.Cache.InvalidateUsers();
					break;

				case "core":
					slamContext.Data.Cache.InvalidateCore();
					break;
			}

			// Only the first Accept entry is checked: "application/json, text/html" gets JSON,
			// while "text/html, application/json" gets a redirect.
			if (Request.AcceptTypes != null
                && (Request.AcceptTypes[0] ?? String.Empty).Equals("application/json", StringComparison.InvariantCultureIgnoreCase))
			{
				return Json(new {succeeded = true}, JsonRequestBehavior.AllowGet);
			}
			return this.RedirectToReferer();
		}

		[OutputCache(Duration = 0)]
		[HttpGet]
		public ActionResult InvalidateContentItem(string id)
		{
			// Clears the cached queries, just as InvalidateAllQueries does.
			slamContext.Data.Cache.InvalidateQueries();

			if (Request.AcceptTypes != null
                && (Request.AcceptTypes[0] ?? String.Empty).Equals("application/json", StringComparison.InvariantCultureIgnoreCase))
			{
				return Json(new {succeeded = true}, JsonRequestBehavior.AllowGet);
			}
			return this.RedirectToReferer();
		}

		[OutputCache(Duration = 0)]
		[HttpGet]
		public ActionResult InvalidateAllQueries()
		{
			slamContext.Data.Cache.InvalidateQueries();

			if (Request.AcceptTypes != null
                && (Request.AcceptTypes[0] ?? String.Empty).Equals("application/json", StringComparison.InvariantCultureIgnoreCase))
			{
				return Json(new {succeeded = true}, JsonRequestBehavior.AllowGet);
			}
			return this.RedirectToReferer();
		}
	}
}
