/*
 * Activates, deactivates and installs features through FeatureJob, passing a feature name, an
 * action and an optional web, then reads the job's text report. The report covers web.config
 * entries, global.asax, master pages and page contents. Each activation is paired with its
 * deactivation, so the other classes sharing the farm find the features off again. FieldTypes is
 * switched on before the module features and off after them. Outputs have "\r" removed, so the
 * "\n"-terminated expectations hold on any newline style.
 */
using System.Collections.Generic;
using SharePointHost;
using Xunit;

namespace SlamCms.SharePoint.Tests
{
	[Collection("Host")]
	public class FeatureTests
	{
		private readonly HostFixture _host;

		public FeatureTests(HostFixture host)
		{
			_host = host;
		}

		private string Run(string name, string action, string web = "")
		{
			return new FeatureJob().Run(_host.Farm, new Dictionary<string, string> { { "name", name }, { "action", action }, { "web", web } });
		}

		[Fact]
		public void ModuleFeatureWritesWebConfigAndGlobalAsaxAndTakesThemBackByOwner()
		{
			Run("FieldTypes", "activate");
			var on = Run("SlamCmsModule", "activate");
			Assert.Contains("web.config httpModules: SlamCmsModule, ContainerDisposalModule, PropertyInjectionModule", on);
			Assert.Contains("web.config trust level: WSS_Custom_SlamCMS", on);
			Assert.Contains("Inherits=\"SlamCms.SharePoint.Core.SlamCmsApplication", on);

			var off = Run("SlamCmsModule", "deactivate");
			// An empty list after "httpModules:" shows that the modules the feature added are
			// gone. FieldTypes' assembly entry stays until that feature is deactivated.
			Assert.Contains("web.config httpModules: \n", off.Replace("\r", ""));
			Assert.Contains("compilation assemblies: CKEditor.NET", off);
			Assert.Contains("Inherits=\"Microsoft.SharePoint.ApplicationRuntime.SPHttpApplication\"", off);
			Run("FieldTypes", "deactivate");
		}

		[Fact]
		public void WebApplicationFeaturesAddTheirEntriesAndPublishingSetsTheWcfQuotas()
		{
			Assert.Contains("compilation assemblies: CKEditor.NET, Version=3.6.4.0", Run("FieldTypes", "activate"));
			Run("ImageModule", "activate");
			var on = Run("UserManagement", "activate");
			Assert.Contains("httpModules: ImageModule, UserGroupSynchronizeModule\n", on.Replace("\r", ""));
			// The config path in appSettings is matched loosely, since it contains the farm's
			// path.
			Assert.Matches("appSettings: Slam.ConfigurationManager.Config=/.+/config/slam.config\r?\n", on);

			// Each deactivation removes only its own entries: ImageModule stays after
			// UserManagement goes.
			Assert.Contains("httpModules: ImageModule\nweb.config trust level: \nweb.config appSettings: \n", Run("UserManagement", "deactivate").Replace("\r", ""));
			Assert.Contains("httpModules: \n", Run("ImageModule", "deactivate").Replace("\r", ""));
			Assert.Contains("httpModules: \nweb.config trust level: \nweb.config appSettings: \nweb.config compilation assemblies: \n", Run("FieldTypes", "deactivate").Replace("\r", ""));
			// Installing Publishing reports each WCF quota set to Int32.MaxValue (2147483647).
			Assert.Contains("MaxReceivedMessageSize 2147483647, MaxBufferSize 2147483647, ReaderQuotasMaxStringContentLength 2147483647", Run("Publishing", "install"));
		}

		[Fact]
		public void BrandingSetsTheMasterPageOnEveryWebAndBack()
		{
			// Removing "slamCms_v4.master" first means a leftover "v4.master," can only come from
			// a web still on the plain master page.
			Assert.DoesNotContain("v4.master,", Run("Branding", "activate").Replace("slamCms_v4.master", ""));
			Assert.DoesNotContain("slamCms_v4", Run("Branding", "deactivate"));
		}

		[Fact]
		public void WebFeaturesDeleteTheirPagesAndWebParts()
		{
			// This feature works on the GlobalSettings web, so the web argument names it.
			Assert.Contains("Publishers.aspx, TagManager.aspx", Run("GlobalSettingsPages", "activate", "GlobalSettings"));
			Assert.DoesNotContain("Publishers.aspx", Run("GlobalSettingsPages", "deactivate", "GlobalSettings"));
			Assert.Contains("web parts on default.aspx: 2", Run("PublishingHomeSites", "activate"));
			Assert.Contains("web parts on default.aspx: 0", Run("PublishingHomeSites", "deactivate"));
		}
	}
}
