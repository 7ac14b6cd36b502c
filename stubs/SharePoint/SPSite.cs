// Stand-in for SharePoint 2010's SPSite, SPWeb and SPWebCollection (Microsoft.SharePoint): an in-memory farm.
// A host builds a site collection with SPSite.Create("http://host/sites/x", "Title"), which registers it by URL
// and id; new SPSite(url) / new SPSite(guid) then find it (longest URL prefix), sub webs come from
// web.Webs.Add(...). The current user is SPSite.CurrentLoginName (settable by the host); a host may set a
// site's or web's ID to line up with existing data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.WebPartPages;

namespace Microsoft.SharePoint
{
	public class SPSite : IDisposable
	{
		static readonly List<SPSite> registry = new List<SPSite>();
		public static string CurrentLoginName = @"SHAREPOINT\system";

		SPSite home;
		string requestUrl;
		internal SPWeb rootWeb;
		internal readonly SPUserCollection users = new SPUserCollection();
		internal readonly SPGroupCollection groups = new SPGroupCollection();
		internal SPFeatureCollection features;
		Guid id;
		string url;

		SPSite() { }

		public static SPSite Create(string url, string title)
		{
			var site = new SPSite { id = Guid.NewGuid(), url = url.TrimEnd('/'), requestUrl = url };
			site.home = site;
			site.features = new SPFeatureCollection(site);
			site.WebApplication = SPWebApplication.Lookup(new Uri(site.url));
			site.rootWeb = new SPWeb(site, null, "", title);
			site.rootWeb.RoleDefinitions.AddDefaults();
			lock (registry) registry.Add(site);
			return site;
		}

		public SPSite(string requestUrl)
		{
			string u = requestUrl.TrimEnd('/');
			SPSite found;
			lock (registry)
				found = registry.Where(s => Matches(u, s.url) || Matches(u, s.ServerRelativeUrl)).OrderByDescending(s => s.url.Length).FirstOrDefault();
			if (found == null) throw new System.IO.FileNotFoundException("The site " + requestUrl + " could not be found in the Web application.");
			Attach(found, u);
		}

		public SPSite(Guid id)
		{
			SPSite found;
			lock (registry) found = registry.FirstOrDefault(s => s.id == id);
			if (found == null) throw new System.IO.FileNotFoundException("The site with the id " + id + " could not be found.");
			Attach(found, found.url);
		}

		static bool Matches(string u, string prefix)
		{
			if (prefix == "/") return u.StartsWith("/");
			return u.Equals(prefix, StringComparison.OrdinalIgnoreCase) || u.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase)
				|| u.StartsWith(prefix + "?", StringComparison.OrdinalIgnoreCase);
		}

		void Attach(SPSite s, string request)
		{
			home = s; id = s.id; url = s.url; rootWeb = s.rootWeb; features = s.features; WebApplication = s.WebApplication;
			requestUrl = request;
		}

		internal SPSite Home { get { return home; } }
		public Guid ID { get { return id; } set { id = value; } }
		public string Url { get { return url; } }
		public string ServerRelativeUrl { get { return UrlPath(url); } }
		public SPWeb RootWeb { get { return rootWeb; } }
		public SPFeatureCollection Features { get { return features; } }
		public SPWebApplication WebApplication { get; private set; }

		public SPWebCollection AllWebs
		{
			get
			{
				var all = new List<SPWeb>();
				Collect(rootWeb, all);
				return new SPWebCollection(this, null, all);
			}
		}

		static void Collect(SPWeb w, List<SPWeb> all)
		{
			all.Add(w);
			foreach (SPWeb c in w.children) Collect(c, all);
		}

		public SPWeb OpenWeb()
		{
			string path = UrlPath(requestUrl ?? url);
			return AllWebs.Cast<SPWeb>().Where(w => Matches(path, w.ServerRelativeUrl)).OrderByDescending(w => w.ServerRelativeUrl.Length).FirstOrDefault() ?? rootWeb;
		}

