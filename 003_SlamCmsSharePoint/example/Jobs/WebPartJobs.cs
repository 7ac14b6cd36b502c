using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint;

namespace SharePointHost
{
	/// <summary>
	/// Shows one of the product's web parts (SlamCms.SharePoint.WebParts) on a page of a web, as a
	/// web part page does: the part's settings from key=value (its public properties), the page's
	/// query string from query=, then Load and Render; prints the HTML, or the redirect.
	/// </summary>
	public class WebPartJob : HostJob
	{
		public override string Name { get { return "web-part"; } }
		public override string Usage { get { return "type=ExternalPage|HomeRedirect|VersionCheck [Property=value ...] [query=a=1&b=2] [web=/url]"; } }

		public override string Run(Farm farm, IDictionary<string, string> args)
		{
			farm.StartApplication();
			var type = typeof(SlamCms.SharePoint.WebParts.VersionCheck).Assembly.GetType("SlamCms.SharePoint.WebParts." + Arg(args, "type"));
			if (type == null)
				throw new ArgumentException("No web part SlamCms.SharePoint.WebParts." + args["type"]);
			var part = (Control)Activator.CreateInstance(type);
			foreach (var property in type.GetProperties().Where(p => p.DeclaringType == type && args.ContainsKey(p.Name)))
				property.SetValue(part, Convert.ChangeType(args[property.Name], property.PropertyType));

			var web = ServiceJob.FindWeb(farm, Arg(args, "web", "/"));
			var output = new StringWriter();
			var page = web.ServerRelativeUrl.TrimEnd('/') + "/default.aspx";
			HttpContext.Current = new HttpContext(new HostRequest(page, Arg(args, "query", ""), "GET", null, null, output));
			HttpContext.Current.Items["SPContext"] = new SPContext(web);
			try
			{
				var host = new Page();
				var zone = new Zone();
				host.Controls.Add(zone);
				zone.Controls.Add(part);
				try
				{
					((IHttpHandler)host).ProcessRequest(HttpContext.Current);
				}
				catch (ThreadAbortException)
				{
					Thread.ResetAbort();
				}
				var response = HttpContext.Current.Response;
				response.Flush();
				return "GET " + page + "\n" + response.StatusCode + (response.RedirectLocation == null ? "" : " Location: " + response.RedirectLocation) + "\n" + output;
			}
			finally
			{
				HttpContext.Current = null;
			}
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
