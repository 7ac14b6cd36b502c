// Stand-in for SharePoint 2010's users, groups and permissions (Microsoft.SharePoint): SPPrincipal, SPUser,
// SPGroup, their collections, SPRoleDefinition(Collection), SPRoleAssignment(Collection),
// SPRoleDefinitionBindingCollection and SPBasePermissions. A site collection keeps its users and groups; a web
// its role assignments (a web without unique permissions uses its parent's), and web.Groups are the groups
// assigned there. The system account (SHAREPOINT\system) is a site administrator and holds every permission.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Microsoft.SharePoint
{
	public abstract class SPPrincipal
	{
		static int lastId;
		protected SPPrincipal() { ID = Interlocked.Increment(ref lastId); }
		public int ID { get; private set; }
		public string Name { get; set; }
		public virtual string LoginName { get { return Name; } }
		/// <summary>
		/// This Update does nothing, so a change to Name or another property takes effect at once.
		/// SharePoint stores principal changes only when Update is called.
		/// </summary>
		public virtual void Update() { }
	}

	public class SPUser : SPPrincipal
	{
		readonly string login;

		internal SPUser(string loginName, string name, string email)
		{
			login = loginName; Name = name; Email = email ?? "";
			IsSiteAdmin = loginName.Equals(@"SHAREPOINT\system", StringComparison.OrdinalIgnoreCase);
		}

		public override string LoginName { get { return login; } }
		public string Email { get; set; }
		public bool IsSiteAdmin { get; set; }
		internal readonly List<SPGroup> memberOf = new List<SPGroup>();
	}

	public class SPGroup : SPPrincipal
	{
		readonly List<SPUser> users = new List<SPUser>();
		internal SPGroup(string name) { Name = name; }

		public SPUserCollection Users { get { return new SPUserCollection(users); } }

		public void AddUser(SPUser user)
		{
			if (users.Contains(user)) return;
			users.Add(user); user.memberOf.Add(this);
		}

		public void RemoveUser(SPUser user) { users.Remove(user); user.memberOf.Remove(this); }
	}

	public class SPUserCollection : SPBaseCollection
	{
		readonly List<SPUser> users;
		internal SPUserCollection() { users = new List<SPUser>(); }
		internal SPUserCollection(IEnumerable<SPUser> view) { users = view.ToList(); }
		protected override IList Items { get { return users; } }

		internal SPUser Find(string loginName) { return users.FirstOrDefault(u => u.LoginName.Equals(loginName, StringComparison.OrdinalIgnoreCase)); }
		internal void AddUser(SPUser u) { users.Add(u); }

		public SPUser this[string loginName]
		{
			get { var u = Find(loginName); if (u == null) throw new SPException("User cannot be found."); return u; }
		}

	}

	public class SPGroupCollection : SPBaseCollection
	{
		readonly List<SPGroup> groups;
		internal SPGroupCollection() { groups = new List<SPGroup>(); }
		internal SPGroupCollection(IEnumerable<SPGroup> view) { groups = view.ToList(); }
		protected override IList Items { get { return groups; } }

		public SPGroup this[string name]
		{
			get
			{
				var g = groups.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
				if (g == null) throw new SPException("Group cannot be found.");
				return g;
			}
		}

		/// <summary>
		/// The owner and description arguments are ignored in this stub. SharePoint makes the owner
		/// the group's owner and stores the description on the new group.
		/// </summary>
		public void Add(string name, SPPrincipal owner, SPUser defaultUser, string description)
		{
			if (groups.Any(g => g.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
				throw new SPException("The specified name is already in use.");
			var group = new SPGroup(name);
			if (defaultUser != null) group.AddUser(defaultUser);
			groups.Add(group);
		}

	}

	public class SPRoleDefinition
	{
		public SPRoleDefinition() { }
		public SPRoleDefinition(SPRoleDefinition roleDefinition)
		{
			Name = roleDefinition.Name; Description = roleDefinition.Description; BasePermissions = roleDefinition.BasePermissions;
		}

		public string Name { get; set; }
		public string Description { get; set; }
		public SPBasePermissions BasePermissions { get; set; }
	}

	public class SPRoleDefinitionCollection : SPBaseCollection
	{
		readonly SPWeb web;
		List<SPRoleDefinition> defs = new List<SPRoleDefinition>();
		internal SPRoleDefinitionCollection(SPWeb web) { this.web = web; }
		protected override IList Items { get { return defs; } }

		internal void AddDefaults()
		{
			// These masks hold far fewer bits than SharePoint's permission levels of the same
			// names. For example, SharePoint's Read also includes rights such as BrowseUserInfo
			// and UseClientIntegration, so permission checks may pass there and fail here.
			const SPBasePermissions read = SPBasePermissions.ViewListItems | SPBasePermissions.OpenItems | SPBasePermissions.ViewVersions
				| SPBasePermissions.Open | SPBasePermissions.ViewPages | SPBasePermissions.ViewFormPages;
			const SPBasePermissions contribute = read | SPBasePermissions.AddListItems | SPBasePermissions.EditListItems | SPBasePermissions.DeleteListItems;
			Add(new SPRoleDefinition { Name = "Full Control", Description = "Has full control.", BasePermissions = SPBasePermissions.FullMask });
			Add(new SPRoleDefinition { Name = "Design", Description = "Can view, add, update, delete, approve, and customize.", BasePermissions = contribute | SPBasePermissions.ApproveItems | SPBasePermissions.ManageLists });
			Add(new SPRoleDefinition { Name = "Contribute", Description = "Can view, add, update, and delete list items and documents.", BasePermissions = contribute });
			Add(new SPRoleDefinition { Name = "Read", Description = "Can view pages and list items and download documents.", BasePermissions = read });
			Add(new SPRoleDefinition { Name = "Limited Access", Description = "Can view specific lists, document libraries, list items, folders, or documents when given permissions.", BasePermissions = SPBasePermissions.Open });
		}

		public SPRoleDefinition this[string name]
		{
			get
			{
				var d = defs.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
				if (d == null) throw new SPException("Permission level cannot be found.");
				return d;
			}
		}

		public void Add(SPRoleDefinition role)
		{
			if (defs.Any(d => d.Name.Equals(role.Name, StringComparison.OrdinalIgnoreCase)))
				throw new SPException("The permission level \"" + role.Name + "\" already exists.");
			defs.Add(role);
		}

		// Gives the web its own role definitions (a copy of the inherited ones) and unique role assignments.
		public void BreakInheritance(bool copyRoleDefinitions, bool keepRoleAssignments)
		{
			if (web.RoleDefinitions != this) return;
			web.BreakRoleInheritance(keepRoleAssignments);
			if (web.ParentWeb == null) return;
			var own = new SPRoleDefinitionCollection(web);
			if (copyRoleDefinitions) own.defs = defs.ToList();
			web.OwnRoleDefinitions(own);
		}
	}

	public class SPRoleDefinitionBindingCollection : SPBaseCollection
	{
		readonly List<SPRoleDefinition> defs = new List<SPRoleDefinition>();
		protected override IList Items { get { return defs; } }
		public void Add(SPRoleDefinition roleDefinition) { if (!defs.Contains(roleDefinition)) defs.Add(roleDefinition); }
	}

	public class SPRoleAssignment
	{
		public SPRoleAssignment(SPPrincipal principal) { Member = principal; RoleDefinitionBindings = new SPRoleDefinitionBindingCollection(); }
		public SPPrincipal Member { get; private set; }
		public SPRoleDefinitionBindingCollection RoleDefinitionBindings { get; private set; }
	}

	public class SPRoleAssignmentCollection : SPBaseCollection
	{
		readonly List<SPRoleAssignment> list = new List<SPRoleAssignment>();
		protected override IList Items { get { return list; } }

		// Adding for a principal that already has an assignment merges the bindings.
		public void Add(SPRoleAssignment roleAssignment)
		{
			var existing = list.FirstOrDefault(a => a.Member == roleAssignment.Member);
			if (existing == null) { list.Add(roleAssignment); return; }
			foreach (SPRoleDefinition d in roleAssignment.RoleDefinitionBindings) existing.RoleDefinitionBindings.Add(d);
		}

		public SPRoleAssignment GetAssignmentByPrincipal(SPPrincipal principal)
		{
			var a = list.FirstOrDefault(x => x.Member == principal);
			if (a == null) throw new ArgumentException("Value does not fall within the expected range.");
			return a;
		}

	}

	[Flags]
	public enum SPBasePermissions : ulong
	{
		ViewListItems = 0x1, AddListItems = 0x2, EditListItems = 0x4, DeleteListItems = 0x8, ApproveItems = 0x10,
		OpenItems = 0x20, ViewVersions = 0x40, ManageLists = 0x800, ViewFormPages = 0x1000, Open = 0x10000, ViewPages = 0x20000,
		ManageWeb = 0x40000000, FullMask = 0x7FFFFFFFFFFFFFFF
	}
}
