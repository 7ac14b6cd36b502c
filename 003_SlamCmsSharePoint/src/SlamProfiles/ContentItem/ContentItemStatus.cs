using System;
using System.Linq;

namespace SlamCms.SharePoint.SlamProfiles.ContentItem
{
    /// <summary>
    /// A value of the items' "Publishing Status" field. StatusID is the row of table Status the item's
    /// ContentItem row is written with: a draft (new or modified) is 1 Draft, a draft submitted for
    /// approval 2 Pending, a published item 5 Live and a retired one 6 Retired.
    /// </summary>
    public class ContentItemStatus
    {
        public static readonly ContentItemStatus New = new ContentItemStatus(1, "New");
        public static readonly ContentItemStatus Modified = new ContentItemStatus(1, "Modified");
        public static readonly ContentItemStatus PendingApprovalNew = new ContentItemStatus(2, "Pending Approval New");
        public static readonly ContentItemStatus PendingApprovalModified = new ContentItemStatus(2, "Pending Approval Modified");
        public static readonly ContentItemStatus Live = new ContentItemStatus(5, "Live");
        public static readonly ContentItemStatus Retired = new ContentItemStatus(6, "Retired");

        ContentItemStatus(int statusId, string name)
        {
            StatusID = statusId;
            Name = name;
        }

        public int StatusID { get; private set; }
        public string Name { get; private set; }

        /// <summary>
        /// The status of that name, ignoring case; null for any other value.
        /// </summary>
        public static ContentItemStatus FromName(string name)
        {
            return new[] { New, Modified, PendingApprovalNew, PendingApprovalModified, Live, Retired }.FirstOrDefault(s => s.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public static explicit operator int(ContentItemStatus status)
        {
            if (status == null)
                throw new ArgumentNullException("status");

            return status.StatusID;
        }
    }
}
