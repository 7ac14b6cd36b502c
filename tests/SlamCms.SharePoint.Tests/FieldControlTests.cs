/*
 * Renders SLAM field controls and their editors through host jobs and checks the HTML and saved
 * values each job reports. Form and Run build the job's dictionary from "key=value" strings. Keys
 * with the prefixes "set.", "prop." and "new." carry posted values, field properties and item
 * values through to the job. The other keys, such as "add", "control", "mode" and "id", name the
 * field to add, its control type and the form mode. Each test works on a list path under a web of
 * the shared farm, and a few also check rows in the SLAM database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SharePointHost;
using SlamCms.SharePoint.Core;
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

		private string Form(string list, params string[] args)
		{
			return Run(new FieldControlJob(), list, args);
		}

		/// <summary>
		/// The "list" entry is set first, so a "list=" argument replaces it, and a later duplicate
		/// key replaces an earlier one. The key is the text before the first '=' and the value is
		/// all the rest, so "query=IsDlg=1&amp;Source=/x" gives key "query" and value
		/// "IsDlg=1&amp;Source=/x".
		/// </summary>
		private string Run(HostJob job, string list, params string[] args)
		{
			var values = new Dictionary<string, string> { { "list", list } };
			foreach (var arg in args)
				values[arg.Split('=')[0]] = arg.Substring(arg.IndexOf('=') + 1);
			return job.Run(_host.Farm, values);
		}

		[Fact]
		public void NewFormRendersTheTemplateAndSavesThePostedValue()
		{
			// Built by hand instead of through Form, with the same keys.
			var output = new FieldControlJob().Run(_host.Farm, new Dictionary<string, string>
			{
				{ "list", "GlobalSettings/Tag Trees" }, { "add", "Locked Note" }, { "control", "UneditableTextFieldControl" }, { "set.Locked Note", "hello" }
			});

			// The value attribute shows the rendered input, and "Locked Note=hello" shows the
			// value that was saved.
			Assert.Contains("value=\"hello\"", output);
			Assert.Contains("Locked Note=hello", output);
		}

		[Fact]
		public void ValueControlsRenderEachModeTakeThePostAndValidate()
		{
			var ck = Form("GlobalSettings/Tag Trees", "add=Body", "control=CKEditorFieldControl", "set.Body=<p>hi</p>");
			Assert.Contains("CKEDITOR.replace", ck);
			Assert.Contains("Body=<p>hi</p>", ck);
			// A postback whose value SharePoint keeps cached still reads the editors.
			Assert.Contains("Body=<p>again</p>", Form("GlobalSettings/Tag Trees", "add=Body", "control=CKEditorFieldControl", "query=cached=1", "set.Body=<p>again</p>"));
			Assert.Contains("Locked Note=kept", Form("GlobalSettings/Tag Trees", "add=Locked Note", "control=UneditableTextFieldControl", "query=cached=1", "set.Locked Note=kept"));
			// Display mode HTML-encodes the stored markup instead of rendering it.
			Assert.Contains("Body: <div><span>&lt;p&gt;x&lt;/p&gt;</span></div>", Form("GlobalSettings/Tag Trees", "mode=Display", "new.Body=<p>x</p>"));

			// The filter keeps only tags whose Identifier is "security", so the Cloud Computing
			// option must not appear.
			var lookup = Form("GlobalSettings/Tag Categories", "add=Tag", "control=FilteredLookupFieldControl", "prop.LookupList=GlobalSettings/Tags", "prop.LookupField=Title",
				"prop.FieldValueType=Item Text", "prop.FilterQuery=<Where><Eq><FieldRef Name=\"Identifier\"/><Value Type=\"Text\">security</Value></Eq></Where>", "mode=Edit", "id=1", "set.Tag=Security");
			Assert.Contains(">Security</option>", lookup);
			Assert.DoesNotContain("Cloud Computing", lookup);
			Assert.Contains("Tag=Security", lookup);
			// With the field required and saved with no value, the control reports the
			// required-field message.
			Assert.Contains("You must specify a value for this required field.", Form("GlobalSettings/Tag Categories", "add=Tag", "control=FilteredLookupFieldControl", "required=1", "save=1"));

			var upload = Form("GlobalSettings/Site/List Defaults", "add=File", "control=EnhancedFileUploadFieldControl", "prop.StorageMode=Document Library",
				"prop.SaveDocumentLibrary=knowledge-center/Documents", "set.File=/knowledge-center/Documents/a.pdf");
			// The library URL is resolved against the host's base URL.
			Assert.Contains("<span class=\"libraryUrl\">http://127.0.0.1:8090/knowledge-center/Documents</span>", upload);
			Assert.Contains("File=/knowledge-center/Documents/a.pdf", upload);
		}

		[Fact]
		public void ContextControlsFindTheContentItemTheEditFormAndTheSites()
		{
			var link = Form("knowledge-center/Faqs", "add=Link", "control=SlamIDLinkFieldControl", "mode=Display", "new.Title=Why");
			// The link is built from the item's type name, a GUID and its title.
			Assert.Matches("href=\"http://127.0.0.1:8080/Faq/[-0-9a-f]+/Why\">View</a>", link);

			var redirect = Form("knowledge-center/Faqs", "add=Redirect", "control=FormRedirectFieldControl", "query=IsDlg=1&Source=/x");
			// The redirect passes IsDlg and Source on to the edit form, with Source URL-encoded:
			// "/x" becomes "%2Fx".
			Assert.Contains("302 Location: http://127.0.0.1:8090/knowledge-center/Lists/Faqs/EditForm.aspx?id=0&IsDlg=1&Source=%2Fx", redirect);

			var zone = Form("GlobalSettings/Zones", "add=Sites", "control=ZoneSiteLookupFieldControl", "set.Sites=Events");
			// The zone lookup saves the chosen site's ID, not its title "Events".
			Assert.Contains("Sites=51000000-0000-4000-8000-000000000002", zone);
			// The application is started before SlamCmsContext.Data is used for the database
			// checks.
			_host.Farm.StartApplication();
			Assert.Equal(1, SlamCmsContext.Data.Database.ExecuteScalar<int>("select count(*) from [SLAM].[Site] where SiteID = '51000000-0000-4000-8000-000000000003'"));
			Assert.Equal(1, SlamCmsContext.Data.Database.ExecuteScalar<int>("select count(*) from [ZoneSite] where ZoneID <> 'default' and SiteID = '51000000-0000-4000-8000-000000000002'"));
		}

		[Fact]
		public void EditorsLoadAndSaveTheFieldsSettings()
		{
			var list = "GlobalSettings/Feature Locations";
			// The first call sets the field's control and its FixedValue, and the rendered editor
			// shows that value. The second call posts a new value through the editor's
			// txtFixedValue box.
			var fixedValue = Run(new FieldEditorJob(), list, "field=Fixed", "control=FixedValueFieldControl", "prop.FixedValue=abc", "editor=FixedValueFieldEditor");
			Assert.Contains("value=\"abc\"", fixedValue);
			Assert.Contains("FixedValue=xyz", Run(new FieldEditorJob(), list, "field=Fixed", "editor=FixedValueFieldEditor", "set.txtFixedValue=xyz"));
			Assert.Contains("ImageUploadPath=/knowledge-center/Images/, RichText=True", Run(new FieldEditorJob(), list, "field=Body", "control=CKEditorFieldControl",
				"editor=CKEditorFieldEditor", "set.ddlImageLibraryList=knowledge-center - Images", "set.saveAsRichTextCheck=true"));
			// The posted save type and query replace the field's settings, while LookupField keeps
			// the value set through prop.
			Assert.Contains("FieldValueType=Item ID, FilterQuery=<Where/>, LookupField=Title", Run(new FieldEditorJob(), list, "field=Tag", "control=FilteredLookupFieldControl",
				"prop.LookupList=GlobalSettings/Tags", "prop.LookupField=Title", "prop.DefaultToFirstValue=False", "editor=FilteredLookupFieldEditor", "set.ddlLookupFieldSaveValue=Item ID", "set.txtQuery=<Where/>"));
			var upload = Run(new FieldEditorJob(), list, "field=File", "control=EnhancedFileUploadFieldControl", "editor=EnhancedFileUploadFieldEditor",
				"set.ddlStorageMode=Picture Library", "set.ddSavePictureList=knowledge-center - Images", "set.txtMaxFilesPerListItem=2");
			Assert.Contains("MaxFilesPerListItem=2", upload);
			Assert.Contains("StorageMode=Picture Library", upload);
			// The page never shows the stored secret key, and a save with its box left empty keeps it.
			var secret = Run(new FieldEditorJob(), list, "field=Store", "control=EnhancedFileUploadFieldControl", "prop.StorageMode=Amazon S3", "prop.S3SecretKey=topsecret",
				"editor=EnhancedFileUploadFieldEditor", "set.txtMaxFilesPerListItem=3");
			Assert.DoesNotContain("value=\"topsecret\"", secret);
			Assert.Contains("S3SecretKey=topsecret", secret);
			Assert.Contains("MaximumItems=5, RelationshipList=", Run(new FieldEditorJob(), list, "field=Related", "control=FixedValueFieldControl", "editor=RelationshipPicker", "set.ddlList=Tags", "set.txtMaxItems=5"));
		}

		[Fact]
		public void UploadPageStoresThePostedFileInTheLibrary()
		{
			// A GUID name keeps the temp file unique. It is deleted as soon as the job has read
			// it.
			var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
			File.WriteAllText(file, "png bytes");
			var output = new FileUploadJob().Run(_host.Farm, new Dictionary<string, string> { { "library", "knowledge-center/Images" }, { "file", file }, { "uniqueName", "u1" }, { "subFolder", "/f1/" } });
			File.Delete(file);

			// "png bytes" is 9 characters, which WriteAllText writes as 9 UTF-8 bytes without a
			// byte-order mark. uniqueName sets the file name, the posted file's extension is kept,
			// and subFolder places it in f1.
			Assert.Contains("Images/f1/u1.png (9 bytes)", output);
		}
	}
}
