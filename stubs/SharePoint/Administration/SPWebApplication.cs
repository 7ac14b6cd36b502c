// Stand-in for SharePoint 2010's SPWebApplication, SPIisSettings, SPUrlZone, SPWebService, SPWcfServiceSettings and
// SPWebConfigModification (Microsoft.SharePoint.Administration). A web application is found (or made) by its
// base URL with SPWebApplication.Lookup(uri); its Default zone's IIS path is HttpRuntime's application path when
// hosted, else a folder under the temp directory, and a host may set IisSettings[zone] itself.
// SPWebService.ApplyWebConfigModifications applies each web application's EnsureChildNode / EnsureAttribute
// modifications as its Update() last persisted them (not later, unpersisted changes to WebConfigModifications) to
// web.config under its zones' paths with XmlDocument, and removes the entries it applied before that are no longer
// in the list; the applied list is kept beside web.config (web.config.spmodifications.xml), from which a web
// application's persisted list, and so its list, is read on first use.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
	public enum SPUrlZone { Default = 0, Intranet = 1, Internet = 2, Custom = 3, Extranet = 4 }

	public class SPIisSettings
	{
		public SPIisSettings(DirectoryInfo path) { Path = path; }
		public DirectoryInfo Path { get; set; }
	}

	public class SPWebApplication
	{
		static readonly List<SPWebApplication> registry = new List<SPWebApplication>();
		Collection<SPWebConfigModification> modifications;
		List<SPWebConfigModification> persisted;

		SPWebApplication(Uri url)
		{
			Url = url.GetLeftPart(UriPartial.Authority) + "/";
			Features = new SPFeatureCollection(this);
			string path = System.Web.HttpRuntime.AppDomainAppPath;
			if (path == null)
			{
				path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "SharePoint", url.Host + "_" + url.Port);
				Directory.CreateDirectory(path);
			}
			IisSettings = new Dictionary<SPUrlZone, SPIisSettings> { { SPUrlZone.Default, new SPIisSettings(new DirectoryInfo(path)) } };
		}

		public static SPWebApplication Lookup(Uri requestUri)
		{
			string key = requestUri.GetLeftPart(UriPartial.Authority) + "/";
			lock (registry)
			{
				var app = registry.FirstOrDefault(a => a.Url.Equals(key, StringComparison.OrdinalIgnoreCase));
				if (app == null) registry.Add(app = new SPWebApplication(requestUri));
				return app;
			}
		}

		internal static List<SPWebApplication> All { get { lock (registry) return registry.ToList(); } }

		internal string Url { get; private set; }
		public SPFeatureCollection Features { get; private set; }
		public Dictionary<SPUrlZone, SPIisSettings> IisSettings { get; private set; }
		public SPWebService WebService { get { return SPWebService.ContentService; } }

		public Collection<SPWebConfigModification> WebConfigModifications
		{
			get
			{
				if (modifications == null)
					modifications = new Collection<SPWebConfigModification>(PersistedModifications.ToList());
				return modifications;
			}
		}

		// The modification list as Update() last persisted it; at first, the applied list read beside web.config.
		internal List<SPWebConfigModification> PersistedModifications
		{
			get { return persisted ?? (persisted = WebConfigFiles().SelectMany(SPWebConfigModification.ReadApplied).GroupBy(m => m.Key).Select(g => g.First()).ToList()); }
		}

		public SPIisSettings GetIisSettingsWithFallback(SPUrlZone zone)
		{
			SPIisSettings s;
			return IisSettings.TryGetValue(zone, out s) ? s : IisSettings[SPUrlZone.Default];
		}

		internal IEnumerable<string> WebConfigFiles()
		{
			return IisSettings.Values.Where(s => s.Path != null).Select(s => System.IO.Path.Combine(s.Path.FullName, "web.config")).Distinct();
		}

		public void Update() { persisted = WebConfigModifications.ToList(); }
	}

	public class SPWebService
	{
		static readonly SPWebService content = new SPWebService();

		SPWebService() { WcfServiceSettings = new Dictionary<string, SPWcfServiceSettings>(StringComparer.OrdinalIgnoreCase); }

		public static SPWebService ContentService { get { return content; } }
		public Dictionary<string, SPWcfServiceSettings> WcfServiceSettings { get; private set; }

		public void ApplyWebConfigModifications()
		{
			foreach (var app in SPWebApplication.All)
				foreach (var file in app.WebConfigFiles())
					SPWebConfigModification.Apply(file, app.PersistedModifications);
		}

		/// <summary>
		/// Does nothing in this stub, unlike SharePoint, where Update persists the web service
		/// object to the configuration database; changes to WcfServiceSettings are kept only in
		/// this object's dictionary.
		/// </summary>
		public void Update(bool ensure) { }
	}

	public class SPWcfServiceSettings
	{
		public long? MaxReceivedMessageSize { get; set; }
		public int? MaxBufferSize { get; set; }
		public int? ReaderQuotasMaxStringContentLength { get; set; }
		public int? ReaderQuotasMaxArrayLength { get; set; }
		public int? ReaderQuotasMaxBytesPerRead { get; set; }
		public int? ReaderQuotasMaxDepth { get; set; }
		public int? ReaderQuotasMaxNameTableCharCount { get; set; }
	}

	public class SPWebConfigModification
	{
		public enum SPWebConfigModificationType { EnsureChildNode = 0, EnsureAttribute = 1 }

		public string Name { get; set; }
		public string Path { get; set; }
		public string Owner { get; set; }
		public SPWebConfigModificationType Type { get; set; }
		public string Value { get; set; }

		internal string Key { get { return Type + "|" + Path + "|" + Name + "|" + Owner + "|" + Value; } }

		static string RecordFile(string webConfig) { return webConfig + ".spmodifications.xml"; }

		internal static IEnumerable<SPWebConfigModification> ReadApplied(string webConfig)
		{
			string record = RecordFile(webConfig);
			if (!File.Exists(record)) return Enumerable.Empty<SPWebConfigModification>();
			return XElement.Load(record).Elements("Modification").Select(e => new SPWebConfigModification
			{
				Name = (string)e.Attribute("Name"), Path = (string)e.Attribute("Path"), Owner = (string)e.Attribute("Owner"),
				Value = (string)e.Attribute("Value"),
				Type = (SPWebConfigModificationType)Enum.Parse(typeof(SPWebConfigModificationType), (string)e.Attribute("Type"))
			}).ToList();
		}

		internal static void Apply(string webConfig, IEnumerable<SPWebConfigModification> mods)
		{
			var doc = new XmlDocument { PreserveWhitespace = true };
			if (File.Exists(webConfig)) doc.Load(webConfig); else doc.LoadXml("<configuration />");
			var current = mods.ToList();
			var keys = new HashSet<string>(current.Select(m => m.Key));
			foreach (var old in ReadApplied(webConfig).Where(m => !keys.Contains(m.Key)))
			{
				var parent = doc.SelectSingleNode(old.Path);
				if (parent == null) continue;
				if (old.Type == SPWebConfigModificationType.EnsureAttribute) { if (parent.Attributes[old.Name] != null) parent.Attributes.Remove(parent.Attributes[old.Name]); }
				else
					foreach (XmlNode n in parent.SelectNodes(old.Name)) parent.RemoveChild(n);
			}
			foreach (var m in current)
			{
				var parent = (XmlElement)Ensure(doc, m.Path);
				if (m.Type == SPWebConfigModificationType.EnsureAttribute)
				{
					parent.SetAttribute(m.Name, m.Value);
					continue;
				}
				var fragment = doc.CreateDocumentFragment();
				fragment.InnerXml = m.Value.Trim();
				var existing = parent.SelectSingleNode(m.Name);
				if (existing != null) parent.ReplaceChild(fragment, existing); else parent.AppendChild(fragment);
			}
			doc.Save(webConfig);
			new XElement("Modifications", current.Select(m => new XElement("Modification", new XAttribute("Name", m.Name ?? ""), new XAttribute("Path", m.Path ?? ""),
				new XAttribute("Owner", m.Owner ?? ""), new XAttribute("Type", m.Type), new XAttribute("Value", m.Value ?? ""))))
				.Save(RecordFile(webConfig));
		}

		// Finds the node at a path, making missing plain elements along it.
		static XmlNode Ensure(XmlDocument doc, string path)
		{
			var node = doc.SelectSingleNode(path);
			if (node != null) return node;
			int slash = path.LastIndexOf('/');
			string name = path.Substring(slash + 1);
			if (slash <= 0 || name.IndexOfAny(new[] { '[', '@', '*' }) >= 0) throw new InvalidOperationException("web.config has no node at " + path);
			var parent = Ensure(doc, path.Substring(0, slash));
			return parent.AppendChild(doc.CreateElement(name));
		}
	}
}
