/*
 * Turns the product's cmdlets into command-line jobs and adds two jobs that prepare sites for
 * them. CmdletJob<T> takes its name from the cmdlet's CmdletAttribute and its usage from the
 * properties marked with ParameterAttribute. It binds the key=value pairs to those properties,
 * invokes the cmdlet and prints its output and errors, plus its verbose messages on request. After
 * a run with no errors, a subclass's Report appends what the cmdlet left behind, mostly through
 * Describe, which walks a web and its subwebs. AddSampleContentJob fills a web with lists, files,
 * a page and navigation, and NewSPSiteJob makes an empty site collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.PowerShell;
using SlamCms.SharePoint.PowerShell;

namespace SharePointHost
{
	/// <summary>
	/// Runs one of the product's cmdlets as SharePoint's management shell does: the job's key=value
	/// pairs bind the cmdlet's parameters (a switch by Name=true), Invoke() checks the mandatory ones
	/// and processes the record, and the job prints what the cmdlet wrote, its errors and, with
	/// Verbose=true, its verbose messages; then the state of the site the cmdlet worked on.
	/// </summary>
	public abstract class CmdletJob<T> : HostJob where T : SPCmdlet, new()
	{
		public override string Name
		{
			get
			{
				// Indexing [0] throws when T has no CmdletAttribute; the name joins verb and noun
				// with a hyphen, so a verb "Get" and a noun "Item" give "Get-Item".
				var a = (CmdletAttribute)typeof(T).GetCustomAttributes(typeof(CmdletAttribute), false)[0];
				return a.VerbName + "-" + a.NounName;
			}
		}

		public override string Usage
		{
			get
			{
				// Optional parameters are bracketed and switches show "=true"; a mandatory string
				// SiteUrl and an optional switch Force give "SiteUrl=... [Force=true]", in the
				// order reflection returns the properties.
				return string.Join(" ", Parameters().Select(p => (Attribute(p).Mandatory ? "" : "[") + p.Name
					+ (p.PropertyType == typeof(SwitchParameter) ? "=true" : "=...") + (Attribute(p).Mandatory ? "" : "]")));
			}
		}

		public override string Run(Farm farm, IDictionary<string, string> args)
		{
			var cmdlet = new T();
			bool verbose = false;
			foreach (var pair in args)
			{
				// Verbose is consumed by the job and never bound to a property; any value other
				// than exactly "false" turns it on, so "False" or "0" enable it too.
				if (pair.Key.Equals("Verbose", StringComparison.OrdinalIgnoreCase))
				{
					verbose = pair.Value != "false";
					continue;
				}
				// Keys match property names case-insensitively; an unknown key throws here, before
				// Invoke, so the cmdlet does nothing.
				var p = Parameters().FirstOrDefault(x => x.Name.Equals(pair.Key, StringComparison.OrdinalIgnoreCase));
				if (p == null)
					throw new ArgumentException("A parameter cannot be found that matches parameter name '" + pair.Key + "'.");
				// Only switch and string parameters can be bound: switches become true unless the
				// value is "false", and every other property receives the raw string, which
				// SetValue rejects for any other type.
				p.SetValue(cmdlet, p.PropertyType == typeof(SwitchParameter) ? (object)new SwitchParameter(pair.Value != "false") : pair.Value, null);
			}

			// The exception is kept rather than rethrown so that output and errors written before
			// it are still printed.
			Exception failure = null;
			try
			{
				cmdlet.Invoke();
			}
			catch (Exception e)
			{
				// A terminating error: a missing mandatory parameter, or an exception the cmdlet lets through.
				failure = e;
			}
			var text = new StringBuilder();
			foreach (var o in cmdlet.Output)
				text.AppendLine(Convert.ToString(o));
			foreach (var e in cmdlet.Errors)
				text.AppendLine("error: " + e.Category + ": " + e.Exception.GetType().Name + ": " + e.Exception.Message);
			if (verbose)
				foreach (var m in cmdlet.VerboseMessages)
					text.AppendLine("verbose: " + m);
			// Report runs only when Invoke returned and no non-terminating error was recorded, so
			// it describes the state after a clean run.
			if (failure != null)
				text.AppendLine("error: " + failure.GetType().Name + ": " + failure.Message);
			else if (cmdlet.Errors.Count == 0)
				Report(cmdlet, text);
			return text.ToString().TrimEnd();
		}

		/// <summary>
		/// The default adds nothing; CopyFieldValueJob keeps it and prints only output and errors.
		/// </summary>
		protected virtual void Report(T cmdlet, StringBuilder text) { }

		/// <summary>
		/// A public instance property counts as a parameter only when it carries
		/// ParameterAttribute; reflection runs again on every call, once per argument in Run.
		/// </summary>
		static IEnumerable<PropertyInfo> Parameters()
		{
			return typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => Attribute(p) != null);
		}

		static ParameterAttribute Attribute(PropertyInfo p)
		{
			// Returns null when the attribute is absent, which is the test Parameters filters on.
			return (ParameterAttribute)p.GetCustomAttributes(typeof(ParameterAttribute), true).FirstOrDefault();
		}

		// The web at url and its subwebs: lists with their items, site columns and content types.
		protected static void Describe(string url, StringBuilder text)
		{
			SPWeb web;
			try
			{
				// A FileNotFoundException while opening the site makes Describe append nothing, so
				// a report on a missing site is empty rather than a failure.
				web = new SPSite(url).OpenWeb();
			}
			catch (FileNotFoundException)
			{
				return;
			}
			Describe(web, "", text);
		}

		static void Describe(SPWeb web, string indent, StringBuilder text)
		{
			// One line per web: path, title, field and content type counts and quick launch
			// titles; its lists follow, two spaces deeper, and each subweb recurses with two more
			// spaces of indent.
			text.AppendFormat("{0}web {1} \"{2}\": {3} fields, {4} content types, quick launch [{5}]", indent, web.ServerRelativeUrl, web.Title,
				web.Fields.Count, web.ContentTypes.Count, string.Join(", ", web.Navigation.QuickLaunch.Cast<Microsoft.SharePoint.Navigation.SPNavigationNode>().Select(n => n.Title)));
			text.AppendLine();
			foreach (SPList list in web.Lists)
				text.AppendFormat("{0}  list {1}: {2} items, {3} fields, {4} views{5}", indent, list.Title, list.ItemCount, list.Fields.Count, list.Views.Count, Environment.NewLine);
			foreach (SPWeb child in web.Webs)
				Describe(child, indent + "  ", text);
		}
	}

	public class ExportSlamSiteJob : CmdletJob<SpCmdletExportSlamSite>
	{
		protected override void Report(SpCmdletExportSlamSite cmdlet, StringBuilder text)
		{
			// No file means the export wrote nothing, so nothing is reported.
			var file = new FileInfo(cmdlet.FileName);
			if (!file.Exists)
				return;
			Describe(cmdlet.SiteUrl, text);
			var xml = XDocument.Load(file.FullName);
			text.AppendFormat("wrote {0} ({1} bytes):", file.FullName, file.Length);
			// Descendants counts elements at any depth, so the line reads like " 1 Site 3 List 12
			// Field ..." with one count per name, zeros included.
			foreach (var name in new[] { "Site", "List", "Field", "ContentType", "View", "ListItem", "DocumentListItem", "FolderListItem", "QuickLaunchItem", "Property", "Feature" })
				text.AppendFormat(" {0} {1}", xml.Descendants(name).Count(), name);
			text.AppendLine();
			foreach (var f in xml.Descendants("DocumentListItem"))
			{
				// Each DocumentListItem's FileId names a folder under Documents beside the export
				// file; its file names are listed, or "missing" when the folder is absent.
				var path = Path.Combine(file.DirectoryName, @"Documents\" + f.Attribute("FileId").Value);
				text.AppendFormat("file {0}: {1}{2}", f.Attribute("Url").Value, Directory.Exists(path) ? string.Join(", ", Directory.GetFiles(path).Select(Path.GetFileName)) : "missing", Environment.NewLine);
			}
		}
	}

	public class ImportSlamSiteJob : CmdletJob<SpCmdletImportSlamSite>
	{
		protected override void Report(SpCmdletImportSlamSite cmdlet, StringBuilder text) { Describe(cmdlet.SiteUrl, text); }
	}

	public class NewPublishingSiteJob : CmdletJob<SpCmdletNewPublishingSite>
	{
		protected override void Report(SpCmdletNewPublishingSite cmdlet, StringBuilder text)
		{
			// The new web is looked up under the parent site's web by NewSiteUrl; when it does not
			// exist, nothing is reported.
			var web = new SPSite(cmdlet.ParentSiteUrl).OpenWeb().Webs[cmdlet.NewSiteUrl];
			if (!web.Exists)
				return;
			text.AppendFormat("web {0} \"{1}\" ({2})", web.ServerRelativeUrl, web.Title, web.WebTemplate);
			text.AppendLine();
			// One line per role assignment: the member and each bound role definition with its
			// base permissions.
			foreach (SPRoleAssignment a in web.RoleAssignments)
				text.AppendFormat("  {0}: {1}{2}", a.Member.Name, string.Join(", ", a.RoleDefinitionBindings.Cast<SPRoleDefinition>().Select(d => d.Name + " (" + d.BasePermissions + ")")), Environment.NewLine);
		}
	}

	public class CopyFieldValueJob : CmdletJob<SpCmdletCopyFieldValue>
	{
	}

	public class CopySiteStructureJob : CmdletJob<SpCmdletCopySiteStructure>
	{
		protected override void Report(SpCmdletCopySiteStructure cmdlet, StringBuilder text) { Describe(cmdlet.DestinationSiteUrl, text); }
	}

	/// <summary>
	/// What an editor builds in a web before it is exported or copied: a site column (Region) and a
	/// site content type (Office) used by the list Offices, a list Contacts with a lookup to Offices,
	/// the library Documents (made if missing) with a folder and two files, a page default.aspx with a web part, quick
	/// launch headings (Sites, Documents) and a web property. Items carry SLAM IDs.
	/// </summary>
	public class AddSampleContentJob : HostJob
	{
		public override string Name { get { return "Add-SampleContent"; } }

		public override string Usage { get { return "Url=..."; } }

		public override string Run(Farm farm, IDictionary<string, string> args)
		{
			var web = new SPSite(Arg(args, "Url")).OpenWeb();
			// Fields.Add returns the internal name, so the field object is fetched by it before
			// its group is set.
			var region = web.Fields.GetFieldByInternalName(web.Fields.Add("Region", SPFieldType.Text, false));
			region.Group = "SlamCms Sample";
			// Office derives from the root web's Item content type, so it inherits Title.
			var office = web.ContentTypes.Add(new SPContentType(web.Site.RootWeb.ContentTypes["Item"], web.ContentTypes, "Office") { Group = "SlamCms Sample" });
			office.FieldLinks.Add(new SPFieldLink(region));
			office.Update();

			var offices = web.Lists[web.Lists.Add("Offices", "Our offices", SPListTemplateType.GenericList)];
			// Content types must be enabled on the list before Office can be added; the list's
			// copy replaces the office variable, so items get the list-level content type id.
			offices.ContentTypesEnabled = true;
			office = offices.ContentTypes.Add(office);
			offices.Update();
			var contacts = web.Lists[web.Lists.Add("Contacts", "", SPListTemplateType.GenericList)];
			// The lookup refers to Offices by its ID in braces ("B" format) and shows its Title.
			contacts.Fields.AddFieldAsXml("<Field Type=\"Lookup\" DisplayName=\"Office\" List=\"" + offices.ID.ToString("B") + "\" ShowField=\"Title\" />");
			foreach (var list in new[] { offices, contacts })
				list.Fields.AddFieldAsXml("<Field Type=\"Text\" DisplayName=\"SLAM ID\" Name=\"SLAM_x0020_ID\" />");
			// Each "Title:Region" string is split at the colon; ToList creates both items now, so
			// items[1] is the New York office.
			var items = new[] { "London:Europe", "New York:North America" }.Select(o => Add(offices, o.Split(':')[0], "Region", o.Split(':')[1], office)).ToList();
			// SPFieldLookupValue's string form ("id;#title") is what a lookup field stores,
			// linking Ann Lee to New York.
			Add(contacts, "Ann Lee", "Office", new SPFieldLookupValue(items[1].ID, items[1].Title).ToString(), null);

			// An existing Documents library is reused; otherwise a document library is created.
			var documents = web.Lists.TryGetList("Documents") ?? web.Lists[web.Lists.Add("Documents", "", SPListTemplateType.DocumentLibrary)];
			documents.RootFolder.Files.Add("welcome.txt", Encoding.UTF8.GetBytes("Welcome to " + web.Title), false);
			documents.RootFolder.SubFolders.Add("Reports").Files.Add("summary.txt", Encoding.UTF8.GetBytes("Quarterly summary"), false);
			// The page is overwritten if present, and its web part goes into zone "Left" at index
			// 0.
			var page = web.Files.Add("default.aspx", Encoding.UTF8.GetBytes("<%@ Page %><html><body>" + web.Title + "</body></html>"), true);
			page.GetLimitedWebPartManager(System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared).AddWebPart(new NoteWebPart { Title = "Welcome note" }, "Left", 0);

			web.Navigation.QuickLaunch.AddAsLast(new Microsoft.SharePoint.Navigation.SPNavigationNode("Sites", web.ServerRelativeUrl));
			var node = web.Navigation.QuickLaunch.AddAsLast(new Microsoft.SharePoint.Navigation.SPNavigationNode("Documents", documents.RootFolder.ServerRelativeUrl));
			node.Children.AddAsLast(new Microsoft.SharePoint.Navigation.SPNavigationNode("Reports", documents.RootFolder.ServerRelativeUrl + "/Reports"));
			// Properties.Update saves the property bag; web.Update then saves the web and its
			// navigation.
			web.Properties["slamcms.sample"] = "added " + DateTime.Today.ToString("yyyy-MM-dd");
			web.Properties.Update();
			web.Update();
			return "added to " + web.Url + ": site column Region, content type Office, lists Offices (2 items), Contacts (1 item), library Documents (2 files), page default.aspx, quick launch Sites and Documents";
		}

		static SPListItem Add(SPList list, string title, string field, string value, SPContentType contentType)
		{
			var item = list.Items.Add();
			item["Title"] = title;
			item[field] = value;
			// The SLAM ID is the list title plus ItemCount + 1, read before the item is saved: the
			// first item of an empty Offices list gets "Offices-1", the next "Offices-2".
			item["SLAM ID"] = list.Title + "-" + (list.ItemCount + 1);
			if (contentType != null)
				item["ContentTypeId"] = contentType.Id;
			item.Update();
			return item;
		}
	}

	// A web part of the sample page.
	public class NoteWebPart : System.Web.UI.WebControls.WebParts.WebPart
	{
	}

	/// <summary>
	/// SharePoint's own New-SPSite: a new, empty site collection at Url (for Import-SlamSite).
	/// </summary>
	public class NewSPSiteJob : HostJob
	{
		public override string Name { get { return "New-SPSite"; } }

		public override string Usage { get { return "Url=... [Name=...]"; } }

		public override string Run(Farm farm, IDictionary<string, string> args)
		{
			// Name defaults to "Site" when it is not given.
			var site = SPSite.Create(Arg(args, "Url"), Arg(args, "Name", "Site"));
			return "created site collection " + site.Url;
		}
	}
}
