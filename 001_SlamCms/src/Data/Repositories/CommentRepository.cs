/*
 * Reads comment data for one site using Dapper: either the comment rows themselves, or a count
 * along with the latest submission time. Both queries reach the site by joining comment to content
 * item, list and site, with the site id bound as the @siteID parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Dapper;

using SlamCms.Common;

namespace SlamCms.Data.Repositories
{
    public class CommentRepository
    {
        private readonly IDbConnection connection;

        public CommentRepository(IDbConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// The inner joins drop any comment whose content item, list, site or status row is
        /// missing. The status name is returned in the Status column.
        /// </summary>
        public IEnumerable<CommentResource> GetComments(Guid SiteId)
        {
            string query = @"   select C.CommentID, C.UserId, C.CreatedDate, C.PrimaryContentItemId as ContentItemId, C.Text, CS.Name as [Status]
                                from Comment C
                                inner join ContentItem CI on C.PrimaryContentItemId = CI.ContentItemID
                                inner join [SLAM].[List] L on CI.ListID = L.ListID
                                inner join [SLAM].[Site] S on L.SiteID = S.SiteID
                                inner join CommentStatus CS on C.CommentStatusID = CS.CommentStatusID
                                where S.SiteID = @siteID";

            var comments = connection.Query<CommentResource>(query, new { siteID = SiteId });

            return comments;
        }

        public IEnumerable<CommentsReview> GetCommentsCount(Guid SiteId)
        {
            // An aggregate with no GROUP BY returns exactly one row, even for a site with no
            // comments; in that case Comments is 0 and LastSubmitted is NULL.
            string query = @"   select COUNT(distinct C.CommentID) as Comments, MAX(C.CreatedDate) as LastSubmitted
                                from Comment C
                                inner join ContentItem CI on C.PrimaryContentItemId = CI.ContentItemID
                                inner join [SLAM].[List] L on CI.ListID = L.ListID
                                inner join [SLAM].[Site] S on L.SiteID = S.SiteID
                                where S.SiteID = @siteID";

            var data = connection.Query<CommentsReview>(query, new { siteID = SiteId });

            return data;
        }
    }
}
