using System.Collections.Generic;
using SharePointHost;
using Xunit;

namespace SlamCms.SharePoint.Tests
{
	[Collection("Host")]
	public class FieldActionTests
	{
		private readonly HostFixture _host;

		public FieldActionTests(HostFixture host)
		{
			_host = host;
		}

		private string Run(string name)
		{
			return new FieldActionJob().Run(_host.Farm, new Dictionary<string, string> { { "name", name }, { "list", "GlobalSettings/Tag Categories" }, { "mode", "New" } });
		}

		[Fact]
		public void DisplayActionsRegisterTheirStyleAndRedirectSendsNewFormsThroughTheRedirector()
		{
			Assert.Contains(".ms-informationbar{ display:none}", Run("HideContentApprovalNote"));
			var redirect = Run("RedirectToFrontEndUrl");
			Assert.Contains("302 Location: /GlobalSettings/Lists/TagCategories/NewForm.aspx?SlamId=", redirect);
			Assert.Contains("Redirector.aspx", redirect);
		}
	}
}
