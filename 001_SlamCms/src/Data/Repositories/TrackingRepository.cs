/*
 * Reads and writes site tracking tables through Dapper on one injected connection: not-found
 * records, page views, tag hits and visits. Each Save passes a sequence as the parameter, so
 * Dapper runs the batch once per element, and the page and tag batches make sure the TrackVisit
 * row exists before adding the child row. The report queries cover a day range whose end day is
 * included and count only views tied to a user.
 */
using Dapper;
using SlamCms.Common;
using SlamCms.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SlamCms.Data.Repositories
{
    public class TrackingRepository : ITrackingRepository
    {
        private readonly IDbConnection connection;

        public TrackingRepository(IDbConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// A null or empty searchText returns every row. Otherwise the text is bound as a parameter
        /// and wrapped in wildcards inside SQL, so it matches anywhere in the Url. Newest rows come
        /// first, with ties broken by higher Count.
        /// </summary>
        public IEnumerable<TrackNotFound> GetNotFound(string searchText)
        {
            string sql = "select * from [dbo].[TrackNotFound] with (nolock)";

            if (!searchText.IsNullOrEmpty())
            {
                sql += " where [Url] like '%' + @searchText + '%'";
            }

            sql += " order by [Date] desc, [Count] desc";

            return connection.Query<TrackNotFound>(sql, new { searchText = searchText });
        }

        public void ClearNotFound()
        {
            connection.Execute("delete from [dbo].[TrackNotFound]", new { });
        }

        /// <summary>
        /// For each page, the visit is created if it is missing, using the page's user, date and
        /// referrer; otherwise only its UserId is refreshed. The page row is then inserted.
        /// </summary>
        public void Save(IEnumerable<TrackPage> trackPages)
        {
            connection.Execute(
                @"if not exists (select 1 from TrackVisit with (nolock) where TrackVisitId = @TrackVisitId)
									insert into TrackVisit (TrackVisitId, UserId, CreatedDate, Referrer) values (@TrackVisitId, @UserId, @Date, @Referrer)
								 else
									update TrackVisit set UserId = @UserId where TrackVisitId = @TrackVisitId
		
								 insert into TrackPage (TrackPageId, TrackVisitId, What, Date, How, Referrer, ContentItemId) 
									values (@TrackPageId, @TrackVisitId, @What, @Date, @How, @Referrer, @ContentItemId)"
            , trackPages);
        }

        /// <summary>
        /// Url and Referrer together identify a row. A repeat adds one to Count and moves Date
        /// forward, while a first occurrence is inserted with the item's own Count.
        /// </summary>
        public void Save(IEnumerable<TrackNotFound> trackNotFounds)
        {
            connection.Execute(@"if exists (select 1 from TrackNotFound with (nolock) where Url = @Url and Referrer = @Referrer) 
									update TrackNotFound set Count = Count + 1, Date = @Date where Url = @Url and Referrer = @Referrer
								 else
									insert into TrackNotFound (Url, Date, Referrer, UserId, Count) 
									values (@Url, @Date, @Referrer, @UserId, @Count)"
            , trackNotFounds);
        }

        public void Save(IEnumerable<TrackTagHit> trackTagHits)
        {
            // Projects each hit to just the six values that the batch binds.
            var truncated = trackTagHits.Select(x => new
            {
                x.TrackTagHitId,
                x.TrackVisitId,
                x.TagIdentifier,
                x.Date,
                x.Referrer,
                x.UserId
            });

            // An identifier with no Tag row leaves @TagId null, and the whole element is skipped,
            // visit included. A second hit for the same visit and tag is ignored, so each pair is
            // stored at most once.
            connection.Execute(
                @"declare @TagId varchar(25)
								 set @TagId = null
								 select @TagId = TagID from Tag with (nolock) where Identifier = @TagIdentifier
								 
								 if (@TagId is not null) begin
									 if not exists (select 1 from TrackVisit with (nolock) where TrackVisitId = @TrackVisitId)
										insert into TrackVisit (TrackVisitId, UserId, CreatedDate, Referrer) values (@TrackVisitId, @UserId, @Date, @Referrer)
									 else
										update TrackVisit set UserId = @UserId where TrackVisitId = @TrackVisitId
								
									 if not exists (select 1 from TrackTagHit with (nolock) where TrackVisitId = @TrackVisitId and TagId = @TagId) begin 
										 insert into TrackTagHit (TrackTagHitId, TrackVisitId, TagId, Date) 
										 values (@TrackTagHitId, @TrackVisitId, @TagId, @Date)
									 end
								 end"
            , truncated);
        }

        /// <summary>
        /// Counts page views per user for content items whose list belongs to the site. Although
        /// the joins are right joins, the filters on TP.Date and TV.UserID keep only rows that have
        /// a page view by a known user.
        /// </summary>
        public IEnumerable<ContentItemStatics> GetSiteContentItemClicks(Guid siteId, DateTime fromDate, DateTime toDate)
        {

            var sql = @"  select distinct TV.UserID as UserId, COUNT(TP.[TrackPageID])as clicks
							   from [TrackPage] TP 
							   inner join [TrackVisit] TV on TV.[TrackVisitID] = TP.[TrackVisitID]
							   right join [ContentItem] CI on TP.ContentItemId = CI.ContentItemID
							   right join [SLAM].[List] L on CI.ListID = L.ListID    
							   where L.[SiteID] =  @siteID
							   and TP.[Date] >= @fromDate and TP.[Date] < @toDate
							   and TV.UserID is not null
							   group by TV.UserID";

            // The range runs from midnight of fromDate up to, but not including, midnight after
            // toDate. A toDate at 15:30 becomes midnight of the next day, so all of toDate's day
            // is counted.
            var result = connection.Query<ContentItemStatics>(sql, new { siteID = siteId, fromDate = fromDate.Date, toDate = toDate.AddDays(1).Date });
            return result;
        }

        /// <summary>
        /// Gives the same count as the site query, but over every site linked to the zone through
        /// ZoneSite.
        /// </summary>
        public IEnumerable<ContentItemStatics> GetContentItemClicksByZone(string zoneId, DateTime fromDate, DateTime toDate)
        {
            //return data grouped by UserId, All Clicks!
            var sql = @"  select distinct TV.UserID as UserId, COUNT(TP.[TrackPageID])as clicks
							   from [TrackPage] TP 
							   inner join [TrackVisit] TV on TV.[TrackVisitID] = TP.[TrackVisitID]
							   right join [ContentItem] CI on TP.ContentItemId = CI.ContentItemID
							   right join [SLAM].[List] L on CI.ListID = L.ListID
							   right join [SLAM].[Site] S on L.SiteID = S.SiteID
							   right join [ZoneSite] Z on Z.SiteID = S.SiteID
							   where TP.[Date] >= @fromDate and TP.[Date]<@toDate 
							   and TV.UserID is not null
							   and Z.ZoneID = @zoneId
							   group by TV.UserID";

            var result = connection.Query<ContentItemStatics>(sql, new { zoneId = zoneId, fromDate = fromDate.Date, toDate = toDate.AddDays(1).Date });
            return result;
        }

        /// <summary>
        /// Returns each user with at least one page view on a zone site in the range, listed once,
        /// in ascending order.
        /// </summary>
        public IEnumerable<int> GetLoggedInUsersByZone(string zoneId, DateTime fromDate, DateTime toDate)
        {
            var sql = @"   select distinct TV.UserID as UserID
								from [TrackPage] TP 
								inner join [TrackVisit] TV on TV.[TrackVisitID] = TP.[TrackVisitID]
								right join [ContentItem] CI on TP.ContentItemId = CI.ContentItemID
								right join [SLAM].[List] L on CI.ListID = L.ListID
								right join [SLAM].[Site] S on L.SiteID = S.SiteID
								right join [ZoneSite] Z on Z.SiteID = S.SiteID
								where TP.[Date] >= @fromDate and TP.[Date]<@toDate 
								and Z.ZoneID = @zoneId
								and TV.UserID is not null
								order by TV.UserID";

            var result = connection.Query<int>(sql, new { zoneId = zoneId, fromDate = fromDate.Date, toDate = toDate.AddDays(1).Date });
            return result;
        }

        /// <summary>
        /// ALS is each user's average visit length in whole minutes. The inner query takes, for
        /// each visit, the minutes between its first and last page view, so a one-page visit gives
        /// 0. The outer query averages these per user with an integer AVG, so visits of 25 and 0
        /// minutes give 12.
        /// </summary>
        public IEnumerable<UsersAls> GetUsersALSByZone(string zoneId, DateTime fromDate, DateTime toDate)
        {
            var sql = @"   select UserId, AVG(mins) ALS
									from (select TV.UserID UserID, TP.TrackVisitID, DATEDIFF(n, min(date), max(date)) mins
											from TrackPage TP
											inner join [TrackVisit] TV on TV.[TrackVisitID] = TP.TrackVisitID
											right join [ContentItem] CI on TP.ContentItemId = CI.ContentItemID
											right join [SLAM].[List] L on CI.ListID = L.ListID
											right join [SLAM].[Site] S on L.SiteID = S.SiteID
											right join [ZoneSite] Z on Z.SiteID = S.SiteID
											where TP.[Date] >= @fromDate and TP.[Date]<@toDate 
											and TV.UserID is not null
											and Z.ZoneID = @zoneId
											group by TP.TrackVisitID, TV.UserID) as temp
											group by UserId";

            var result = connection.Query<UsersAls>(sql, new { zoneId = zoneId, fromDate = fromDate.Date, toDate = toDate.AddDays(1).Date });
            return result;
        }
    }
}
