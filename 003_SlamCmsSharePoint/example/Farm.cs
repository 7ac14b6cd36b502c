using System;
using System.IO;
using Microsoft.SharePoint;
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
			farm.GlobalSettings = farm.RootWeb.Webs.Add(SlamCms.SharePoint.Constants.SiteNames.GlobalSettings, "Global Settings", "", 1033, "STS#0", false, false);
			foreach (var name in new[] { "Content Types", "Feature Locations", "Site/List Defaults", "Tags", "Tag Categories", "Tag Trees", "Zones" })
				farm.GlobalSettings.Lists.Add(name, "", SPListTemplateType.GenericList);
			farm.KnowledgeCenter = farm.RootWeb.Webs.Add("knowledge-center", "Knowledge Center", "", 1033, "STS#0", false, false);
			farm.Events = farm.RootWeb.Webs.Add("events", "Events", "", 1033, "STS#0", false, false);
			farm.BuildGlobalSettings();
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

		partial void BuildGlobalSettings();

		partial void BuildContent();
	}
}
