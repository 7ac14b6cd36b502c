namespace SlamCms.SharePoint.Publishing.Data
{
    /// <summary>
    /// The SQL of the redirection service: {0} is the data schema of the SLAM mapping, {1} the
    /// content item's SLAM id (escaped by the caller).
    /// </summary>
    public static class Queries
    {
        public const string RetrieveContentItemLocation =
            @"select ci.ListRelativeID, ci.ListID, l.SiteID, s.SiteCollectionID
from [{0}].[ContentItem] ci
inner join [SLAM].[List] l on l.ListID = ci.ListID
inner join [SLAM].[Site] s on s.SiteID = l.SiteID
where ci.ContentItemID = '{1}'";

        public const string RetrieveEditFormUrlForContentItem =
            @"select l.EditFormUrl + '?ID=' + cast(ci.ListRelativeID as nvarchar(10))
from [{0}].[ContentItem] ci
inner join [SLAM].[List] l on l.ListID = ci.ListID
where ci.ContentItemID = '{1}'";
    }
}
