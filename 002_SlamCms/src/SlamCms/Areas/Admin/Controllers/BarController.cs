/*
 * Drives the administration bar shown on site pages. Index renders the bar's partial only when the
 * context's AdministrationBar is visible. IndexHtml fills a BarIndexViewModel from that bar, the
 * current user and the environment's admin URL, and returns it as embedded JavaScript markup.
 * Open, TogglePreviewMode and Close change the "_ab" and "_pm" cookies through one cookie manager,
 * then redirect to the referring page (Open can go to the admin URL instead).
 */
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
			// The cookie manager is taken once from the context's HttpContext, so every action
			// below writes cookies through this same instance.
			_cookieManager = slamCmsContext.HttpContext.GetCookieManager();
		}

		[ChildActionOnly]
		public ActionResult Index()
		{
			// A hidden bar yields an EmptyResult, so the child action adds nothing to the parent
			// page.
			if (!_slamCmsContext.AdministrationBar.Visible)
				return new EmptyResult();

			return PartialView();
		}

		/// <summary>
		/// The bar's markup as a JavaScript string, which Bar/Index prepends to the page's body.
		/// </summary>
		[ChildActionOnly]
		public ActionResult IndexHtml()
		{
			var bar = _slamCmsContext.AdministrationBar;
			var model = new BarIndexViewModel
			{
				ShowLogo = true,
				UserName = _slamCmsContext.User != null ? _slamCmsContext.User.Name : null,
				AdminUrl = ConfigurationManager.Environment.DefaultApplication.AdminUrl,
				PreviewMode = bar.PreviewMode
			};

			var contentItem = bar.ContentItem;
			if (contentItem != null)
			{
				// A null CustomCanEdit falls back to editing allowed, and a null CustomEditUrl
				// falls back to the standard edit URL for the item.
				var info = new ContentItemInfo
				{
					ContentItemId = contentItem.ContentItemId,
					IsDraft = contentItem.IsDraft(),
					CanEdit = bar.CustomCanEdit ?? true,
					EditUrl = bar.CustomEditUrl ?? Url.ContentItemEdit(contentItem),
					MenuItems = bar.MenuItems
				};

				// The expiration box shows when expiration is on and the item has a date.
				if (ConfigurationHelpers.GetEnvironmentSetting("ContentExpiration.Enabled", true) && contentItem.ExpirationDate.HasValue)
				{
					info.ShowExpirationBox = true;
					info.ExpirationDate = contentItem.ExpirationDate.Value;
					// An expiration at or before the current local time counts as expired; for
					// example, a date equal to now already reads "Expired on".
					info.Expired = info.ExpirationDate <= DateTime.Now;
					info.ExpirationMessage = info.Expired ? "Expired on" : "Expires on";
				}

				model.ContentItem = info;
			}

			return this.JavascriptEmbeddedHtml("IndexHtml", model);
		}

		[HttpGet]
		public ActionResult Open(bool? goToAdmin)
		{
			_cookieManager.Set("_ab");

			// A missing goToAdmin (null) counts as false, so the visitor goes back to the
			// referrer.
			if (goToAdmin.GetValueOrDefault())
				return Redirect(ConfigurationManager.Environment.DefaultApplication.AdminUrl);

			return this.RedirectToReferer();
		}

		[HttpGet]
		[OutputCache(Duration = 0)]
		public ActionResult TogglePreviewMode()
		{
			// Flips the preview-mode cookie; Duration 0 keeps the response out of the output
			// cache, so each click reaches this action.
			_cookieManager.Toggle("_pm");
			return this.RedirectToReferer();
		}

		[HttpGet]
		[OutputCache(Duration = 0)]
		public ActionResult Close()
		{
			// Closing removes the preview-mode cookie too, then writes "0" to "_ab" with the same
			// trailing flags.
			_cookieManager.Remove("_pm", true, false);
			_cookieManager.Set("_ab", "0", true, false);
			return this.RedirectToReferer();
		}
	}
}
