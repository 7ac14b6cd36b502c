using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SharePointHost;
using SlamCms.SharePoint.Core;
using Xunit;

namespace SlamCms.SharePoint.Tests
{
	[Collection("Host")]
	public class TaggingTests
	{
		private readonly HostFixture _host;

		public TaggingTests(HostFixture host)
		{
			_host = host;
		}

		internal static string Run(HostJob job, Farm farm, params string[] args)
		{
			return job.Run(farm, args.Select(a => a.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1], StringComparer.OrdinalIgnoreCase));
		}

		[Fact]
		public void TagTreeHasTheCategoriesWithTheirTagsNested()
		{
			var output = Run(new TagServiceJob(), _host.Farm, "op=GetTagTree", "tagTreeId=main");

			Assert.StartsWith("GET /GlobalSettings/_vti_bin/TagTreeManagerService.svc/GetTagTree", output);
			// A node's children are written before its key: London under Europe.
			Assert.Matches("\"key\":\"13\\|13\\|802\\|8\".*\"key\":\"12\\|12\\|801\\|8\"", output);
			Assert.Contains("\"title\":\"Location\"", output);
		}

		// Matched on identifier or display name in any case; the identifier is shown when it differs.
		// The same through WCF's web hosting of the .svc in the hosted application.
		[Fact]
		public void ExistingTagNamesForTheAutoComplete()
		{
			var names = "[{\"id\":\"News\",\"info\":null,\"value\":\"News\"},{\"id\":\"New York (new-york)\",\"info\":null,\"value\":\"New York (new-york)\"}]";
			Assert.EndsWith("200 " + names, Run(new TagServiceJob(), _host.Farm, "op=GetExistingTagNames", "searchTerm=NEW"));
			Assert.EndsWith(": 200\n" + names, Run(new PageJob(), _host.Farm, "url=/_vti_bin/TagTreeManagerService.svc/GetExistingTagNames?searchTerm=NEW").Replace("\r", ""));
		}

		// A tag placed at sort order 0 and moved under a later sibling still leaves a tree the
		// front end's data context builds (RemoveTagHierarchyPosition invalidates it).
		[Fact]
		public void PlacedAndMovedTagKeepsTheTreeBuildableAndAMissingPositionFails()
		{
			var farm = _host.Farm;
			var placed = Run(new TagServiceJob(), farm, "op=GetNewTreeNodeForExistingTag", "parentKey=1|1", "tagName=Madrid (madrid)", "tagTreeId=main");
			var key = Regex.Match(placed, "\"key\":\"([^\"]+)\"").Groups[1].Value;
			Assert.EndsWith("|803|1", key);

			Assert.Contains("200", Run(new TagServiceJob(), farm, "op=MoveTagHierarchyPosition", "key=" + key, "target=2|2|102|1", "mode=over", "tagTreeId=main"));
			// A reader may not remove it; the position is still there for the administrator below.
			Run(new TagServiceJob(), farm, "op=RemoveTagHierarchyPosition", "key=" + key, "user=i:0#.w|demo\\reader");
			Assert.Contains("200", Run(new TagServiceJob(), farm, "op=RemoveTagHierarchyPosition", "key=" + key));
			Assert.Contains("500 InvalidOperationException", Run(new TagServiceJob(), farm, "op=RemoveTagHierarchyPosition", "key=" + key));
		}

		[Fact]
		public void ReorderedCategoriesReachTheTagCategoriesList()
		{
			Run(new TagServiceJob(), _host.Farm, "op=ReorderTagCategories", "orderedTagCategoryKeys=3|8,1|1,2|2");

			var list = _host.Farm.GlobalSettings.Lists["Tag Categories"];
			Assert.Equal(new[] { 2, 3, 1 }, new[] { 1, 2, 3 }.Select(id => Convert.ToInt32(list.GetItemById(id)["Display Order"])));
		}

		[Fact]
		public void DeleteTagNeedsTheRightToDeleteTags()
		{
			var tags = _host.Farm.GlobalSettings.Lists["Tags"];
			Run(new TagServiceJob(), _host.Farm, "op=DeleteTag", "key=7|7|107|1", "user=i:0#.w|demo\\reader");
			Assert.Equal("internal", tags.GetItemById(7)["Identifier"]);
			Assert.Equal(1, SlamCmsContext.Data.Database.ExecuteScalar<int>("select count(*) from [Tag] where TagID = @id", new { id = "107" }));

			Run(new TagServiceJob(), _host.Farm, "op=DeleteTag", "key=7|7|107|1");
			Assert.DoesNotContain(tags.Items.Cast<Microsoft.SharePoint.SPListItem>(), i => i.ID == 7);
			Assert.Equal(0, SlamCmsContext.Data.Database.ExecuteScalar<int>("select count(*) from [Tag] where TagID = @id", new { id = "107" }));
			Assert.DoesNotContain("|107|", Run(new TagServiceJob(), _host.Farm, "op=GetTagTree", "tagTreeId=main"));
		}
	}
}
