/*
 * Stores tracking records (page hits, not-found requests and tag hits) and reads them back; each
 * click and user report is bounded by a site or zone and a from/to date range.
 */
using System;
using System.Collections.Generic;

namespace SlamCms.Data.Repositories
{
    public interface ITrackingRepository
    {
        IEnumerable<TrackNotFound> GetNotFound(string searchText);
        void ClearNotFound();
        void Save(IEnumerable<TrackPage> trackPages);
        void Save(IEnumerable<TrackNotFound> trackNotFounds);
        void Save(IEnumerable<TrackTagHit> trackTagHits);
        IEnumerable<ContentItemStatics> GetSiteContentItemClicks(Guid siteId, DateTime fromDate, DateTime toDate);
        IEnumerable<ContentItemStatics> GetContentItemClicksByZone(string zoneId, DateTime fromDate, DateTime toDate);
        /// <summary>
        /// Returns user ids as integers for the given zone and date range.
        /// </summary>
        IEnumerable<int> GetLoggedInUsersByZone(string zoneId, DateTime fromDate, DateTime toDate);
        IEnumerable<UsersAls> GetUsersALSByZone(string zoneId, DateTime fromDate, DateTime toDate);
    }
}
