/*
 * Adds, edits, approves and deletes SharePoint items and tags through host jobs, then checks what
 * SLAM writes to its SQL database. Run takes its arguments as alternating names and values. Add
 * returns the SharePoint item id from the job's "item N " text. Scalar runs one query against the
 * configured default connection string, with an optional @id parameter. Tests compare database
 * rows against SLAM IDs parsed from the output with regular expressions. The type-synchronisation
 * tests switch event handlers off while adding items, so the items reach the database only through
 * the sync job.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SharePointHost;
using Slam;
using Slam.Configuration;
using Slam.Events;
using Xunit;

namespace SlamCms.SharePoint.Tests
{
	[Collection("Host")]
	public class ProfileTests
	{
		private readonly HostFixture _host;

		public ProfileTests(HostFixture host)
		{
			_host = host;
		}

		/// <summary>
		/// Arguments come in pairs: args[0] is a name and args[1] its value, and so on. A repeated
		/// name overwrites the earlier one.
		/// </summary>
		private string Run(HostJob job, params string[] args)
		{
			var values = new Dictionary<string, string>();
			for (int i = 0; i < args.Length; i += 2)
				values[args[i]] = args[i + 1];
			return job.Run(_host.Farm, values);
		}

		private string Add(string title, bool approve)
		{
			var text = Run(new ItemAddJob(), "Title", title, "approve", approve ? "true" : "false");
			// Returns "" when the text has no "item N " match, because an unmatched group's Value
			// is empty.
			return Regex.Match(text, @"item (\d+) ").Groups[1].Value;
		}

		private object Scalar(string sql, string id = null)
		{
			using (var connection = DbProviderFactories.GetFactory("System.Data.SqlClient").CreateConnection())
			{
				connection.ConnectionString = ComponentService.GetInstance<IConfigurationManager>().GetSection<ConnectionStringSection>("ConnectionStrings").Default;
				connection.Open();
				var command = connection.CreateCommand();
				command.CommandText = sql;
				if (id != null)
				{
					var parameter = command.CreateParameter();
					parameter.ParameterName = "@id";
					parameter.Value = id;
					command.Parameters.Add(parameter);
				}
				return command.ExecuteScalar();
			}
		}

		[Fact]
		public void AddedItemBecomesALiveContentItemWithItsFrontEndUrlAndFeatureLocations()
		{
			// Each "##"-separated entry of Feature On becomes a row: "home" gets feature level 4,
			// and "102" becomes an on-tag row. Both are checked below.
			var text = Run(new ItemAddJob(), "Title", "Profile add", "Feature On", "##home;Home page;4;FeatureLocation##102;Cloud;1;Tag##", "approve", "true");
			var id = Regex.Match(text, "SLAM ID ([0-9a-f-]{36})").Groups[1].Value;
			// The front-end URL is the type name, the SLAM ID and the title with spaces turned
			// into hyphens: "Profile add" becomes "Profile-add".
			Assert.Contains("Front-End Url /Article/" + id + "/Profile-add", text);
			Assert.Contains(id + " status 5", text);
			Assert.Equal("Profile add", Scalar("select Title from Article where ContentItemID = @id", id));
			Assert.Equal(4, Convert.ToInt32(Scalar("select FeatureLevel from ContentItemFeatureLocation where ContentItemID = @id and FeatureLocationID = 'home'", id)));
			Assert.Equal("102", Scalar("select TagID from ContentItemFeatureOnTag where ContentItemID = @id", id));
		}

		[Fact]
		public void EventsAndDocumentsGoToTheDemosEventAndDownloadTables()
		{
			var text = Run(new ItemAddJob(), "web", "events", "list", "Events", "Title", "Profile event", "EventDate", "2027-04-01 09:00:00", "EndDate", "2027-04-01 17:00:00",
				"EventType", "0", "fAllDayEvent", "false", "fRecurrence", "false", "MasterSeriesItemID", "0", "approve", "true");
			var id = Regex.Match(text, "SLAM ID ([0-9a-f-]{36})").Groups[1].Value;
			Assert.Equal(new DateTime(2027, 4, 1, 9, 0, 0), Convert.ToDateTime(Scalar("select StartDate from Event where ContentItemID = @id", id)));
			var file = Path.Combine(Path.GetTempPath(), "profile-document.pdf");
			File.WriteAllText(file, "pdf");
			Run(new FileUploadJob(), "library", "knowledge-center/Documents", "file", file);
			// The download's front-end URL drops the dot from the file name:
			// "profile-document.pdf" becomes "profile-documentpdf".
			Assert.Equal(1, Convert.ToInt32(Scalar("select count(*) from Download d join ContentItem c on c.ContentItemID = d.ContentItemID where c.FrontEndUrl like '/Download/%/profile-documentpdf'")));
		}

		[Fact]
		public void EditOfAPublishedItemWritesThePendingVersionBesideTheLiveOne()
		{
			var id = Add("Profile edit", true);
			var text = Run(new ItemEditJob(), "id", id, "Title", "Profile edit 2");
			Assert.Contains("(Pending)", text);
			// The pending row's ID is the live ID with "-p" appended, and its status is 1 beside
			// the live row's 5.
			Assert.Matches("status 5; [0-9a-f-]{36}-p status 1", text);
		}

		[Fact]
		public void ApprovalMakesThePendingVersionLiveWithItsTags()
		{
			var id = Add("Profile approve", true);
			// Two tag lookups are set. After approval, exactly two tag rows belong to the live
			// item.
			Run(new ItemEditJob(), "id", id, "Title", "Profile approved", "Tags", "1;#Technology;#3;#Security");
			var text = Run(new ItemApproveJob(), "id", id);
			var slamId = Regex.Match(text, "SLAM ID ([0-9a-f-]{36})").Groups[1].Value;
			Assert.DoesNotContain("-p", text);
			Assert.Equal("Profile approved", Scalar("select ReferenceTitle from ContentItem where ContentItemID = @id and StatusID = 5", slamId));
			Assert.Equal(2, Convert.ToInt32(Scalar("select count(*) from ContentItemTag where ContentItemID = @id and TagID in ('101', '103')", slamId)));
		}

		[Fact]
		public void DeleteRetiresALiveItemRemovesARetiredOrDraftOneAndRestoresAnEditedOne()
		{
			var live = Add("Profile delete", true);
			// The first delete of a live item keeps it, marked Denied, with status 6. Deleting the
			// same item again removes its rows.
			Assert.Matches(@"^Kept: .*\(Denied\)[\s\S]*status 6$", Run(new ItemDeleteJob(), "id", live));
			Assert.EndsWith("ContentItem rows: none", Run(new ItemDeleteJob(), "id", live));
			Assert.EndsWith("ContentItem rows: none", Run(new ItemDeleteJob(), "id", Add("Profile draft", false)));
			var edited = Add("Profile restore", true);
			Run(new ItemEditJob(), "id", edited, "Title", "Profile restore 2");
			var text = Run(new ItemDeleteJob(), "id", edited);
			Assert.StartsWith("Kept: ", text);
			// Deleting the edited item restores the published version, still under its original
			// title's URL.
			Assert.Contains("/Profile-restore\n", text);
		}

		[Fact]
		public void NewTagTakesItsPositionFirstInItsCategoryOrAfterItsParent()
		{
			// A tag with no parent gets the lowest sort order in its category and tree, and the
			// regex reads the number after the empty "parent , ".
			var root = Regex.Match(Run(new TagAddJob(), "Title", "Profile root", "Identifier", "profile-root", "category", "1", "tree", "main"), @"parent , sort order (\d+)");
			Assert.Equal(Scalar("select min(p.SortOrder) from TagHierarchyPosition p where p.TagCategoryID = '1' and p.TagTreeID = 'main'").ToString(), root.Groups[1].Value);
			var text = Run(new TagAddJob(), "Title", "Profile child", "Identifier", "profile-child", "category", "1", "tree", "main", "parent", "1");
			// A child takes its parent position's sort order plus one.
			var order = Convert.ToInt32(Scalar("select SortOrder from TagHierarchyPosition where PositionID = 1")) + 1;
			Assert.EndsWith("parent 1, sort order " + order, text);
		}

		[Fact]
		public void TypeSynchronisationAddsMissingColumnsAndCopiesTheListsItems()
		{
			// With handlers off, the new item reaches the Faq table only through the sync job. The
			// finally block turns handlers back on even if the add fails, so later tests still get
			// events.
			var events = new EventUtility();
			events.DisableEventHandlers();
			try
			{
				Run(new ItemAddJob(), "list", "Faqs", "Title", "Profile question", "Answer", "Profile answer", "approve", "true");
			}
			finally
			{
				events.EnableEventHandlers();
			}
			// Dropping a column checks that the sync adds missing columns again. The re-added
			// column reads "" for the copied row.
			Scalar("alter table [dbo].[Faq] drop column [ThumbnailImageUrl]");
			Run(new TypeSyncJob(), "type", "Faqs");
			Assert.Equal("Profile answer", Scalar("select Answer from Faq where Question = 'Profile question'"));
			Assert.Equal("", Scalar("select ThumbnailImageUrl from Faq where Question = 'Profile question'"));
		}

		[Fact]
		public void TypeSynchronisationThatCopiesNothingKeepsTheRowsAndAnAllSitesTypeGoesPastAWebWithoutTheList()
		{
			var type = ComponentService.GetInstance<IConfigurationManager>().DataMapping.GetAllTypes().First(t => t.Name == "Faqs");
			// The type's private Element is reached through reflection so AllSites can be set in
			// its configuration for this test only.
			var element = (XElement)typeof(ConfiguredType).GetField("Element", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(type);
			var demoRow = "select count(*) from Faq where ContentItemID = 'f0000000-0000-4000-8000-000000000001'";
			var events = new EventUtility();
			events.DisableEventHandlers();
			Run(new ItemAddJob(), "list", "Faqs", "Title", "All sites question", "approve", "true");
			events.EnableEventHandlers();
			try
			{
				// From the root web, which has no Faqs list, or a web that does not exist nothing is copied,
				// and cleanup keeps the demo's rows.
				foreach (var site in new[] { "", "no-such-web" })
				{
					type.Site = site;
					Run(new TypeSyncJob(), "type", "Faqs", "cleanup", "true");
					// The demo row survives each cleanup.
					Assert.Equal(1, Convert.ToInt32(Scalar(demoRow)));
				}
				// As an all-sites type it is copied from the webs after the root web, which lacks the list,
				// and cleanup then removes the rows of items SharePoint does not hold.
				element.SetAttributeValue("AllSites", "true");
				type.Site = "";
				Run(new TypeSyncJob(), "type", "Faqs", "cleanup", "true");
				Assert.Equal("All sites question", Scalar("select Question from Faq where Question = 'All sites question'"));
				Assert.Equal(0, Convert.ToInt32(Scalar(demoRow)));
			}
			finally
			{
				// Setting null removes the attribute, and Site is set back to "knowledge-center",
				// so later tests see the type as before.
				element.SetAttributeValue("AllSites", null);
				type.Site = "knowledge-center";
			}
		}
	}
}
