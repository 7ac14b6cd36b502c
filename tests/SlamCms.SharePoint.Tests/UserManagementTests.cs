using SharePointHost;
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
			var output = TaggingTests.Run(new UserServiceJob(), _host.Farm, "op=GetPublishers", "keywords=Editors;Publishers", "sEcho=3", "iDisplayStart=0", "iDisplayLength=10");

			Assert.Contains("200 {\"aaData\":[[\"Editors;Publishers\",\"2\",\"Content Editor (editor)\"", output);
			Assert.Contains("\"iTotalRecords\":1,\"sEcho\":3", output);
		}
	}
}
