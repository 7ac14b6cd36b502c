using System;
using System.Collections.Generic;

namespace SlamCms.Data
{
	/// <summary>
	/// A row of table Status and, through the static instances, the known status ids. The ids
	/// follow the order of the workflow: 1 Draft, 2 Pending, 3 ReadyToPublish,
	/// 4 PendingContentEntry, 5 Live, 6 Retired (6 is the id the SharePoint side sets on items no
	/// longer found in SharePoint).
	/// </summary>
	public class ContentItemStatus
	{
		public static readonly ContentItemStatus Draft = new ContentItemStatus(1, "Draft");
		public static readonly ContentItemStatus Pending = new ContentItemStatus(2, "Pending");
		public static readonly ContentItemStatus ReadyToPublish = new ContentItemStatus(3, "ReadyToPublish");
		public static readonly ContentItemStatus PendingContentEntry = new ContentItemStatus(4, "PendingContentEntry");
		public static readonly ContentItemStatus Live = new ContentItemStatus(5, "Live");
		public static readonly ContentItemStatus Retired = new ContentItemStatus(6, "Retired");

		/// <summary>
		/// The statuses of content not published yet.
		/// </summary>
		public static readonly IEnumerable<ContentItemStatus> DraftStatuses = new[] { Draft, Pending, ReadyToPublish, PendingContentEntry };

		public ContentItemStatus()
		{
		}

		public ContentItemStatus(int statusId, string name)
		{
			StatusID = statusId;
			Name = name;
		}

		public int StatusID { get; set; }
		public string Name { get; set; }

		public static explicit operator int(ContentItemStatus status)
		{
			if (status == null)
				throw new ArgumentNullException("status");

			return status.StatusID;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
