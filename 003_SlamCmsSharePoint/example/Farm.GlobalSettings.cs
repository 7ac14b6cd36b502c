using System;
using Microsoft.SharePoint;

namespace SharePointHost
{
	/// <summary>
	/// The GlobalSettings lists' fields and items, as SLAM copies them into the demo database: each
	/// item's SLAM ID is the row's id there, and the tags and tag categories are added in the order
	/// of their ListRelativeID so that list item id and ListRelativeID agree.
	/// </summary>
	public partial class Farm
	{
		partial void BuildGlobalSettings()
		{
			var lists = GlobalSettings.Lists;
			var tags = lists["Tags"];
			tags.Fields.Add("Identifier", SPFieldType.Text, true);
			tags.Fields.Add("Display Name", SPFieldType.Text, false);
			AddItems(tags, "101 technology Technology", "102 cloud-computing Cloud Computing", "103 security Security",
				"104 business Business", "105 marketing Marketing", "106 human-resources Human Resources", "107 internal Internal",
				"201 news News", "202 guide Guide", "203 webinar Webinar", "204 white-paper White Paper", "801 europe Europe",
				"802 london London", "803 madrid Madrid", "804 north-america North America", "805 new-york New York");
			var categories = lists["Tag Categories"];
			categories.Fields.Add("Display Order", SPFieldType.Number, false);
			AddItems(categories, "1 Topic", "2 Type", "8 Location");
			AddItems(lists["Tag Trees"], "main Main");
			var contentTypes = lists["Content Types"];
			contentTypes.Fields.AddFieldAsXml("<Field Type=\"LookupMulti\" DisplayName=\"Default Tags\" Name=\"Default_x0020_Tags\" Mult=\"TRUE\" List=\"" + tags.ID.ToString("B") + "\" ShowField=\"Title\" />");
			AddItems(contentTypes, "Article Article", "Download Download", "Event Event", "Faq FAQ");
			AddItems(lists["Feature Locations"], "home Home page");
			AddItems(lists["Site/List Defaults"], "events-list Events list", "documents-library Documents library");
			AddItems(lists["Zones"], "default SlamCms Demo");

			// The demo's users and groups as SharePoint holds them: admin a site administrator,
			// Editors contributing to the knowledge center, Readers reading it and the events.
			var admin = RootWeb.EnsureUser("admin");
			admin.Name = "Site Administrator";
			admin.Email = "admin@example.com";
			admin.IsSiteAdmin = true;
			AddGroup("Editors", "editor", "Content Editor", "Contribute", KnowledgeCenter);
			AddGroup("Readers", "reader", "Demo Reader", "Read", KnowledgeCenter, Events);
		}

		private void AddGroup(string name, string login, string userName, string role, params SPWeb[] webs)
		{
			var user = RootWeb.EnsureUser(login);
			user.Name = userName;
			user.Email = login + "@example.com";
			RootWeb.SiteGroups.Add(name, user, user, "");
			foreach (var web in webs)
			{
				web.BreakRoleInheritance(false);
				var assignment = new SPRoleAssignment(RootWeb.SiteGroups[name]);
				assignment.RoleDefinitionBindings.Add(RootWeb.RoleDefinitions[role]);
				web.RoleAssignments.Add(assignment);
			}
		}

		/// <summary>
		/// Each row is "slamId title" or, on the Tags list, "slamId identifier title".
		/// </summary>
		private static void AddItems(SPList list, params string[] rows)
		{
			list.Fields.Add("SLAM ID", SPFieldType.Text, false);
			int order = 1;
			foreach (var row in rows)
			{
				var parts = row.Split(new[] { ' ' }, list.Fields.ContainsField("Identifier") ? 3 : 2);
				var item = list.Items.Add();
				item["SLAM ID"] = parts[0];
				item["Title"] = parts[parts.Length - 1];
				if (parts.Length == 3)
				{
					item["Identifier"] = parts[1];
					item["Display Name"] = parts[2];
				}
				if (list.Fields.ContainsField("Display Order"))
					item["Display Order"] = order++;
				item.Update();
			}
		}
	}
}
