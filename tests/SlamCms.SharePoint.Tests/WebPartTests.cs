using SharePointHost;
using Xunit;

namespace SlamCms.SharePoint.Tests
{
	[Collection("Host")]
	public class WebPartTests
	{
		private readonly HostFixture _host;

		public WebPartTests(HostFixture host)
		{
			_host = host;
		}

		[Fact]
		public void HomeRedirectSendsToTheFrontEndUnlessPageView()
		{
			Assert.Contains("302 Location: http://127.0.0.1:8080/", TaggingTests.Run(new WebPartJob(), _host.Farm, "type=HomeRedirect"));
			Assert.DoesNotContain("302", TaggingTests.Run(new WebPartJob(), _host.Farm, "type=HomeRedirect", "query=PageView=Shared"));
		}

		[Fact]
		public void ExternalPagePassesThePageQueryAndTopSource()
		{
			var output = TaggingTests.Run(new WebPartJob(), _host.Farm, "type=ExternalPage", "Url=http://example.org/p?x=1", "FrameHeight=300", "query=a=1");

			Assert.Contains("height=\"300\"", output);
			Assert.Contains("src=\"http://example.org/p?x=1&amp;a=1&amp;TopSource=http%3a%2f%2f127.0.0.1%3a8090%2fdefault.aspx%3fa%3d1\"", output);
		}
	}
}
