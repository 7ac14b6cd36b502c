using System;
using System.Linq;
using System.Web.Mvc;
using SlamCms.Areas.Default.Controllers;
using SlamCms.Common;
using SlamCms.Data;
using SlamCms.Data.Repositories;
using SlamCms.Web;

namespace SlamCms.Areas.Admin.Controllers
{
	/// <summary>
	/// The URL manager: lists, adds, edits and deletes the URL handlers (a URL answered with a
	/// status code and, for redirects, a target URL).
	/// </summary>
	public class UrlHandlerController : AdminBaseController
	{
		private readonly IUrlHandlerRepository _repository;
		private readonly SlamCmsContext _slamCmsContext;

		public UrlHandlerController(IUrlHandlerRepository repository, SlamCmsContext slamCmsContext)
		{
			_repository = repository;
			_slamCmsContext = slamCmsContext;
		}

		[HttpGet]
		public ActionResult Index()
		{
			return View(_repository.GetAll().OrderBy(x => x.Url).ToList());
		}

		[HttpGet]
		public ActionResult Add()
		{
			return View("Edit", new UrlHandler { StatusCode = 301 });
		}

		[HttpPost]
		public ActionResult Add([Bind(Include = "Url,StatusCode,RedirectUrl")] UrlHandler urlHandler)
		{
			if (!Validate(urlHandler))
				return View("Edit", urlHandler);

			var now = DateTime.Now;
			urlHandler.CreatedDate = now;
			urlHandler.CreatedByUserId = CurrentUserId();
			urlHandler.ModifiedDate = now;
			urlHandler.ModifiedByUserId = CurrentUserId();
			_repository.Save(urlHandler);

			return RedirectToAction("Index");
		}

		[HttpGet]
		public ActionResult Edit(int id)
		{
			var urlHandler = _repository.Get(id);
			if (urlHandler == null)
				return HttpNotFound();

			return View(urlHandler);
		}

		/// <summary>
		/// The repository only inserts, so an edit replaces the row: the old one is removed and the
		/// edited handler is saved as a new row that keeps the creation date and user.
		/// </summary>
		[HttpPost]
		public ActionResult Edit(int id, [Bind(Include = "Url,StatusCode,RedirectUrl")] UrlHandler urlHandler)
		{
			var existing = _repository.Get(id);
			if (existing == null)
				return HttpNotFound();

			urlHandler.UrlHandlerId = id;
			if (!Validate(urlHandler))
				return View(urlHandler);

			urlHandler.CreatedDate = existing.CreatedDate;
			urlHandler.CreatedByUserId = existing.CreatedByUserId;
			urlHandler.ModifiedDate = DateTime.Now;
			urlHandler.ModifiedByUserId = CurrentUserId();
			_repository.Remove(id);
			_repository.Save(urlHandler);

			return RedirectToAction("Index");
		}

		[HttpPost]
		public ActionResult Delete(int id)
		{
			_repository.Remove(id);
			return RedirectToAction("Index");
		}

		/// <summary>
		/// A URL is required; redirects (3xx) need a target URL.
		/// </summary>
		private bool Validate(UrlHandler urlHandler)
		{
			if (urlHandler.Url.IsNullOrWhiteSpace())
				ModelState.AddModelError("Url", "The URL is required.");
			if (urlHandler.StatusCode < 100 || urlHandler.StatusCode > 599)
				ModelState.AddModelError("StatusCode", "The status code must be an HTTP status code.");
			else if (urlHandler.StatusCode >= 300 && urlHandler.StatusCode < 400 && urlHandler.RedirectUrl.IsNullOrWhiteSpace())
				ModelState.AddModelError("RedirectUrl", "A redirect needs the URL to redirect to.");

			return ModelState.IsValid;
		}

		private int CurrentUserId()
		{
			return _slamCmsContext.User != null ? _slamCmsContext.User.UserId : 0;
		}
	}
}
