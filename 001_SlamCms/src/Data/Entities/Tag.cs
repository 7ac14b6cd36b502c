using System;
using System.Collections.Generic;

namespace SlamCms.Data
{
	/// <summary>
	/// A tag (table Tag). Scopes lists the content types it applies to; Order is its popularity
	/// when tags are ordered by popularity.
	/// </summary>
	public class Tag
	{
		public Tag()
		{
			Scopes = new List<ContentType>();
		}

		public string TagId { get; set; }
		public string Identifier { get; set; }
		public string DisplayName { get; set; }
		public Guid ListItemId { get; set; }
		public int ListRelativeId { get; set; }
		public bool? RestrictAccess { get; set; }
		public bool? Featured { get; set; }
		public string Description { get; set; }
		public string PageContent { get; set; }
		public DateTime CreatedDate { get; set; }
		public DateTime ModifiedDate { get; set; }
		/// <summary>
		/// Hidden tags are left out of the tag menus (see RemoveHiddenTagsForTagMenu).
		/// </summary>
		public bool HideInTagMenu { get; set; }

		public List<ContentType> Scopes { get; set; }
		public int Order { get; set; }
	}
}
