/*
 * Data classes for content item sync results. ContentItemSyncStatus holds identifying strings plus
 * three boolean flags. ContentItemSyncStatusReport holds the same strings without the flags, and
 * ContentItemSyncStatusFixedReport adds NewEditLink.
 */
namespace SlamCms.SharePoint.UtilityPages
{
    public class ContentItemSyncStatus
    {
        public string ContentItemID { get; set; }
        public string Title { get; set; }
        public string Status { get; set; }
        public string SharePointStatus { get; set; }
        public string EditLink { get; set; }

        public bool Missing { get; set; }
        public bool ListIDMismatch { get; set; }
        public bool ListRelativeIDMismatch { get; set; }


        /// <summary>
        /// Leaves every flag false and every string null.
        /// </summary>
        public ContentItemSyncStatus()
        {

        }

        /// <summary>
        /// Sets only the three flags; the string properties stay null until they are assigned.
        /// </summary>
        public ContentItemSyncStatus(bool Missing, bool ListIDMismatch, bool ListRelativeIDMismatch)
        {
            this.Missing = Missing;
            this.ListRelativeIDMismatch = ListRelativeIDMismatch;
            this.ListIDMismatch = ListIDMismatch;
        }
    }

    public class ContentItemSyncStatusReport 
    {
        public string ContentItemID { get; set; }
        public string Title { get; set; }
        public string Status { get; set; }
        public string SharePointStatus { get; set; }
        public string EditLink { get; set; }
    }

    public class ContentItemSyncStatusFixedReport : ContentItemSyncStatusReport
    {
        /// <summary>
        /// Sits beside the inherited EditLink, so one row carries both links.
        /// </summary>
        public string NewEditLink { get; set; }
    }
    
}
