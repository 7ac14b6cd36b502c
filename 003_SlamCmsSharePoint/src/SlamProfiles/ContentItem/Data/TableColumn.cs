/*
 * Holds a column's name and data type as plain strings, with no validation or behaviour of its
 * own.
 */
namespace SlamCms.SharePoint.SlamProfiles.ContentItem.Data
{
    using SlamCms.SharePoint.SlamProfiles.ContentItem;

    using Slam.SharePoint;

    internal class TableColumn
    {
        public string Name { get; set; }

        public string DataType { get; set; }
    }
}
