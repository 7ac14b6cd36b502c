using System.Collections.Generic;
using SharePointHost;
using Xunit;

namespace SlamCms.SharePoint.Tests
{
	[Collection("Host")]
	public class FieldControlTests
	{
		private readonly HostFixture _host;

		public FieldControlTests(HostFixture host)
		{
			_host = host;
		}

		[Fact]
		public void NewFormRendersTheTemplateAndSavesThePostedValue()
		{
			var output = new FieldControlJob().Run(_host.Farm, new Dictionary<string, string>
			{
				{ "list", "GlobalSettings/Tag Trees" }, { "add", "Locked Note" }, { "control", "UneditableTextFieldControl" }, { "set.Locked Note", "hello" }
			});

			Assert.Contains("value=\"hello\"", output);
			Assert.Contains("Locked Note=hello", output);
		}
	}
}
