using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Microsoft.SharePoint;
using SlamCms.SharePoint.Core;

namespace SharePointHost
{
	/// <summary>
	/// Starts the SharePoint web application as IIS does: the first request to the hosted
	/// application runs global.asax's SlamCmsApplication (Application_Start: Bootstrapper.Run;
	/// the first BeginRequest: the default content-type tags) and the modules of web.config
	/// (SlamCmsModule among them). Prints the request's status, the container provider field
	/// controls read, the content database's users and the Default Tags written to GlobalSettings'
	/// "Content Types".
	/// </summary>
	public class StartJob : HostJob
	{
		public override string Name { get { return "start"; } }

		public override string Usage { get { return "[url=/_layouts/SlamCMS/Redirector.aspx]"; } }

		public override string Run(Farm farm, IDictionary<string, string> args)
		{
			var hosted = AspNetHost.RunHosted(this, farm, args);
			if (hosted != null)
				return hosted;

			var response = AspNetHost.Process("GET", Arg(args, "url", "/_layouts/SlamCMS/Redirector.aspx"));
			var text = new StringBuilder();
			text.AppendLine("first request: " + response.Status + (response.Location == null ? "" : " Location: " + response.Location));
			if (response.Status >= 400)
				text.AppendLine(response.Body);
			var provider = new SlamCmsApplication().ContainerProvider;
			text.AppendLine("container provider: " + (provider == null ? "none" : provider.GetType().FullName));
			text.AppendLine("users: " + string.Join(", ", SlamCms.SharePoint.Core.SlamCmsContext.Data.Users.Select(u => u.Email)));
			var list = farm.GlobalSettings.Lists.TryGetList("Content Types");
			if (list != null && list.Fields.ContainsField("Default Tags"))
				foreach (SPListItem item in list.Items)
				{
					var tags = item["Default Tags"] as SPFieldLookupValueCollection;
					if (tags != null && tags.Count > 0)
						text.AppendLine(item.Title + " default tags: " + string.Join(", ", tags.Select(t => t.LookupValue)));
				}
			return text.ToString().TrimEnd();
		}
	}

	/// <summary>
	/// Requests a picture of knowledge-center's "Images" library through the hosted application,
	/// whose web.config registers ImageModule as the image module feature does: a 200x100 PNG is
	/// put in the library (name=photo.png) and requested in that web's context with the query
	/// (width, height, crop, quality). Prints the status, content type and the returned size.
	/// </summary>
	public class ImageJob : HostJob
	{
		public override string Name { get { return "image"; } }

		public override string Usage { get { return "[query=width=100] [name=photo.png]"; } }

		public override string Run(Farm farm, IDictionary<string, string> args)
		{
			var hosted = AspNetHost.RunHosted(this, farm, args);
			if (hosted != null)
				return hosted;

			var web = farm.KnowledgeCenter;
			var folder = web.Lists["Images"].RootFolder;
			var name = Arg(args, "name", "photo.png");
			using (var bitmap = new Bitmap(200, 100))
			using (var stream = new MemoryStream())
			{
				bitmap.Save(stream, ImageFormat.Png);
				folder.Files.Add(name, stream.ToArray(), true);
			}
			var previous = SPContext.Current;
			SPContext.Current = new SPContext(web);
			AspNetHost.Response response;
			try
			{
				response = AspNetHost.Process("GET", folder.ServerRelativeUrl + "/" + name + "?" + Arg(args, "query", "width=100"));
			}
			finally
			{
				SPContext.Current = previous;
			}
			if (response.Status != 200 || response.ContentType == null || !response.ContentType.StartsWith("image/"))
				return response.ToString();
			using (var image = Image.FromStream(new MemoryStream(response.Data)))
				return string.Format("{0} {1} {2}x{3}", response.Status, response.ContentType, image.Width, image.Height);
		}
	}
}
