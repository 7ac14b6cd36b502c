/*
 * Drives the product's feature receivers by a short name, as SharePoint would. A static table maps
 * each name to a receiver instance, and FeatureId gives the Guid under which RegisterAll registers
 * it and under which Run adds or removes the feature. Run picks the feature collection by scope
 * (web application, site collection or web) and provisions the module's files before activating.
 * It then adds, removes or calls FeatureInstalled. Finally, State reads back what that scope's
 * receiver changes: web.config and global.asax, master page URLs, root files, the web part count
 * or WCF service settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;
using SlamCms.SharePoint.Features;
using SlamCms.SharePoint.Features.GlobalSettingsPages;
using SlamCms.SharePoint.Features.PublishingHomeSites;
using SlamCms.SharePoint.Features.SlamCMS_Branding;
using SlamCms.SharePoint.Features.SlamCMS_MasterPage_Activation;
using SlamCms.SharePoint.Features.SlamCMS_Publishing;
using SlamCms.SharePoint.FieldTypes.Features;
using SlamCms.SharePoint.UserManagement.Features;
using SlamCms.SharePoint.WebParts;

namespace SharePointHost
{
	/// <summary>
	/// Activates, deactivates or installs one of the product's features as SharePoint does: on the
	/// web application (SlamCmsModule, FieldTypes, ImageModule, UserManagement), the site collection (Branding) or a
	/// web (the others; web=GlobalSettings etc., the root web by default). Before activating a web
	/// feature it provisions what the feature's module would (GlobalSettingsPages: Publishers.aspx
	/// and TagManager.aspx; PublishingHomeSites: default.aspx with two web parts). Prints the state
	/// the receiver changed.
	/// </summary>
	public class FeatureJob : HostJob
	{
		// The master page feature's id is the one the branding receiver activates; the others are
		// known by their receiver's Guid only (their Feature.xml is not in the commit).
		private static readonly Guid MasterPageFeatureId = new Guid("4b844ea5-e9a1-4451-98fa-b49eadd18865");

		/// <summary>
		/// The table matches names case-insensitively, but the scope choice in Run and the switch
		/// in State compare names exactly, so only the spelling used here reaches their web
		/// application, site and per-feature branches.
		/// </summary>
		private static readonly Dictionary<string, SPFeatureReceiver> Receivers = new Dictionary<string, SPFeatureReceiver>(StringComparer.OrdinalIgnoreCase)
		{
			{ "SlamCmsModule", new SlamCmsModuleFeatureReceiver() },
			{ "FieldTypes", new FieldTypesEventReceiver() },
			{ "ImageModule", new ImageModuleEventReceiver() },
			{ "Branding", new SlamCMS_BrandingEventReceiver() },
			{ "MasterPage", new SlamCMS_MasterPage_ActivationEventReceiver() },
			{ "GlobalSettingsPages", new GlobalSettingsPagesEventReceiver() },
			{ "PublishingHomeSites", new PublishingHomeSitesEventReceiver() },
			{ "Publishing", new PublishingFeatureReceiver() },
			{ "UserManagement", new SlamCmsUserManagementEventReceiver() },
		};

		public override string Name { get { return "feature"; } }

		/// <summary>
		/// The names are listed in the table's enumeration order, joined with "|".
		/// </summary>
		public override string Usage { get { return "name=" + string.Join("|", Receivers.Keys) + " [action=activate|deactivate|install] [web=name]"; } }

		public static Guid FeatureId(string name)
		{
			// An unknown name throws KeyNotFoundException; Run checks the name first, so only
			// direct callers see it.
			var receiver = Receivers[name];
			// The master page feature uses the fixed id above; every other feature uses its
			// receiver type's GUID.
			return receiver is SlamCMS_MasterPage_ActivationEventReceiver ? MasterPageFeatureId : receiver.GetType().GUID;
		}

		public static void RegisterAll()
		{
			foreach (var pair in Receivers)
				SPFeatureDefinition.Register(FeatureId(pair.Key), pair.Key, pair.Value);
		}

		public override string Run(Farm farm, IDictionary<string, string> args)
		{
			var name = Arg(args, "name");
			if (!Receivers.ContainsKey(name))
				throw new ArgumentException("Unknown feature " + name + "; one of " + string.Join(", ", Receivers.Keys));
			var action = Arg(args, "action", "activate").ToLowerInvariant();
			var webName = Arg(args, "web", "");
			// An empty web argument means the root web; otherwise the web is looked up by name in
			// the site collection's AllWebs.
			var web = webName == "" ? farm.RootWeb : farm.Site.AllWebs[webName];
			var id = FeatureId(name);
			SPFeatureCollection features;
			if (name == "SlamCmsModule" || name == "FieldTypes" || name == "ImageModule" || name == "UserManagement")
				features = farm.WebApplication.Features;
			else if (name == "Branding")
				features = farm.Site.Features;
			else
				features = web.Features;

			if (action == "install")
				Receivers[name].FeatureInstalled(new SPFeatureReceiverProperties(null));
			else if (action == "activate")
			{
				// Files are provisioned before the feature is added, so the receiver's activation
				// code finds them.
				Provision(name, web);
				features.Add(id, true);
			}
			else if (action == "deactivate")
				features.Remove(id);
			else
				throw new ArgumentException("action must be activate, deactivate or install");
			// The past tense is derived by appending "d": "activate" prints "activated",
			// "deactivate" prints "deactivated", and install prints "installed".
			return name + " " + (action == "install" ? "installed" : action + "d") + "\n" + State(farm, name, web);
		}

		// What the feature's module puts in the web before SharePoint calls the receiver.
		private static void Provision(string name, SPWeb web)
		{
			if (name == "GlobalSettingsPages")
			{
				foreach (var page in new[] { "Publishers.aspx", "TagManager.aspx" })
					web.RootFolder.Files.Add(page, Encoding.UTF8.GetBytes("<%@ Page %>"), true);
			}
			else if (name == "PublishingHomeSites")
			{
				var file = web.RootFolder.Files.Add("default.aspx", Encoding.UTF8.GetBytes("<%@ Page %>"), true);
				var manager = file.GetLimitedWebPartManager(PersonalizationScope.Shared);
				// Web parts are added only when the page has none, so repeated activations do not
				// stack them; indexes 0 and 1 put both in zone "Main" in that order.
				if (manager.WebParts.Count == 0)
				{
					manager.AddWebPart(new HomeRedirect { Title = "Home Redirect" }, "Main", 0);
					manager.AddWebPart(new ExternalPage { Title = "External Page" }, "Main", 1);
				}
			}
		}

		private static string State(Farm farm, string name, SPWeb web)
		{
			var text = new StringBuilder();
			switch (name)
			{
				case "SlamCmsModule":
				case "FieldTypes":
				case "ImageModule":
				case "UserManagement":
					// web.config and global.asax are read from the default zone's IIS folder, so
					// they must exist there or Load and ReadAllText throw.
					var folder = farm.WebApplication.GetIisSettingsWithFallback(SPUrlZone.Default).Path.FullName;
					text.AppendLine("web.config modifications: " + string.Join(", ", farm.WebApplication.WebConfigModifications.Select(m => m.Owner + ":" + m.Name)));
					var doc = new XmlDocument();
					doc.Load(Path.Combine(folder, "web.config"));
					text.AppendLine("web.config httpModules: " + string.Join(", ", doc.SelectNodes("//system.web/httpModules/add").Cast<XmlElement>().Select(e => e.GetAttribute("name"))));
					var trust = (XmlElement)doc.SelectSingleNode("//system.web/trust");
					// A web.config without a trust element prints an empty level.
					text.AppendLine("web.config trust level: " + (trust == null ? "" : trust.GetAttribute("level")));
					text.AppendLine("web.config appSettings: " + string.Join(", ", doc.SelectNodes("//appSettings/add").Cast<XmlElement>().Select(e => e.GetAttribute("key") + "=" + e.GetAttribute("value"))));
					text.AppendLine("web.config compilation assemblies: " + string.Join(", ", doc.SelectNodes("//compilation/assemblies/add").Cast<XmlElement>().Select(e => e.GetAttribute("assembly"))));
					text.Append("global.asax: " + File.ReadAllText(Path.Combine(folder, "global.asax")));
					break;
				case "Branding":
				case "MasterPage":
					// Every web of the site collection is listed, because branding and master page
					// activation can change master URLs across all of them.
					foreach (SPWeb w in farm.Site.AllWebs)
						text.AppendLine(string.Format("{0}: master page feature {1}, MasterUrl {2}, CustomMasterUrl {3}", w.ServerRelativeUrl,
							w.Features[MasterPageFeatureId] == null ? "off" : "on", w.MasterUrl, w.CustomMasterUrl));
					break;
				case "GlobalSettingsPages":
					text.Append(web.ServerRelativeUrl + " root files: " + string.Join(", ", web.RootFolder.Files.Cast<SPFile>().Select(f => f.Name)));
					break;
				case "PublishingHomeSites":
					// The root folder URL is trimmed of a trailing slash so the root web does not
					// yield "//default.aspx".
					var manager = web.GetLimitedWebPartManager(web.RootFolder.ServerRelativeUrl.TrimEnd('/') + "/default.aspx", PersonalizationScope.Shared);
					text.Append("web parts on default.aspx: " + manager.WebParts.Count);
					break;
				case "Publishing":
					SPWcfServiceSettings settings;
					// Without settings for that service nothing is appended, and the state stays
					// empty.
					if (SPWebService.ContentService.WcfServiceSettings.TryGetValue("UserManagementService.svc", out settings))
						text.Append(string.Format("UserManagementService.svc: MaxReceivedMessageSize {0}, MaxBufferSize {1}, ReaderQuotasMaxStringContentLength {2}",
							settings.MaxReceivedMessageSize, settings.MaxBufferSize, settings.ReaderQuotasMaxStringContentLength));
					break;
			}
			return text.ToString().TrimEnd();
		}
	}
}
