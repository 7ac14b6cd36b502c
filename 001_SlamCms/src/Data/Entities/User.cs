using System;
using System.Collections.Generic;
using System.Linq;

namespace SlamCms.Data
{
	/// <summary>
	/// A user (table User) with the groups it belongs to and the tags it owns.
	/// </summary>
	public class User
	{
		/// <summary>
		/// The name of the site administrators group. The user synchronisation on the SharePoint
		/// side stores that group under long.MaxValue as text.
		/// </summary>
		public static readonly string AdministratorsGroupName = long.MaxValue.ToString();

		public User()
		{
			Groups = new List<Group>();
			OwnedTags = new List<Tag>();
		}

		public int UserId { get; set; }
		public string UserName { get; set; }
		public string Name { get; set; }
		public string Email { get; set; }
		public string Language { get; set; }
		public Guid? MembershipId { get; set; }

		public List<Group> Groups { get; set; }
		public List<Tag> OwnedTags { get; set; }

		/// <summary>
		/// True when the user belongs to the site administrators group.
		/// </summary>
		public bool IsAdministrator()
		{
			return Groups != null && Groups.Any(g => g != null && g.Name == AdministratorsGroupName);
		}
	}
}
