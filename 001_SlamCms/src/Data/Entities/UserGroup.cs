using System;

namespace SlamCms.Data
{
	/// <summary>
	/// A group membership of a user (table UserGroup).
	/// </summary>
	public class UserGroup
	{
		public int UserId { get; set; }
		public int GroupId { get; set; }
	}
}
