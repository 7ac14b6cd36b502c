using System;
using System.Linq;
using System.Web;
using SlamCms.Common;
using SlamCms.Data;
using SlamCms.Data.Repositories;
using SlamCms.Web;

namespace SlamCms.Tracking
{
	/// <summary>
	/// Records the current request's visitor activity through the tracking repository. A visit is
	/// the browser session: its id is kept in the "_t" cookie, set on the first tracked request.
	/// The user is the signed-in SlamCms user, if any; the referrer is the request's. Nothing is
	/// recorded when the environment setting "Tracking" is false.
	/// </summary>
	public class TrackingService : ITrackingService
	{
		private readonly HttpContextBase _httpContext;
		private readonly ITrackingRepository _trackingRepository;
		private readonly SlamCmsContext _slamCmsContext;

		public TrackingService(HttpContextBase httpContext, ITrackingRepository trackingRepository, SlamCmsContext slamCmsContext)
		{
			_httpContext = httpContext;
			_trackingRepository = trackingRepository;
			_slamCmsContext = slamCmsContext;
		}

		/// <summary>
		/// Tracks the requested URL. How the visitor got here is the "_tt" cookie the tracking
		/// script sets when a link is clicked; the content item is the route's contentItemId.
		/// </summary>
		public void TrackCurrentPage()
		{
			var request = _httpContext.Request;
			string contentItemId = null;
			if (request.RequestContext != null && request.RequestContext.RouteData != null)
			{
				var value = request.RequestContext.RouteData.Values["contentItemId"];
				contentItemId = value != null ? value.ToString() : null;
			}

			var how = _slamCmsContext.CookieManager.Get(Constants.Cookies.TrackingType);
			TrackPage(request.RawUrl, how.IsNullOrEmpty() ? null : HttpUtility.UrlDecode(how), contentItemId);
		}

		public void TrackPage(string what, string how, string contentItemId)
		{
			if (!IsEnabled())
				return;

			var trackPage = new TrackPage
			{
				TrackPageId = Guid.NewGuid(),
				TrackVisitId = GetTrackVisitId(),
				UserId = GetUserId(),
				What = what,
				How = how,
				Referrer = GetReferrer(),
				ContentItemId = contentItemId,
				Date = DateTime.Now
			};
			_trackingRepository.Save(new[] { trackPage });
		}

		public void TrackNotFound(string url)
		{
			if (!IsEnabled())
				return;

			_trackingRepository.Save(new[] { SlamCms.Data.TrackNotFound.Create(GetUserId(), url, GetReferrer()) });
		}

		/// <summary>
		/// One hit per tag identifier; the repository skips identifiers of unknown tags and tags
		/// already hit in this visit.
		/// </summary>
		public void TrackTagHits(string[] tagIdentifiers)
		{
			if (!IsEnabled() || tagIdentifiers == null || tagIdentifiers.Length == 0)
				return;

			var trackVisitId = GetTrackVisitId();
			var userId = GetUserId();
			var referrer = GetReferrer();
			var date = DateTime.Now;
			var trackTagHits = tagIdentifiers
				.Where(x => !x.IsNullOrWhiteSpace())
				.Distinct(StringComparer.OrdinalIgnoreCase)
				.Select(x => new TrackTagHit
				{
					TrackTagHitId = Guid.NewGuid(),
					TrackVisitId = trackVisitId,
					TagIdentifier = x,
					UserId = userId,
					Referrer = referrer,
					Date = date
				})
				.ToList();
			_trackingRepository.Save(trackTagHits);
		}

		private static bool IsEnabled()
		{
			return ConfigurationHelpers.GetEnvironmentSetting(Constants.Settings.TrackingEnabled, true);
		}

		/// <summary>
		/// The visit id from the "_t" cookie; a missing or unreadable one starts a new visit,
		/// whose id is written back as a session cookie.
		/// </summary>
		private Guid GetTrackVisitId()
		{
			var cookieManager = _slamCmsContext.CookieManager;
			Guid trackVisitId;
			if (Guid.TryParse(cookieManager.Get(Constants.Cookies.TrackVisitId) ?? string.Empty, out trackVisitId))
				return trackVisitId;

			trackVisitId = Guid.NewGuid();
			cookieManager.Set(Constants.Cookies.TrackVisitId, trackVisitId.ToString("N"));
			return trackVisitId;
		}

		private int? GetUserId()
		{
			var user = _slamCmsContext.User;
			return user != null ? (int?)user.UserId : null;
		}

		private string GetReferrer()
		{
			var referrer = _httpContext.Request.UrlReferrer;
			return referrer != null ? referrer.ToString() : null;
		}
	}
}
