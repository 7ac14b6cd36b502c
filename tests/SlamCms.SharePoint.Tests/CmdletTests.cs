/*
 * Runs the host's cmdlet jobs from xUnit facts and checks both their text output and the
 * SharePoint state they leave behind. Run turns "Key=Value" strings into a case-insensitive
 * argument dictionary for the job that HostJob.Find resolves by cmdlet name. SampleSite creates
 * and fills a fresh site collection, then opens its root web. Shape renders a web tree as text, so
 * one equality assertion can compare an export source with its import target. The shared farm's
 * site is only ever read, as an export source and in the error test; everything written goes to
 * collections the tests create under /sites/.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Navigation;
using SharePointHost;
using SlamCms.SharePoint.Migration;
using Xunit;

namespace SlamCms.SharePoint.Tests
{
	/// <summary>
	/// The five cmdlets run through the host example's jobs; sample content goes into site
	/// collections of the tests' own, so the shared farm's webs stay as built.
	/// </summary>
	[Collection("Host")]
	public class CmdletTests
	{
		/// <summary>
		/// Base URL for every site collection the tests create under /sites/. Each test picks its
		/// own collection names.
		/// </summary>
		private const string Host = "http://127.0.0.1:8090";
		/// <summary>
		/// The farm shared by every class in the "Host" collection.
		/// </summary>
		private readonly Farm _farm;

		/// <summary>
		/// xUnit injects the collection fixture, so all tests in the collection share one farm and
		/// run one after another, not in parallel.
		/// </summary>
		public CmdletTests(HostFixture fixture)
		{
			_farm = fixture.Farm;
		}

		/// <summary>
		/// Each argument is split at its first '=' only, so a value may itself contain '=':
		/// "Url=a=b" gives key Url and value "a=b". Keys compare case-insensitively, and a repeated
		/// key makes ToDictionary throw. The job's returned text is what the tests search for
		/// messages and error lines.
		/// </summary>
		private string Run(string job, params string[] args)
		{
			return HostJob.Find(job).Run(_farm, args.Select(a => a.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1], StringComparer.OrdinalIgnoreCase));
		}

		/// <summary>
		/// The collection must exist before Add-SampleContent can fill it. Only then is its root
		/// web opened for the test to inspect and change.
		/// </summary>
		private SPWeb SampleSite(string name)
		{
			Run("New-SPSite", "Url=" + Host + "/sites/" + name, "Name=" + name);
			Run("Add-SampleContent", "Url=" + Host + "/sites/" + name);
			return new SPSite(Host + "/sites/" + name).OpenWeb();
		}

		/// <summary>
		/// A fresh GUID-named directory per call keeps files from different tests and runs apart,
		/// and lets one test use the same file name twice.
		/// </summary>
		private static string TempFile(string name)
		{
			var dir = Path.Combine(Path.GetTempPath(), "cmdlet-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, name);
		}

		// Webs, site columns, content types, lists with their fields, content types in use, views and the item values
		// the export carries (not read-only, computed or "_" fields), as text: the stand-in keeps a value as it was set.
		private static string Shape(SPWeb web)
		{
			var text = new StringBuilder();
			// Each block is labelled with the web's path relative to its site collection, so the
			// same tree under different collections gives equal text. For example,
			// "/sites/imported/GlobalSettings" under "/sites/imported" yields "/GlobalSettings",
			// and the root web yields "". Web fields and content types keep their collection
			// order.
			text.AppendLine(web.ServerRelativeUrl.TrimEnd('/').Substring(web.Site.ServerRelativeUrl.TrimEnd('/').Length) + " fields " + string.Join(",", web.Fields.Cast<SPField>().Select(f => f.StaticName))
				+ " types " + string.Join(",", web.ContentTypes.Cast<SPContentType>().Select(c => c.Name + "(" + string.Join(",", c.FieldLinks.Cast<SPFieldLink>().Select(l => l.Name)) + ")")));
			// Hidden lists are skipped, so only visible lists have to match between source and
			// target.
			foreach (SPList list in web.Lists.Cast<SPList>().Where(l => !l.Hidden))
			{
				// List field names are sorted, so field order does not matter, while content types
				// and views stay in collection order. With content types switched off, only the
				// list's first content type is printed. Otherwise up to 99 are printed.
				text.AppendLine(list.Title + " fields " + string.Join(",", list.Fields.Cast<SPField>().Select(f => f.StaticName).OrderBy(n => n))
					+ " types " + string.Join(",", list.ContentTypes.Cast<SPContentType>().Take(list.ContentTypesEnabled ? 99 : 1).Select(c => c.Name)) + " views " + string.Join(",", list.Views.Cast<SPView>().Select(v => v.Title)));
				// Folders are printed before items. An item with neither file nor folder prints as
				// "item"; any other prints its URL without the first segment, so
				// "Documents/Reports/summary.txt" becomes "Reports/summary.txt". Convert.ToString
				// turns null into "", so a missing value and an empty one print alike, and
				// lowercasing hides case differences.
				foreach (SPListItem item in list.Folders.Cast<SPListItem>().Concat(list.Items.Cast<SPListItem>()))
					text.AppendLine("  " + (item.File == null && item.Folder == null ? "item" : item.Url.Substring(item.Url.IndexOf('/') + 1)) + " " + (list.ContentTypesEnabled ? item.ContentType.Name : "") + ": " + string.Join("; ", list.Fields.Cast<SPField>()
						.Where(f => !f.ReadOnlyField && f.Type != SPFieldType.Computed && !f.StaticName.StartsWith("_")).Select(f => f.StaticName + "=" + Convert.ToString(item[f.Id]).ToLowerInvariant())));
			}
			// Each child web's block follows its parent's lists, giving a depth-first listing.
			foreach (SPWeb child in web.Webs)
				text.Append(Shape(child));
			return text.ToString();
		}

		[Fact]
		public void ExportOfTheExampleSiteImportedIntoANewSiteHasTheSameListsFieldsContentTypesAndItems()
		{
			var file = TempFile("site.xml");
			// The cmdlet's output names the file it wrote.
			Assert.Contains("wrote " + file, Run("Export-SlamSite", "SiteUrl=" + _farm.Site.Url, "FileName=" + file, "IncludeContent=true"));
			Run("New-SPSite", "Url=" + Host + "/sites/imported");

			Run("Import-SlamSite", "SiteUrl=" + Host + "/sites/imported", "FileName=" + file, "IncludeContent=true");

			var imported = new SPSite(Host + "/sites/imported").OpenWeb();
			// One comparison checks webs, lists, fields, content types, views and item values at
			// once.
			Assert.Equal(Shape(_farm.RootWeb), Shape(imported));
			// Shape would also match two trees with no items at all, so this check makes sure the
			// content was really carried over.
			Assert.True(imported.Webs["GlobalSettings"].Lists["Tags"].ItemCount > 0);
		}

		[Fact]
		public void ImportRebuildsFilesFoldersLookupsQuickLaunchAndPropertiesAndAStructureOnlyExportHasNoItems()
		{
			var source = SampleSite("migration-source");
			var file = TempFile("site.xml");
			var structure = TempFile("structure.xml");
			// The source is exported twice: once with its items, and once, without IncludeContent,
			// as structure only.
			Run("Export-SlamSite", "SiteUrl=" + source.Url, "FileName=" + file, "IncludeContent=true");
			Run("Export-SlamSite", "SiteUrl=" + source.Url, "FileName=" + structure);
			Run("New-SPSite", "Url=" + Host + "/sites/migration-target");
			Run("New-SPSite", "Url=" + Host + "/sites/migration-empty");

			Run("Import-SlamSite", "SiteUrl=" + Host + "/sites/migration-target", "FileName=" + file, "IncludeContent=true");
			// The structure-only import also activates SLAM and must report no exception.
			Assert.DoesNotContain("Exception", Run("Import-SlamSite", "SiteUrl=" + Host + "/sites/migration-empty", "FileName=" + structure, "ActivateSlam=true"));

			var target = new SPSite(Host + "/sites/migration-target").OpenWeb();
			Assert.Equal(Shape(source), Shape(target));
			Assert.Equal("Quarterly summary", Encoding.UTF8.GetString(target.GetFile("Documents/Reports/summary.txt").OpenBinary()));
			var office = target.Lists["Offices"].Items.Cast<SPListItem>().Single(i => i.Title == "New York");
			// A lookup value reads "id;#title", and the id must be New York's id in the target,
			// not in the source.
			Assert.Equal(office.ID + ";#New York", target.Lists["Contacts"].Items[0]["Office"]);
			var documents = target.Navigation.QuickLaunch.Cast<SPNavigationNode>().Single(n => n.Title == "Documents");
			// The quick-launch child link is rewritten to the target collection's path.
			Assert.Equal("/sites/migration-target/Documents/Reports", documents.Children[0].Url);
			Assert.Equal(source.Properties["slamcms.sample"], target.Properties["slamcms.sample"]);
			var empty = new SPSite(Host + "/sites/migration-empty").OpenWeb();
			// The structure-only import leaves all three lists empty but still creates the list's
			// content type.
			Assert.Equal(new[] { 0, 0, 0 }, new[] { "Offices", "Contacts", "Documents" }.Select(l => empty.Lists[l].ItemCount));
			Assert.NotNull(empty.Lists["Offices"].ContentTypes["Office"]);

			// A list looking up its own items, with a gap in its ids, so the target gives them new ids; imported again
			// over the target, whose documents of the same names are already there.
			var topics = source.Lists[source.Lists.Add("Topics", "", SPListTemplateType.GenericList)];
			topics.Fields.AddFieldAsXml("<Field Type=\"Lookup\" DisplayName=\"Parent\" List=\"" + topics.ID.ToString("B") + "\" ShowField=\"Title\" />");
			foreach (var title in new[] { "Removed", "Cloud", "Storage" }) { var topic = topics.Items.Add(); topic["Title"] = title; topic.Update(); }
			// The items get ids 1 to 3. Deleting the first leaves Cloud as 2 and Storage as 3, and
			// Storage's Parent stores "2;#Cloud".
			topics.GetItemById(1).Delete();
			var storage = topics.GetItemById(3); storage["Parent"] = "2;#Cloud"; storage.Update();
			var topicsFile = TempFile("topics.xml");
			Run("Export-SlamSite", "SiteUrl=" + source.Url, "FileName=" + topicsFile, "IncludeContent=true");
			// This second import goes into the same target, which already holds the first import's
			// lists and files.
			Run("Import-SlamSite", "SiteUrl=" + Host + "/sites/migration-target", "FileName=" + topicsFile, "IncludeContent=true");
			var imported = target.Lists["Topics"].Items.Cast<SPListItem>().ToDictionary(i => i.Title);
			// The expected value uses Cloud's id as read from the target, so the check only passes
			// if the lookup was remapped to that item.
			Assert.Equal(imported["Cloud"].ID + ";#Cloud", imported["Storage"]["Parent"]);
			// The document already in the target still reads the same after the re-import.
			Assert.Equal("Quarterly summary", Encoding.UTF8.GetString(target.GetFile("Documents/Reports/summary.txt").OpenBinary()));
			// An export kept in memory holds a null for an empty field (Cloud's Parent), which the file leaves out.
			Run("New-SPSite", "Url=" + Host + "/sites/migration-memory");
			// This import takes the export object straight from source.Export, not from the XML
			// file.
			new SPSite(Host + "/sites/migration-memory").Import("", source.Export(Path.GetDirectoryName(topicsFile), true, true), Path.GetDirectoryName(topicsFile));
			// Both items arrive, in this order, even though Cloud's Parent is empty.
			Assert.Equal(new[] { "Cloud", "Storage" }, new SPSite(Host + "/sites/migration-memory").OpenWeb().Lists["Topics"].Items.Cast<SPListItem>().Select(i => i.Title));
		}

		[Fact]
		public void NewPublishingSiteCreatesTheWebUnderSitesWithItsGroupsAndThePublishRole()
		{
			var parent = SampleSite("publishing");

			// The new web is made from STS#0, and the given account owns its groups.
			Run("New-PublishingSite", "ParentSiteUrl=" + parent.Url, "NewSiteName=News", "NewSiteUrl=news", @"GroupOwner=SHAREPOINT\system", "WebTemplateName=STS#0");

			var web = parent.Webs["news"];
			Assert.True(web.Exists);
			// The new web is linked under the parent's "Sites" quick-launch heading.
			Assert.Equal("News", parent.Navigation.QuickLaunch.Cast<SPNavigationNode>().Single(n => n.Title == "Sites").Children[0].Title);
			var bindings = web.RoleAssignments.Cast<SPRoleAssignment>().ToDictionary(a => a.Member.Name, a => a.RoleDefinitionBindings.Cast<SPRoleDefinition>().Single());
			Assert.Equal(new[] { "Global Publishers", "News Editors", "News Publishers" }, bindings.Keys.OrderBy(k => k));
			Assert.Equal("Contribute", bindings["News Editors"].Name);
			// Global Publishers and News Publishers share one role definition. Its permissions
			// equal Contribute's (the editors' role) plus ApproveItems.
			Assert.Equal(bindings["Global Publishers"], bindings["News Publishers"]);
			Assert.Equal(bindings["News Editors"].BasePermissions | SPBasePermissions.ApproveItems, bindings["News Publishers"].BasePermissions);
		}

		[Fact]
		public void CopyFieldValueOverwritesOnlyWithOverwriteAndPreviewReportsWithoutSaving()
		{
			var web = SampleSite("copy-field");
			var args = new[] { "SiteUrl=" + web.Url, "ListName=Offices", "SourceFieldName=Title", "TargetFieldName=Region" };
			// A lambda, so each call reads the items again and sees what the cmdlet has saved by
			// then.
			Func<string> regions = () => string.Join(",", web.Lists["Offices"].Items.Cast<SPListItem>().Select(i => i["Region"]));

			// Without Overwrite nothing is saved: the regions keep their original values, and the
			// refusal names the item.
			var refused = Run("Copy-FieldValue", args);
			Assert.Equal("Europe,North America", regions());
			Assert.Contains("Item 'London': Cannot copy the Field Value 'London' without setting the -overwrite switch.", refused);
			// Preview together with Overwrite reports what it could convert.
			Assert.Contains("Item 'London': Can convert the Field Value 'London'", Run("Copy-FieldValue", args.Concat(new[] { "Preview=true", "Overwrite=true" }).ToArray()));

			// The items are picked by content type instead of list name, and Overwrite lets Title
			// replace each office's Region.
			Run("Copy-FieldValue", "SiteUrl=" + web.Url, "ContentTypeName=Office", "SourceFieldName=Title", "TargetFieldName=Region", "Overwrite=true");
			Assert.Equal("London,New York", regions());
		}

		[Fact]
		public void CopySiteStructureCopiesPagesWithWebPartsCustomListsAndQuickLaunch()
		{
			var source = SampleSite("structure");
			// The destination web has to exist before the structure can be copied into it.
			source.Webs.Add("copy", "Copy", "", 1033, "STS#0", false, false);

			var output = Run("Copy-SiteStructure", "SourceSiteUrl=" + source.Url, "DestinationSiteUrl=" + source.Url + "/copy");

			var copy = source.Webs["copy"];
			Assert.DoesNotContain("error", output);
			Assert.Equal("Welcome note", copy.GetFile("default.aspx").GetLimitedWebPartManager(System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared).WebParts[0].Title);
			Assert.Equal(new[] { "Contacts", "Offices" }, copy.Lists.Cast<SPList>().Where(l => !l.Hidden).Select(l => l.Title).OrderBy(t => t));
			Assert.Equal(source.Lists["Offices"].Fields.Count, copy.Lists["Offices"].Fields.Count);
			Assert.Equal(new[] { "Sites", "Documents" }, copy.Navigation.QuickLaunch.Cast<SPNavigationNode>().Select(n => n.Title));
			// Quick-launch links are rewritten to the copy's path.
			Assert.Equal(source.ServerRelativeUrl + "/copy/Documents/Reports", copy.Navigation.QuickLaunch[1].Children[0].Url);
			// The copy leaves no list templates behind in the root web's gallery.
			Assert.Equal(0, source.Site.RootWeb.Lists["List Template Gallery"].ItemCount);
		}

		[Fact]
		public void MissingParametersAndUnknownSitesAnswerAsTheCmdletsSay()
		{
			// Newlines are replaced so the expected text matches the platform's newline.
			Assert.Equal("error: PSArgumentNullException: Cannot bind argument to parameter 'FileName' because it is null or empty.\r\nParameter name: FileName".Replace("\r\n", Environment.NewLine),
				Run("Export-SlamSite", "SiteUrl=" + _farm.Site.Url));
			Assert.StartsWith("error: InvalidArgument: PSArgumentNullException: ListName or ContentTypeName must be specified.",
				Run("Copy-FieldValue", "SiteUrl=" + _farm.Site.Url, "SourceFieldName=Title", "TargetFieldName=Title"));
			// For an unknown site, Export-SlamSite returns the exception text with no "error:"
			// prefix, while Copy-FieldValue below adds one.
			Assert.StartsWith("System.IO.FileNotFoundException: The site http://unknown-host/ could not be found",
				Run("Export-SlamSite", "SiteUrl=http://unknown-host/", "FileName=" + TempFile("site.xml")));
			Assert.StartsWith("error: FileNotFoundException: The site http://unknown-host/ could not be found",
				Run("Copy-FieldValue", "SiteUrl=http://unknown-host/", "ListName=Tags", "SourceFieldName=Title", "TargetFieldName=Title"));
		}
	}
}
