/*
 * Two plain data holders with no behaviour: one names a list and an item's number within it, the
 * other places a content item by list, site and site collection.
 */
using System;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using Microsoft.SharePoint;
using Slam.Configuration;
using System.Web;
using System.Data.Common;
using Slam.SharePoint;

namespace SlamCms.SharePoint.Publishing.Services
{
    public class RedirectionItem
    {
        public string ListId { get; set; }
        public int ListRelativeId { get; set; }
    }

    public class ContentItemLocation
    {
        public int ListRelativeID { get; set; }
        public Guid ListID { get; set; }
        public Guid SiteID { get; set; }
        public Guid SiteCollectionID { get; set; }
    }
}
