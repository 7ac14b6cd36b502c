using System;

namespace SlamCms.Data
{
	/// <summary>
	/// The average length of stay of a user's visits, in minutes (tracking reports).
	/// </summary>
	public class UsersAls
	{
		public int UserId { get; set; }
		public int ALS { get; set; }
	}
}
