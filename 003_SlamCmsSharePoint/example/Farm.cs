using System;
using System.IO;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using SlamCms.Stubs.SqlServer;

namespace SharePointHost
{
	/// <summary>
	/// The example's SharePoint farm in the SharePoint stand-in: one site collection at the
	/// environment's AdminUrl with the GlobalSettings web (the lists the product looks up by name)
	/// and the content webs, over the content database of the data folder. BuildContent (the
	/// content lists SLAM copies) and BuildGlobalSettings (the settings lists' fields and items) are
	/// written beside this file.
	/// </summary>
	public partial class Farm
	{
		public const string DatabaseFileName = "SlamCmsDemo.db";

		public SPSite Site { get; private set; }
		public SPWeb RootWeb { get; private set; }
		public SPWeb GlobalSettings { get; private set; }
		public SPWeb KnowledgeCenter { get; private set; }
		public SPWeb Events { get; private set; }
		public string DataFolder { get; private set; }
		public SPWebApplication WebApplication { get; private set; }

		public static string RepositoryRoot
		{
			get
			{
				var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
				while (directory != null && !File.Exists(Path.Combine(directory.FullName, "SlamCms.sln")))
					directory = directory.Parent;
				if (directory == null)
					throw new DirectoryNotFoundException("SlamCms.sln not found above " + AppDomain.CurrentDomain.BaseDirectory);
				return directory.FullName;
			}
		}

		/// <summary>
		/// The connection strings of the environment and of slam.config name the database as
		/// |DataDirectory|/SlamCmsDemo.db; a missing one is created from the schema and demo data.
		/// </summary>
		public static Farm Build(string dataFolder)
		{
			dataFolder = Path.GetFullPath(dataFolder);
			Directory.CreateDirectory(dataFolder);
			AppDomain.CurrentDomain.SetData("DataDirectory", dataFolder);
			SqlServerProviderFactory.Register();
			SqlServerProviderServices.Register();
			var database = Path.Combine(dataFolder, DatabaseFileName);
			if (!File.Exists(database))
				CreateDatabase(database);

			var farm = new Farm { DataFolder = dataFolder };
			var url = SlamCms.Configuration.ConfigurationManager.Environment.DefaultApplication.AdminUrl;
			farm.Site = SPSite.Create(url, "SlamCms");
			farm.RootWeb = farm.Site.RootWeb;
			farm.WebApplication = farm.Site.WebApplication;
			farm.WebApplication.IisSettings[SPUrlZone.Default] = new SPIisSettings(IisFolder());
			FeatureJob.RegisterAll();
			// Fixed web ids, so that the rows the product writes for webs (SLAM's Site table) match on every run.
			farm.RootWeb.ID = new Guid("51000000-0000-4000-8000-000000000000");
			farm.GlobalSettings = farm.RootWeb.Webs.Add(SlamCms.SharePoint.Constants.SiteNames.GlobalSettings, "Global Settings", "", 1033, "STS#0", false, false);
			farm.GlobalSettings.ID = new Guid("51000000-0000-4000-8000-000000000003");
			foreach (var name in new[] { "Content Types", "Feature Locations", "Site/List Defaults", "Tags", "Tag Categories", "Tag Trees", "Zones" })
				farm.GlobalSettings.Lists.Add(name, "", SPListTemplateType.GenericList);
			farm.KnowledgeCenter = farm.RootWeb.Webs.Add("knowledge-center", "Knowledge Center", "", 1033, "STS#0", false, false);
			farm.Events = farm.RootWeb.Webs.Add("events", "Events", "", 1033, "STS#0", false, false);
			ActivateSlam(farm.KnowledgeCenter.Lists[farm.KnowledgeCenter.Lists.Add("Documents", "", SPListTemplateType.DocumentLibrary)]);
			farm.KnowledgeCenter.Lists.Add("Images", "", SPListTemplateType.PictureLibrary);
			farm.BuildGlobalSettings();
			ActivateSlam(farm.GlobalSettings.Lists["Zones"]);
			farm.BuildContent();
			SPContext.Current = new SPContext(farm.RootWeb);
			return farm;
		}

		public static void CreateDatabase(string path)
		{
			var root = RepositoryRoot;
			SqlServerProviderFactory.CreateDatabase(path,
				Path.Combine(root, "001_SlamCms", "sql", "SlamCms.sql"),
				Path.Combine(root, "006_SlamCmsDemo", "sql", "DemoData.sql"));
		}

		/// <summary>
		/// The web application's IIS folder: the appSetting SharePointHost.IisPath (relative to the
		/// program's folder), holding SharePoint's stock web.config and global.asax when first made.
		/// </summary>
		public static DirectoryInfo IisFolder()
		{
			var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, System.Configuration.ConfigurationManager.AppSettings["SharePointHost.IisPath"] ?? "wwwroot");
			Directory.CreateDirectory(path);
			if (!File.Exists(Path.Combine(path, "web.config")))
				File.WriteAllText(Path.Combine(path, "web.config"), "<configuration>\n  <system.web>\n    <httpModules />\n  </system.web>\n</configuration>\n");
			if (!File.Exists(Path.Combine(path, "global.asax")))
				File.WriteAllText(Path.Combine(path, "global.asax"), "<%@ Assembly Name=\"Microsoft.SharePoint\"%><%@ Application Language=\"C#\" Inherits=\"Microsoft.SharePoint.ApplicationRuntime.SPHttpApplication\" %>");
			return new DirectoryInfo(path);
		}

		/// <summary>SLAM's item receivers on a list, as its activation leaves them.</summary>
		public static void ActivateSlam(SPList list)
		{
			foreach (var type in new[] { SPEventReceiverType.ItemAdded, SPEventReceiverType.ItemUpdated, SPEventReceiverType.ItemDeleting })
			{
				var receiver = list.EventReceivers.Add();
				receiver.Name = "SLAM " + type;
				receiver.Type = type;
				receiver.Assembly = typeof(Slam.Events.SlamItemEvents).Assembly.FullName;
				receiver.Class = typeof(Slam.Events.SlamItemEvents).FullName;
				receiver.Update();
			}
		}

		partial void BuildGlobalSettings();

		partial void BuildContent();
	}
}
