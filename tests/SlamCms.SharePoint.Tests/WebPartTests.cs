/*
 * Runs SharePoint web parts through TaggingTests.Run with a new WebPartJob against the host
 * fixture's farm, and checks the rendered text for each part type. Every run takes "name=value"
 * arguments: the part type, the part's properties, the web, the user and a page query. The
 * assertions match fragments of the output, such as redirect lines, iframe attributes, script
 * calls and links. The version check renders once before anything answers at the front end
 * address, and once while an HttpListener answers there.
 */
using System.Linq;
using System.Net;
using System.Text;
using SharePointHost;
using Xunit;

namespace SlamCms.SharePoint.Tests
{
	[Collection("Host")]
	public class WebPartTests
	{
		/// <summary>
		/// Fixture from the "Host" collection, so all tests in the collection share one host. Its
		/// Farm goes to every run.
		/// </summary>
		private readonly HostFixture _host;

		public WebPartTests(HostFixture host)
		{
			_host = host;
		}

		[Fact]
		public void HomeRedirectSendsToTheFrontEndUnlessPageView()
		{
			Assert.Contains("302 Location: http://127.0.0.1:8080/", TaggingTests.Run(new WebPartJob(), _host.Farm, "type=HomeRedirect"));
			// With a PageView query the part renders without redirecting, so "302" must not appear
			// anywhere in the output.
			Assert.DoesNotContain("302", TaggingTests.Run(new WebPartJob(), _host.Farm, "type=HomeRedirect", "query=PageView=Shared"));
		}

		[Fact]
		public void ExternalPagePassesThePageQueryAndTopSource()
		{
			var output = TaggingTests.Run(new WebPartJob(), _host.Farm, "type=ExternalPage", "Url=http://example.org/p?x=1", "FrameHeight=300", "query=a=1");

			Assert.Contains("height=\"300\"", output);
			// Worked case: the Url already holds "?x=1", so the page query a=1 and TopSource are
			// added with "&", which the HTML shows as &amp;. TopSource is the URL-encoded page
			// address including its own query, default.aspx?a=1.
			Assert.Contains("src=\"http://example.org/p?x=1&amp;a=1&amp;TopSource=http%3a%2f%2f127.0.0.1%3a8090%2fdefault.aspx%3fa%3d1\"", output);
		}

		// The front end's _admin/version (VersionController's JSON) answered at the tests' FrontEndUrl.
		[Fact]
		public void VersionCheckShowsTheFrontEndVersionsOrSaysItCannot()
		{
			// No listener is running yet, so the part cannot reach the front end and renders its
			// fallback text.
			Assert.Contains("The version can not be displayed.", TaggingTests.Run(new WebPartJob(), _host.Farm, "type=VersionCheck"));
			using (var listener = new HttpListener())
			{
				// The prefix takes every path under /_admin/. Only /_admin/version gets the JSON;
				// any other path gets an empty body.
				listener.Prefixes.Add("http://127.0.0.1:8080/_admin/");
				listener.Start();
				// BeginGetContext serves a single request. The callback answers the part's request
				// made during the second Run below.
				listener.BeginGetContext(r =>
				{
					var context = listener.EndGetContext(r);
					var body = Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath != "/_admin/version" ? "" :
						"{\"SlamCms\":{\"AssemblyVersion\":\"1.2.3.4\"},\"SlamCmsCore\":{\"AssemblyVersion\":\"5.6.7.8\"}}");
					context.Response.ContentType = "application/json";
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}, null);

				// Frontend and Core come from the listener's JSON (SlamCms and SlamCmsCore).
				// SharePoint and Slam are matched only as strings of digits and dots.
				Assert.Matches("src=\"http://versions.example/checkversion/\\?Frontend=1.2.3.4&amp;SharePoint=[0-9.]+&amp;Core=5.6.7.8&amp;Slam=[0-9.]+\"", TaggingTests.Run(new WebPartJob(), _host.Farm, "type=VersionCheck"));
			}
		}

		[Fact]
		public void PublishingAndTagManagerWebPartsRenderTheirUserControls()
		{
			// Local helper that puts the knowledge-center web and the admin user before each
			// call's own arguments.
			string Part(params string[] args) => TaggingTests.Run(new WebPartJob(), _host.Farm, new[] { "web=/knowledge-center", "user=admin" }.Concat(args).ToArray());

			Assert.Contains("<a href=\"http://127.0.0.1:8090/knowledge-center/Pages/Comments.aspx\">Manage comments</a>", Part("type=CommentsCounter"));
			Assert.Contains("<span class=\"pageSize\">5</span>", Part("type=ExpiringContent", "PageSize=5"));
			Assert.Contains("data-keywords=\"Editors\" data-page-size=\"20\"", Part("type=PublisherManager", "Keywords=Editors"));
			Assert.Contains("initializeTable('ctl02_ctl00_ContentTableContainer',10,'admin','Draft',30)", Part("type=PublishingContent", "ContentStatus=Draft"));
			Assert.Contains(",10,'admin','','51000000-0000-4000-8000-000000000001',30)", Part("type=PublishingSiteContent"));
			Assert.Contains("<a href=\"http://127.0.0.1:8090/events\">Events</a>", Part("type=PublishingSitesLinks"));
			// Without a tree query the tag manager redirects to its own page with tree=main. With
			// that query (next assertion) it renders the script that points at the tag tree
			// service.
			Assert.Contains("302 Location: /GlobalSettings/default.aspx?tree=main", TaggingTests.Run(new WebPartJob(), _host.Farm, "type=TagManager", "web=/GlobalSettings"));
			Assert.Contains("tagManagerServiceUrl = '/GlobalSettings/_vti_bin/TagTreeManagerService.svc'", TaggingTests.Run(new WebPartJob(), _host.Farm, "type=TagManager", "web=/GlobalSettings", "query=tree=main"));
		}
	}
}
