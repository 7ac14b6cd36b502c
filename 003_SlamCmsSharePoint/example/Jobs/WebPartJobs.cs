using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Caching;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;

namespace SharePointHost
{
	/// <summary>
	/// Shows one of the product's web parts (SlamCms.SharePoint[.Publishing|.Tagging].WebParts) on a web's
	/// default.aspx, as a web part page does: the part's settings from key=value (its public
	/// properties), the page's query string from query=, the signed-in user from user=; prints the
	/// response's status (and redirect) and HTML.
	/// </summary>
	public class WebPartJob : HostJob
	{
		public override string Name { get { return "web-part"; } }
		public override string Usage { get { return "type=ExternalPage|HomeRedirect|VersionCheck|CommentsCounter|ExpiringContent|PublisherManager|PublishingContent|PublishingSiteContent|PublishingSitesLinks|TagManager [Property=value ...] [query=a=1&b=2] [web=/url] [user=login]"; } }

		public override string Run(Farm farm, IDictionary<string, string> args)
		{
			var hosted = AspNetHost.RunHosted(this, farm, args);
			if (hosted != null)
				return hosted;
			WebPartPathProvider.Register();
			var assembly = typeof(SlamCms.SharePoint.WebParts.VersionCheck).Assembly;
			var type = new[] { "", "Publishing.", "Tagging." }.Select(n => assembly.GetType("SlamCms.SharePoint." + n + "WebParts." + Arg(args, "type"))).FirstOrDefault(t => t != null);
			if (type == null)
				throw new ArgumentException("No web part " + args["type"] + " in SlamCms.SharePoint[.Publishing|.Tagging].WebParts");
			WebPartPage.Part = () =>
			{
				var part = (Control)Activator.CreateInstance(type);
				foreach (var property in type.GetProperties().Where(p => p.DeclaringType == type && args.ContainsKey(p.Name)))
					property.SetValue(part, property.PropertyType.IsEnum ? Enum.Parse(property.PropertyType, args[property.Name]) : Convert.ChangeType(args[property.Name], property.PropertyType));
				return part;
			};
			var page = ServiceJob.FindWeb(farm, Arg(args, "web", "/")).ServerRelativeUrl.TrimEnd('/') + "/default.aspx";
			var previousUser = SPSite.CurrentLoginName;
			SPSite.CurrentLoginName = Arg(args, "user", previousUser);
			try
			{
				var response = AspNetHost.Process("GET", page + (args.ContainsKey("query") ? "?" + args["query"] : ""));
				return "GET " + page + "\n" + response.Status + (response.Location == null ? "" : " Location: " + response.Location) + "\n"
					+ Regex.Replace(response.Body, "<div class=\"aspNetHidden\">.*?</div>\\s*", "", RegexOptions.Singleline);
			}
			finally
			{
				SPSite.CurrentLoginName = previousUser;
			}
		}
	}

	/// <summary>
	/// A web's default.aspx holding the job's web part in a zone: the web in the request's SPContext,
	/// the signed-in user as SharePoint's authentication gives it.
	/// </summary>
	public class WebPartPage : Page
	{
		public static Func<Control> Part;

		protected override void OnPreInit(EventArgs e)
		{
			base.OnPreInit(e);
			var path = Request.Path.Substring(0, Request.Path.Length - "default.aspx".Length);
			Context.Items["SPContext"] = new SPContext(AspNetHost.HostedFarm.Site.AllWebs.Cast<SPWeb>().First(w => w.ServerRelativeUrl.TrimEnd('/') + "/" == path));
			Context.User = new GenericPrincipal(new GenericIdentity(SPSite.CurrentLoginName), new string[0]);
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			var form = new HtmlForm { ID = "aspnetForm" };
			var zone = new Zone();
			Controls.Add(new HtmlHead());
			Controls.Add(form);
			form.Controls.Add(zone);
			zone.Controls.Add(Part());
		}
	}

	/// <summary>
	/// Serves the webs' default.aspx with WebPartPage, and _controltemplates whatever the case of
	/// its name, as SharePoint's IIS does (the product loads ~/_CONTROLTEMPLATES/...).
	/// </summary>
	public class WebPartPathProvider : VirtualPathProvider
	{
		private static bool _registered;

		public static void Register()
		{
			if (!_registered)
				HostingEnvironment.RegisterVirtualPathProvider(new WebPartPathProvider());
			_registered = true;
		}

		private static bool IsPage(string path)
		{
			return path.EndsWith("/default.aspx", StringComparison.OrdinalIgnoreCase);
		}

		private static string Map(string path)
		{
			return path.StartsWith("/_controltemplates/", StringComparison.OrdinalIgnoreCase) ? "/_controltemplates/" + path.Substring(19) : path;
		}

		public override bool FileExists(string virtualPath) { return IsPage(virtualPath) || Previous.FileExists(Map(virtualPath)); }

		public override VirtualFile GetFile(string virtualPath) { return IsPage(virtualPath) ? new PageFile(virtualPath) : Previous.GetFile(Map(virtualPath)); }

		public override CacheDependency GetCacheDependency(string virtualPath, IEnumerable virtualPathDependencies, DateTime utcStart)
		{
			return IsPage(virtualPath) ? null : Previous.GetCacheDependency(Map(virtualPath), virtualPathDependencies.Cast<object>().Select(p => Map(p.ToString())), utcStart);
		}

		private class PageFile : VirtualFile
		{
			public PageFile(string virtualPath) : base(virtualPath) { }
			public override Stream Open() { return new MemoryStream(Encoding.UTF8.GetBytes("<%@ Page Language=\"C#\" Inherits=\"SharePointHost.WebPartPage, SharePointHost\" %>")); }
		}
	}

	/// <summary>
	/// The web part zone of the page: its chrome writes each part's contents (Mono's WebPart
	/// can't write its own frame).
	/// </summary>
	public class Zone : Control
	{
		protected override void Render(HtmlTextWriter writer)
		{
			foreach (Control part in Controls)
				foreach (Control child in part.Controls)
					child.RenderControl(writer);
		}
	}
}
