using System;

namespace SlamCms.Data
{
	/// <summary>
	/// A tag owned by a user (table TagOwner).
	/// </summary>
	public class TagOwner
	{
		public int UserId { get; set; }
		public string TagId { get; set; }
	}
}
