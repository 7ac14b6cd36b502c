using SharePointHost;
using Xunit;

namespace SlamCms.SharePoint.Tests
{
	[Collection("Host")]
	public class PublishingTests
	{
		private readonly HostFixture _host;

		public PublishingTests(HostFixture host)
		{
			_host = host;
		}

		[Fact]
		public void CommentsOfASiteComeAsDataTablesRows()
		{
			var output = TaggingTests.Run(new CommentsServiceJob(), _host.Farm, "op=GetComments", "siteId=51000000-0000-4000-8000-000000000001", "sEcho=1", "iDisplayStart=0", "iDisplayLength=10");

			Assert.Contains("\"Demo Reader\",\"Very useful, thanks!\"", output);
			Assert.Contains("\"iTotalRecords\":2", output);
		}
	}
}
