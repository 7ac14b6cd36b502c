/*
 * Runs named field actions through FieldActionJob on the shared farm and checks the text each one
 * writes. It covers a display action's style, the redirect of a new form through the redirector,
 * the expiration date set when an item is saved, and a document's file replaced by an upload. The
 * Run helper adds the list and the form mode, which default to a new form on GlobalSettings/Tag
 * Categories.
 */
using System;
using System.Collections.Generic;
using System.IO;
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

		private string Run(string name, string list = "GlobalSettings/Tag Categories", string mode = "New", Dictionary<string, string> args = null)
		{
			// Extra arguments are kept, but name, list and mode always overwrite keys of the same
			// name in them.
			args = args ?? new Dictionary<string, string>();
			args["name"] = name;
			args["list"] = list;
			args["mode"] = mode;
			return new FieldActionJob().Run(_host.Farm, args);
		}

		[Fact]
		public void DisplayActionsRegisterTheirStyleAndRedirectSendsNewFormsThroughTheRedirector()
		{
			Assert.Contains(".ms-informationbar{ display:none}", Run("HideContentApprovalNote"));
			var redirect = Run("RedirectToFrontEndUrl");
			Assert.Contains("302 Location: /GlobalSettings/Lists/TagCategories/NewForm.aspx?SlamId=", redirect);
			Assert.Contains("Redirector.aspx", redirect);
		}

		[Fact]
		public void SavingAContentItemSetsItsExpirationDate()
		{
			var output = Run("SetContentItemExpiration", "knowledge-center/Articles", "Edit", new Dictionary<string, string> { { "new.Title", "Expiring" }, { "expirationPeriod", "30" }, { "contentType", "Article" }, { "save", "1" } });

			// The expected date is today plus the 30 days given as expirationPeriod, in the short
			// date pattern of the current culture, so it moves with the day the test runs.
			Assert.Contains(" expires " + DateTime.Today.AddDays(30).ToString("d"), output);
		}

		[Fact]
		public void UpdatingADocumentReplacesItsFileWithTheUploadedOne()
		{
			var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "a.pdf"), "old");
			File.WriteAllText(Path.Combine(folder, "b.pdf"), "new one");
			// Uploads a.pdf to the library root and b.pdf to its uploads sub folder, so that
			// set.Replacement below can name the second file; the temporary folder is deleted once
			// both are uploaded.
			foreach (var name in new[] { "a.pdf", "b.pdf" })
				new FileUploadJob().Run(_host.Farm, new Dictionary<string, string> { { "library", "knowledge-center/Documents" }, { "file", Path.Combine(folder, name) }, { "subFolder", name == "b.pdf" ? "uploads" : "" } });
			Directory.Delete(folder, true);

			var output = Run("RegisterDocumentReplacementUploadField", "knowledge-center/Documents", "Edit", new Dictionary<string, string>
			{
				{ "id", "1" }, { "field", "Replacement" }, { "control", "EnhancedFileUploadFieldControl" }, { "prop.StorageMode", "Document Library" },
				{ "prop.SaveDocumentLibrary", "knowledge-center/Documents" }, { "set.Replacement", "/knowledge-center/Documents/uploads/b.pdf" }
			});

			Assert.Contains("function ShowUploadControl()", output);
			Assert.Contains("file Documents/b.pdf", output);
		}
	}
}
