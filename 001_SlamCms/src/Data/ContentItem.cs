using System;
using System.Collections.Generic;
using System.Linq;

namespace SlamCms.Data
{
	/// <summary>
	/// Base class of every content type. Each public settable property of a simple type is a
	/// column of table ContentItem (see ContentTypeCollection.GetProperties); FeatureLevel is the
	/// computed column of a query and the reference properties are filled from the cached
	/// collections of the DataContext.
	/// </summary>
	public class ContentItem
	{
		public ContentItem()
		{
			Tags = new List<Tag>();
		}

		// columns
		public string ContentItemId { get; set; }
		public string PrimaryContentItemId { get; set; }
		public Guid ListId { get; set; }
		public int ListRelativeId { get; set; }
		public string ContentTypeId { get; set; }
		public int StatusID { get; set; }
		public string ReferenceTitle { get; set; }
		public string Slug { get; set; }
		public string Url { get; set; }
		public string FrontEndUrl { get; set; }
		public DateTime CreatedDate { get; set; }
		public DateTime ModifiedDate { get; set; }
		public int CreatedByUserId { get; set; }
		public int ModifiedByUserId { get; set; }
		public int? VerifiedByUserId { get; set; }
		public DateTime? VerifiedDate { get; set; }
		public DateTime? ExpirationDate { get; set; }

		/// <summary>
		/// Feature level on the location or tag the query orders by; -10 when not featured.
		/// </summary>
		public int FeatureLevel { get; set; }

		// references
		public ContentItemStatus Status { get; set; }
		public List List { get; set; }
		public ContentType ContentType { get; set; }
		public User CreatedByUser { get; set; }
		public User ModifiedByUser { get; set; }
		public User VerifiedByUser { get; set; }
		public List<Tag> Tags { get; set; }

		/// <summary>
		/// True for the statuses a draft query returns: Draft, Pending, ReadyToPublish and
		/// PendingContentEntry.
		/// </summary>
		public bool IsDraft()
		{
			return ContentItemStatus.DraftStatuses.Any(s => s.StatusID == StatusID);
		}
	}
}
