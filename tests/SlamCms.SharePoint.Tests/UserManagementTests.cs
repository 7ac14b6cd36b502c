/*
 * Exercises user management on the shared farm through UserServiceJob, PageJob and
 * PeoplePostbackJob. It covers listing publishers for keyword groups, saving a publisher's roles
 * and topics, copying group rights into the [Group] table on synchronize, and which postbacks
 * start that synchronization.
 */
using SharePointHost;
using SlamCms.SharePoint.Core;
using Xunit;

namespace SlamCms.SharePoint.Tests
{
	[Collection("Host")]
	public class UserManagementTests
	{
		private readonly HostFixture _host;

		public UserManagementTests(HostFixture host)
		{
			_host = host;
		}

		[Fact]
		public void PublishersAreTheKeywordGroupsMembersAndTagOwners()
		{
			// sEcho must come back unchanged in the JSON answer, as the second assertion checks;
			// iDisplayStart and iDisplayLength page the rows, here from the first row with up to
			// ten.
			var output = TaggingTests.Run(new UserServiceJob(), _host.Farm, "op=GetPublishers", "keywords=Editors;Publishers", "sEcho=3", "iDisplayStart=0", "iDisplayLength=10");

			Assert.Contains("200 {\"aaData\":[[\"Editors;Publishers\",\"2\",\"Content Editor (editor)\"", output);
			Assert.Contains("\"sEcho\":3", output);
		}

		[Fact]
		public void PublisherDetailSavesAPublishersGroupsAndTopicsButAddsNoOneTwice()
		{
			var saved = TaggingTests.Run(new PageJob(), _host.Farm, "url=/_layouts/SlamCMS/PublisherDetail.aspx?mode=Edit&userId=3&keywords=Editors", "click=btnSaveUser", "set.hdnSelectedRoles=2", "set.hdnSelectedTopics=103");
			Assert.Contains("commonModalDialogClose(1, 1)", saved);
			Assert.Contains("* Security (security)", TaggingTests.Run(new PageJob(), _host.Farm, "url=/_layouts/SlamCMS/PublisherDetail.aspx?mode=Edit&userId=3&keywords=Editors"));

			// The save above has already given user 3 roles, so adding that user again as a new
			// publisher must be refused with the duplicate message.
			var added = TaggingTests.Run(new PageJob(), _host.Farm, "url=/_layouts/SlamCMS/PublisherDetail.aspx?mode=New&keywords=Editors", "click=btnAddUser", "set.hdnSelectedUser=3", "set.hdnSelectedRoles=2");
			Assert.Contains("This user already exists and has roles assigned. Please update the existing user.", added);
		}

		[Fact]
		public void SynchronizeGivesAGroupTheRightsOfEveryBindingOnAWeb()
		{
			var farm = _host.Farm;
			var editors = farm.RootWeb.SiteGroups["Editors"];
			// Adds a Read binding for Editors on the knowledge center web before synchronizing;
			// the group's row in [Group] must then have 1 in its [Edit] column.
			farm.KnowledgeCenter.RoleAssignments.GetAssignmentByPrincipal(editors).RoleDefinitionBindings.Add(farm.RootWeb.RoleDefinitions["Read"]);

			TaggingTests.Run(new UserServiceJob(), farm, "op=Synchronize");

			Assert.Equal(1, SlamCmsContext.Data.Database.ExecuteScalar<int>("select [Edit] from [Group] where SiteCollectionGroupID = @id", new { id = editors.ID }));
		}

		[Fact]
		public void APostbackToAPeoplePageSynchronizesTheGroupsOthersDoNot()
		{
			var output = TaggingTests.Run(new PeoplePostbackJob(), _host.Farm);

			Assert.Contains("GET http://127.0.0.1:8090/_vti_bin/SlamCMS/UserManagementService.svc/Synchronize\nGET /_vti_bin/SlamCMS/UserManagementService.svc/Synchronize?\n200 (no content)", output);
			Assert.Contains("\"Content Editor (editor)\"", TaggingTests.Run(new UserServiceJob(), _host.Farm, "op=GetPublishers", "keywords=Editors", "sEcho=1", "iDisplayStart=0", "iDisplayLength=10"));
			// A postback to a page that is not a people page, here settings.aspx, must lead to no
			// request from the module within the given wait.
			Assert.EndsWith("no request from the module", TaggingTests.Run(new PeoplePostbackJob(), _host.Farm, "page=/_layouts/settings.aspx", "wait=2"));
		}
	}
}