		public SPWeb OpenWeb(Guid webId) { return AllWebs[webId]; }

		/// <summary>
		/// The web argument is ignored, and the root web's templates are always returned.
		/// SharePoint returns the custom list templates available to the given web.
		/// </summary>
		public SPListTemplateCollection GetCustomListTemplates(SPWeb web) { return rootWeb.customListTemplates; }
		/// <summary>
		/// The lcid argument is ignored, so every template in the fixed Known list is returned.
		/// SharePoint returns only the templates installed for that language.
		/// </summary>
		public SPWebTemplateCollection GetWebTemplates(uint lcid) { return new SPWebTemplateCollection(SPWebTemplate.Known); }

		/// <summary>
		/// Dispose does nothing here. In SharePoint it releases the site's unmanaged resources, and
		/// SPWeb.Dispose does the same for a web.
		/// </summary>
		public void Dispose() { }

		internal static string UrlPath(string u)
		{
			Uri uri;
			if (Uri.TryCreate(u, UriKind.Absolute, out uri) && (uri.Scheme == "http" || uri.Scheme == "https"))
			{
				string p = uri.AbsolutePath;
				return p.Length > 1 ? p.TrimEnd('/') : "/";
			}
			return u;
		}

		internal static string Combine(string a, string b)
		{
			if (string.IsNullOrEmpty(b)) return a;
			if (string.IsNullOrEmpty(a)) return b;
			return a.TrimEnd('/') + "/" + b.TrimStart('/');
		}
	}

	// A web: its lists, fields, content types, features, navigation, users, groups, roles and files.
	public class SPWeb : IDisposable
	{
		internal readonly List<SPWeb> children = new List<SPWeb>();
		internal readonly SPListTemplateCollection customListTemplates = new SPListTemplateCollection();
		SPSite site;
		string name;
		bool exists = true;

		internal SPWeb(SPSite site, SPWeb parent, string name, string title)
		{
			this.site = site; ParentWeb = parent; this.name = name ?? ""; Title = title;
			ID = Guid.NewGuid(); Language = 1033; WebTemplate = "STS"; WebTemplateId = 1; Description = "";
			Lists = new SPListCollection(this);
			Fields = new SPFieldCollection(this, null);
			ContentTypes = new SPContentTypeCollection(this, null);
			Features = new SPFeatureCollection(this);
			Properties = new SPPropertyBag();
			Navigation = new SPNavigation(this);
			RoleDefinitions = parent == null ? new SPRoleDefinitionCollection(this) : parent.RoleDefinitions;
			roleAssignments = new SPRoleAssignmentCollection();
			RootFolder = new SPFolder(this, null, null, "");
			Webs = new SPWebCollection(site, this, children);
			QuickLaunchEnabled = true;
			if (parent == null)
			{
				// The root web holds the built-in site column Title, which the built-in content types link.
				Fields.AddBuiltIn(SPBuiltInFieldId.Title, "Title", "Title", "Text", false, false);
				SPContentType.AddBuiltIns(this);
			}
		}

		internal SPWeb(SPSite site, string name) { this.site = site; this.name = name; exists = false; }

		public Guid ID { get; set; }
		public string Name { get { return name; } set { name = value; } }
		public string Title { get; set; }
		public string Description { get; set; }
		public SPSite Site { get { return site; } }
		public SPWeb ParentWeb { get; private set; }
		public bool IsRootWeb { get { return ParentWeb == null; } }
		public bool Exists { get { return exists; } }
		public uint Language { get; set; }
		public string WebTemplate { get; set; }
		public int WebTemplateId { get; set; }
		public string MasterUrl { get; set; }
		public string CustomMasterUrl { get; set; }
		public bool QuickLaunchEnabled { get; set; }
		public bool AllowUnsafeUpdates { get; set; }
		public bool ParserEnabled { get; set; }
		bool HasUniqueRoleAssignments;

		public string ServerRelativeUrl
		{
			get { return ParentWeb == null ? site.ServerRelativeUrl : SPSite.Combine(ParentWeb.ServerRelativeUrl, name); }
		}

		public string Url
		{
			get { return ParentWeb == null ? site.Url : SPSite.Combine(ParentWeb.Url, name); }
		}

		internal string SiteRelativeUrl
		{
			get { return ParentWeb == null ? "" : SPSite.Combine(ParentWeb.SiteRelativeUrl, name); }
		}

		public SPWebCollection Webs { get; private set; }
		public SPListCollection Lists { get; private set; }
		public SPFieldCollection Fields { get; private set; }
		public SPContentTypeCollection ContentTypes { get; private set; }
		public SPFeatureCollection Features { get; private set; }
		public SPPropertyBag Properties { get; private set; }
		public SPNavigation Navigation { get; private set; }
		public SPGroupCollection SiteGroups { get { return site.Home.groups; } }
		// The groups with a role assignment on this web.
		public SPGroupCollection Groups { get { return new SPGroupCollection(RoleAssignments.Cast<SPRoleAssignment>().Select(a => a.Member).OfType<SPGroup>()); } }
		public SPUserCollection AllUsers { get { return site.Home.users; } }
		public SPUserCollection SiteAdministrators { get { return new SPUserCollection(site.Home.users.Cast<SPUser>().Where(u => u.IsSiteAdmin)); } }
		public SPRoleDefinitionCollection RoleDefinitions { get; private set; }
		readonly SPRoleAssignmentCollection roleAssignments;
		public SPRoleAssignmentCollection RoleAssignments { get { return HasUniqueRoleAssignments || ParentWeb == null ? roleAssignments : ParentWeb.RoleAssignments; } }
		internal void OwnRoleDefinitions(SPRoleDefinitionCollection own) { RoleDefinitions = own; }
		public SPFolder RootFolder { get; private set; }
		public SPFileCollection Files { get { return RootFolder.Files; } }

		public SPUser CurrentUser { get { return EnsureUser(SPSite.CurrentLoginName); } }

		public SPUser EnsureUser(string logonName)
		{
			var u = site.Home.users.Find(logonName);
			// An unknown login is added at once as a new user, with the text after the last
			// backslash as its display name. SharePoint's EnsureUser resolves the login against
			// the directory and throws SPException when no such user exists.
			if (u == null)
			{
				string display = logonName.Contains("\\") ? logonName.Substring(logonName.LastIndexOf('\\') + 1) : logonName;
				u = new SPUser(logonName, display, "");
				site.Home.users.AddUser(u);
			}
			return u;
		}

		public void BreakRoleInheritance(bool copyRoleAssignments)
		{
			if (HasUniqueRoleAssignments) return;
			if (copyRoleAssignments && ParentWeb != null)
				foreach (SPRoleAssignment a in ParentWeb.RoleAssignments) roleAssignments.Add(a);
			HasUniqueRoleAssignments = true;
		}

		// The current user's permissions: site administrators hold all; others those bound to them or their groups.
		public bool DoesUserHavePermissions(SPBasePermissions permissionMask) { return DoesUserHavePermissions(CurrentUser, permissionMask); }

		public bool DoesUserHavePermissions(SPUser user, SPBasePermissions permissionMask)
		{
			if (user.IsSiteAdmin) return true;
			SPBasePermissions held = 0;
			foreach (SPRoleAssignment a in RoleAssignments)
				if (a.Member == user || (a.Member is SPGroup && user.memberOf.Contains((SPGroup)a.Member)))
					foreach (SPRoleDefinition d in a.RoleDefinitionBindings) held |= d.BasePermissions;
			return (held & permissionMask) == permissionMask;
		}

		public SPList GetList(string strUrl)
		{
			var l = GetListFromUrl(strUrl);
			if (l == null) throw new System.IO.FileNotFoundException("List " + strUrl + " not found.");
			return l;
		}

		// Finds the list whose root folder holds the given (absolute, server- or web-relative) URL.
		public SPList GetListFromUrl(string pageUrl)
		{
			string path = SPSite.UrlPath(pageUrl);
			foreach (SPList l in Lists)
			{
				string root = l.RootFolder.ServerRelativeUrl;
				string rel = l.RootFolder.Url;
				if (path.Equals(root, StringComparison.OrdinalIgnoreCase) || path.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase)
					|| path.Equals(rel, StringComparison.OrdinalIgnoreCase) || path.StartsWith(rel + "/", StringComparison.OrdinalIgnoreCase))
					return l;
			}
			return null;
		}

		internal string WebRelative(string u)
		{
			string path = SPSite.UrlPath(u);
			string me = ServerRelativeUrl;
			if (path.StartsWith("/"))
			{
				if (me == "/") return path.TrimStart('/');
				if (path.StartsWith(me + "/", StringComparison.OrdinalIgnoreCase)) return path.Substring(me.Length + 1);
				if (path.Equals(me, StringComparison.OrdinalIgnoreCase)) return "";
			}
			return path.Trim('/');
		}

		public SPFile GetFile(string strUrl) { return RootFolder.ResolveFile(WebRelative(strUrl)); }
		internal SPFolder GetFolder(string strUrl) { return RootFolder.ResolveFolder(WebRelative(strUrl)); }

		public SPLimitedWebPartManager GetLimitedWebPartManager(string fullOrRelativeUrl, System.Web.UI.WebControls.WebParts.PersonalizationScope scope)
		{
			return GetFile(fullOrRelativeUrl).GetLimitedWebPartManager(scope);
		}

		/// <summary>
		/// Update does nothing because property changes apply at once. SharePoint stores a web's
		/// changed properties only when Update is called.
		/// </summary>
		public void Update() { }
		public void Dispose() { }
	}

	public class SPWebCollection : SPBaseCollection, IEnumerable<SPWeb>
	{
		readonly SPSite site;
		readonly SPWeb parent;
		readonly List<SPWeb> webs;

		internal SPWebCollection(SPSite site, SPWeb parent, List<SPWeb> webs) { this.site = site; this.parent = parent; this.webs = webs; }

		protected override IList Items { get { return webs; } }
		IEnumerator<SPWeb> IEnumerable<SPWeb>.GetEnumerator() { return webs.ToList().GetEnumerator(); }

		public SPWeb this[int index] { get { return webs[index]; } }

		public SPWeb this[Guid id]
		{
			get
			{
				var w = webs.FirstOrDefault(x => x.ID == id);
				if (w == null) throw new System.IO.FileNotFoundException("The web with the id " + id + " could not be found.");
				return w;
			}
		}

		// Site-relative, server-relative or absolute URL; a missing web comes back with Exists false.
		public SPWeb this[string strUrl]
		{
			get
			{
				string u = SPSite.UrlPath(strUrl).TrimEnd('/');
				foreach (var w in webs)
				{
					string rel = parent == null ? w.SiteRelativeUrl : w.Name;
					if (rel.Equals(u.Trim('/'), StringComparison.OrdinalIgnoreCase) || w.ServerRelativeUrl.Equals(u == "" ? "/" : u, StringComparison.OrdinalIgnoreCase))
						return w;
				}
				return new SPWeb(site, strUrl);
			}
		}

		// A site collection's AllWebs names its webs by site-relative URL.
		public string[] Names { get { return webs.Select(w => parent == null ? w.SiteRelativeUrl : w.Name).ToArray(); } }

		public SPWeb Add(string strWebUrl, string strTitle, string strDescription, uint nLCID, SPWebTemplate webTemplate, bool useUniquePermissions, bool bConvertIfThere)
		{
			return Add(strWebUrl, strTitle, strDescription, nLCID, webTemplate.Name, useUniquePermissions, bConvertIfThere);
		}

		/// <summary>
		/// bConvertIfThere is ignored, and an existing name always throws. SharePoint can turn an
		/// existing folder of that name into the new web when the flag is true.
		/// </summary>
		public SPWeb Add(string strWebUrl, string strTitle, string strDescription, uint nLCID, string webTemplate, bool useUniquePermissions, bool bConvertIfThere)
		{
			if (parent == null)
			{
				// AllWebs.Add takes a site-relative URL: the web is added under the web of its parent path.
				string rel = strWebUrl.Trim('/');
				int cut = rel.LastIndexOf('/');
				var under = cut < 0 ? site.RootWeb : webs.FirstOrDefault(w => w.SiteRelativeUrl.Equals(rel.Substring(0, cut), StringComparison.OrdinalIgnoreCase));
				if (under == null) throw new SPException("The parent web of \"" + rel + "\" does not exist.");
				return under.Webs.Add(rel.Substring(cut + 1), strTitle, strDescription, nLCID, webTemplate, useUniquePermissions, bConvertIfThere);
			}
			string name = strWebUrl.Trim('/');
			if (webs.Any(w => w.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
				throw new SPException("A web named \"" + name + "\" already exists.");
			var web = new SPWeb(site.Home, parent, name, strTitle) { Description = strDescription ?? "", Language = nLCID };
			if (!string.IsNullOrEmpty(webTemplate))
			{
				web.WebTemplate = webTemplate.Split('#')[0];
				int config;
				var known = SPWebTemplate.Known.FirstOrDefault(t => t.Name.Equals(webTemplate, StringComparison.OrdinalIgnoreCase));
				if (known != null) web.WebTemplateId = known.ID;
				else if (webTemplate.Contains("#") && int.TryParse(webTemplate.Split('#')[1], out config)) web.WebTemplateId = config;
			}
			if (useUniquePermissions) web.BreakRoleInheritance(false);
			webs.Add(web);
			return web;
		}
	}

	// Base of the stand-in's collections: Count and a snapshot enumerator over the stored items.
	public abstract class SPBaseCollection : IEnumerable
	{
		protected abstract IList Items { get; }
		public virtual int Count { get { return Items.Count; } }
		public IEnumerator GetEnumerator() { return new ArrayList(Items).GetEnumerator(); }
	}

	public class SPPropertyBag : System.Collections.Specialized.StringDictionary
	{
		/// <summary>
		/// Update does nothing because entries written to the bag apply at once. SharePoint
		/// persists the property bag only when Update is called.
		/// </summary>
		public void Update() { }
	}

	public class SPUserToken
	{
	}

	public class SPException : Exception
	{
		public SPException(string message) : base(message) { }
	}

	public class SPWebTemplate
	{
		internal static readonly SPWebTemplate[] Known =
		{
			new SPWebTemplate("STS#0", "Team Site", 1), new SPWebTemplate("STS#1", "Blank Site", 1),
			new SPWebTemplate("BLOG#0", "Blog", 9), new SPWebTemplate("PUBLISHING#0", "Publishing Site", 39),
			new SPWebTemplate("CMSPUBLISHING#0", "Publishing Site", 39)
		};

		SPWebTemplate(string name, string title, int id) { Name = name; Title = title; ID = id; }
		public string Name { get; private set; }
		public string Title { get; private set; }
		public int ID { get; private set; }
	}

	public class SPWebTemplateCollection : SPBaseCollection
	{
		readonly List<SPWebTemplate> list;
		internal SPWebTemplateCollection(IEnumerable<SPWebTemplate> t) { list = t.ToList(); }
		protected override IList Items { get { return list; } }
		public SPWebTemplate this[string name] { get { return list.First(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase) || t.Title == name); } }
	}
}
