/*
 * Carries the identifiers and names that locate one SharePoint list item, from site collection
 * down to the item, plus an elevation flag and a scope string.
 */
using System;

namespace SlamCms.SharePoint.Core
{
    public class SharePointItem
    {
        /// <summary>
        /// All four Guid identifiers start as Guid.Empty, while the strings stay null and
        /// ListRelativeId stays zero until set.
        /// </summary>
        public SharePointItem()
        {
            this.SiteCollectionId = Guid.Empty;
            this.SiteId = Guid.Empty;
            this.ListId = Guid.Empty;
            this.ListItemId = Guid.Empty;
            
        }
        public bool AccessWithElevatedPrivileges { get; set; }
        public string MonitoredScope { get; set; }
        public Guid SiteCollectionId { get; set; }
        public Guid SiteId { get; set; }
        public Guid ListId { get; set; }
        public Guid ListItemId { get; set; }
        public string SiteCollectionUrl { get; set; }
        public string SiteName { get; set; }
        public string ListName { get; set; }
        public int ListRelativeId { get; set; }
        public string SlamId { get; set; }
    }
}
