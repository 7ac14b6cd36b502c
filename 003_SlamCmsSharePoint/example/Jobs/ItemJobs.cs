/*
 * Runs SharePoint list work as command-line jobs and prints what SLAM wrote to the content
 * database. Most jobs find a list or item from the web, list and id arguments, write the other
 * arguments as field values, call Update or Delete, and then call Report. Report looks up
 * ContentItem rows by the item's SLAM ID. TagAddJob sets up an HTTP POST to the tag list's new
 * form before adding a tag, then reads the tag's TagHierarchyPosition row. TypeSyncJob runs SLAM's
 * type synchronisation and reports every item of the list whose title matches the type.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Web;
using Microsoft.SharePoint;
using Slam;
using Slam.Configuration;
using Slam.Logging;
using Slam.SharePoint;
using SlamCms.SharePoint.SlamProfiles.ContentItem;

namespace SharePointHost
{
	/// <summary>
	/// A SharePoint user's work on a content list's items: SLAM's receivers copy each change to
	/// the content database through the profiles. Each job prints the item and its ContentItem rows.
	/// </summary>
	public abstract class ItemJob : HostJob
	{
		// SLAM's log (the profiles' steps and errors) goes to the console with SLAM_TRACE=1.
		static ItemJob()
		{
			// Only the exact value "1" turns tracing on, and a static constructor runs once, so
			// the console listener is added at most once.
			if (Environment.GetEnvironmentVariable("SLAM_TRACE") == "1")
				System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.ConsoleTraceListener());
		}

		// The application runs, as in SharePoint (the profiles invalidate SlamCmsContext.Data's cache).
		protected static SPList List(Farm farm, IDictionary<string, string> args)
		{
			farm.StartApplication();
			// With no arguments this resolves the web "knowledge-center" and its list "Articles".
			return farm.Site.AllWebs[Arg(args, "web", "knowledge-center")].Lists[Arg(args, "list", "Articles")];
		}

		protected static SPListItem Item(Farm farm, IDictionary<string, string> args)
		{
			// The id defaults to 1, and int.Parse throws on a non-numeric id before any item is
			// read.
			return List(farm, args).GetItemById(int.Parse(Arg(args, "id", "1")));
		}

		// Every key but the job's own is a field value.
		protected static void SetFields(SPListItem item, IDictionary<string, string> args)
		{
			// For example, {list=Articles, id=3, Title=Hi} writes only Title; every value is
			// written as a string.
			foreach (var kv in args.Where(a => !new[] { "web", "list", "id", "category", "tree", "parent" }.Contains(a.Key)))
				item[kv.Key] = kv.Value;
		}

		protected static string Report(SPListItem item)
		{
			// Any "-p" is removed from the SLAM ID before it is compared with
			// PrimaryContentItemID, and a null ID is sent as an empty string rather than null.
			var id = (item.GetUniqueId() ?? "").Replace("-p", "");
			var rows = new List<string>();
			// The connection string is the Default entry of SLAM's ConnectionStrings section.
			var section = ComponentService.GetInstance<IConfigurationManager>().GetSection<ConnectionStringSection>("ConnectionStrings");
			using (var connection = DbProviderFactories.GetFactory("System.Data.SqlClient").CreateConnection())
			{
				connection.ConnectionString = section.Default;
				connection.Open();
				var command = connection.CreateCommand();
				command.CommandText = "select ContentItemID, StatusID, FrontEndUrl from ContentItem where PrimaryContentItemID = @id order by ContentItemID";
				var parameter = command.CreateParameter();
				parameter.ParameterName = "@id";
				parameter.Value = id;
				command.Parameters.Add(parameter);
				using (var reader = command.ExecuteReader())
					while (reader.Read())
						rows.Add(reader.GetValue(0) + " status " + reader.GetValue(1));
			}
			// The printed SLAM ID is the unstripped one, the Front-End Url is shown only when the
			// list has that field, and "none" is shown when the query returned no rows.
			return item.ParentList.Title + " item " + item.ID + " (" + item.ModerationInformation.Status + "): SLAM ID " + item.GetUniqueId()
				+ (item.Fields.ContainsField("Front-End Url") ? ", Front-End Url " + item["Front-End Url"] : "")
				+ "\n  ContentItem rows: " + (rows.Count == 0 ? "none" : string.Join("; ", rows));
		}
	}

	public class ItemAddJob : ItemJob
	{
		public override string Name { get { return "item-add"; } }
		public override string Usage { get { return "[web=knowledge-center] [list=Articles] Title=... [Field=value ...] [approve=true]: add an item as a user does"; } }

		public override string Run(Farm farm, IDictionary<string, string> args)
		{
			// Only "true" approves, and the key is removed so that SetFields does not write it to
			// a field called approve.
			bool approve = Arg(args, "approve", "false") == "true";
			args.Remove("approve");
			var item = List(farm, args).AddItem();
			SetFields(item, args);
			// The status is set before the single Update, so the new item is saved already
			// approved.
			if (approve)
				item.ModerationInformation.Status = SPModerationStatusType.Approved;
			item.Update();
			return Report(item);
		}
	}

	public class ItemEditJob : ItemJob
	{
		public override string Name { get { return "item-edit"; } }
		public override string Usage { get { return "[web=...] [list=Articles] [id=1] Field=value ...: edit an item (a pending version under moderation)"; } }

		public override string Run(Farm farm, IDictionary<string, string> args)
		{
			var item = Item(farm, args);
			// Fields are changed on the item fetched by id; under moderation the Update leaves a
			// pending version.
			SetFields(item, args);
			item.Update();
			return Report(item);
		}
	}

	public class ItemApproveJob : ItemJob
	{
		public override string Name { get { return "item-approve"; } }
		public override string Usage { get { return "[web=...] [list=Articles] [id=1]: approve an item's pending version"; } }

		public override string Run(Farm farm, IDictionary<string, string> args)
		{
			var item = Item(farm, args);
			// Approving needs only the status change and an Update; no fields are written.
			item.ModerationInformation.Status = SPModerationStatusType.Approved;
			item.Update();
			return Report(item);
		}
	}

	public class ItemDeleteJob : ItemJob
	{
		public override string Name { get { return "item-delete"; } }
		public override string Usage { get { return "[web=...] [list=Articles] [id=1]: delete an item (a published one under moderation is retired)"; } }

		public override string Run(Farm farm, IDictionary<string, string> args)
		{
			var item = Item(farm, args);
			item.Delete();
			// The list is checked again after Delete: "Kept" means the item is still there, which
			// the usage text gives as a published item being retired.
			return (item.ParentList.Items.Cast<SPListItem>().Contains(item) ? "Kept: " : "Removed: ") + Report(item);
		}
	}

	public class TagAddJob : ItemJob
	{
		public override string Name { get { return "tag-add"; } }
		public override string Usage { get { return "Title=... Identifier=... category=1 tree=main [parent=position]: add a tag from the tag manager's new form"; } }

		public override string Run(Farm farm, IDictionary<string, string> args)
		{
			// HostRequest makes the program's domain an ASP.NET application at its folder, so the
			// configuration read during the request is found.
			farm.StartApplication();
			var configuration = ComponentService.GetInstance<IConfigurationManager>();
			// Only the category, tree and parent arguments that are present go in, URL-encoded;
			// category=1 tree=main gives "category=1&tree=main".
			var query = string.Join("&", new[] { "category", "tree", "parent" }.Where(args.ContainsKey).Select(k => k + "=" + HttpUtility.UrlEncode(args[k])));
			// The POST to NewForm.aspx under the tag list's web is the request that the code run
			// during Update reads these values from.
			HttpContext.Current = new HttpContext(new HostRequest(farm.Tags.ParentWeb.ServerRelativeUrl.TrimEnd('/') + "/Lists/Tags/NewForm.aspx", query, "POST", null, null, TextWriter.Null));
			SPContext.Current = new SPContext(farm.Tags.ParentWeb);
			try
			{
				var item = farm.Tags.AddItem();
				// The item gets the list's Tag content type and is shown in the tag menu.
				item["ContentTypeId"] = farm.Tags.ContentTypes["Tag"].Id;
				item["HideInTagMenu"] = false;
				// A copy of the arguments is passed so the caller's dictionary is left unchanged;
				// category, tree and parent are skipped by SetFields and reach the code only
				// through the query.
				SetFields(item, new Dictionary<string, string>(args) { { "list", "" } });
				item.Update();
				// Unlike Report, this ID is used as it is, without removing "-p".
				var id = item.GetUniqueId();
				using (var connection = DbProviderFactories.GetFactory("System.Data.SqlClient").CreateConnection())
				{
					connection.ConnectionString = configuration.GetSection<ConnectionStringSection>("ConnectionStrings").Default;
					connection.Open();
					var command = connection.CreateCommand();
					command.CommandText = "select PositionID, ParentPositionID, SortOrder from TagHierarchyPosition where TagID = @tagId";
					var parameter = command.CreateParameter();
					parameter.ParameterName = "@tagId";
					parameter.Value = id;
					command.Parameters.Add(parameter);
					using (var reader = command.ExecuteReader())
						return "Tag " + id + ": " + (reader.Read() ? "position " + reader.GetValue(0) + ", parent " + reader.GetValue(1) + ", sort order " + reader.GetValue(2) : "no position");
				}
			}
			finally
			{
				// The HTTP context is cleared even when Update or the query throws.
				HttpContext.Current = null;
			}
		}
	}

	public class TypeSyncJob : ItemJob
	{
		public override string Name { get { return "type-sync"; } }
		public override string Usage { get { return "[type=Articles] [cleanup=false]: SLAM's type synchronisation: tables, columns and the list's items"; } }

		public override string Run(Farm farm, IDictionary<string, string> args)
		{
			farm.StartApplication();
			var configuration = ComponentService.GetInstance<IConfigurationManager>();
			// First throws if no configured type has that name; the default is Articles.
			var type = configuration.DataMapping.GetAllTypes().First(t => t.Name == Arg(args, "type", "Articles"));
			// Tables are always created and data always populated; cleanup runs only when
			// cleanup=true.
			new ContentItemDataSynchronizeTypeProcessor(configuration, ComponentService.GetInstance<ILogger>()).Process(farm.Site.Url, new Dictionary<string, object>
			{
				{ "ConfigType", type }, { "CreateTable", true }, { "PopulateData", true }, { "PopulateDataCleanup", Arg(args, "cleanup", "false") == "true" }
			});
			// The first list in any web whose title equals the type name is used.
			var list = farm.Site.AllWebs.Cast<SPWeb>().SelectMany(w => w.Lists.Cast<SPList>()).First(l => l.Title == type.Name);
			// Report runs once per item, opening its own connection each time.
			return type.Name + " synchronised: " + string.Join("\n", list.Items.Cast<SPListItem>().Select(Report));
		}
	}
}
