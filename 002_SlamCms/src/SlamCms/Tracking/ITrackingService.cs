/*
 * Declares tracking calls for the current page, a named page, missing URLs and tag hits.
 */
namespace SlamCms.Tracking {

	public interface ITrackingService {
		void TrackCurrentPage();
		void TrackPage(string what, string how, string contentItemId);
		void TrackNotFound(string url);
		void TrackTagHits(string[] tagIdentifiers);
	}
}
