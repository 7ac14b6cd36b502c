/*
 * Runs host jobs against the shared farm from HostFixture and checks their text output. The first
 * request through the redirector page must answer 302 to its ReturnUrl and also report the
 * container provider, an administrator address and the Article default tags. The image module must
 * serve a picture library image resized to fit or cropped.
 */
using System.Collections.Generic;
using SharePointHost;
using Xunit;

namespace SlamCms.SharePoint.Tests
{
	[Collection("Host")]
	public class ApplicationTests
	{
		private readonly HostFixture _host;

		public ApplicationTests(HostFixture host)
		{
			_host = host;
		}

		[Fact]
		public void FirstRequestStartsTheApplicationAndTheRedirectorSendsToTheFrontEnd()
		{
			var output = new StartJob().Run(_host.Farm, new Dictionary<string, string> { { "url", "/_layouts/SlamCMS/Redirector.aspx?to=frontend&ReturnUrl=http://127.0.0.1:8080/link/x" } });

			Assert.Contains("first request: 302 Location: http://127.0.0.1:8080/link/x", output);
			Assert.Contains("container provider: SlamCms.SharePoint.Services.AutofacSlamCmsSharePointDependencyResolver", output);
			Assert.Contains("admin@example.com", output);
			Assert.Contains("Article default tags: news, guide", output);
		}

		[Fact]
		public void ImageModuleResizesAPictureLibraryImageToFitOrCropped()
		{
			// Without a query the image is served at 100x50, while width=50, height=50 and
			// crop=true give exactly 50x50.
			Assert.Equal("200 image/png 100x50", new ImageJob().Run(_host.Farm, new Dictionary<string, string>()));
			Assert.Equal("200 image/png 50x50", new ImageJob().Run(_host.Farm, new Dictionary<string, string> { { "query", "width=50&height=50&crop=true" } }));
		}
	}
}
