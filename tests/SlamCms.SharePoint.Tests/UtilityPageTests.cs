/*
 * Drives utility layout pages through PageJob on the shared farm, with the Page helper splitting
 * each name=value argument as TaggingTests.Run does. It checks clearing a list, the report of
 * content items missing from SharePoint, and turning named note fields into CKEditor fields.
 */
using SharePointHost;
using Xunit;

namespace SlamCms.SharePoint.Tests
{
	[Collection("Host")]
	public class UtilityPageTests
	{
		private readonly HostFixture _host;

		public UtilityPageTests(HostFixture host)
		{
			_host = host;
		}

		private string Page(params string[] args)
		{
			return TaggingTests.Run(new PageJob(), _host.Farm, args);
		}

		[Fact]
		public void ClearListEmptiesTheListOrNamesTheBadId()
		{
			// The same clear is first made as a reader, which must fail with
			// UnauthorizedAccessException, then without a user, which must report the list
			// cleared; a malformed or unknown ListID is named in the answer.
			Assert.Contains("UnauthorizedAccessException", Page("url=/_layouts/SlamCMS/ClearList.aspx?ListID={1a000000-0000-4000-8000-000000000005}", "add=knowledge-center/Tags", "title=Cloud", "user=i:0#.w|demo\\reader"));
			Assert.EndsWith("Tags has been cleared of items", Page("url=/_layouts/SlamCMS/ClearList.aspx?ListID={1a000000-0000-4000-8000-000000000005}", "add=knowledge-center/Tags", "title=Cloud"));
			Assert.EndsWith("nope is not a valid Guid", Page("url=/_layouts/SlamCMS/ClearList.aspx?ListID=nope"));
			Assert.EndsWith("{11111111-1111-1111-1111-111111111111} does not match a List in this Site Collection", Page("url=/_layouts/SlamCMS/ClearList.aspx?ListID={11111111-1111-1111-1111-111111111111}"));
		}

		[Fact]
		public void VerifyContentItemsReportsTheContentMissingFromSharePoint()
		{
			var output = Page("url=/_layouts/SlamCMS/VerifyContentItems.aspx", "click=btnVerify");

			// The report's header row follows the heading line, and a content item that SharePoint
			// lacks is listed with a [Retire] mark, its statuses and an edit link.
			Assert.Contains("Not in SharePoint\n| ContentItemID | Title | Status | SharePointStatus | EditLink |", output);
			Assert.Contains("[Retire] | a0000000-0000-4000-8000-000000000004 | Our 2019 office move | Live | Live | http://127.0.0.1:8090/", output);
		}

		[Fact]
		public void UpgradeNoteFieldsMakesTheNamedNoteFieldsCKEditorFields()
		{
			var output = Page("url=/_layouts/SlamCMS/UpgradeNoteFields.aspx", "click=btnUpdate", "set.txtFields=Identifier", "fields=knowledge-center/Tags");

			Assert.Contains("field Identifier: Slam Field SlamCms.SharePoint.FieldTypes.CKEditorFieldControl,", output);
		}
	}
}
