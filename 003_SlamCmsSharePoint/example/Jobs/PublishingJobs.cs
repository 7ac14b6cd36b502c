using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Slam.SharePoint;
using SlamCms.SharePoint.Publishing.CustomActions;

namespace SharePointHost
{
	/// <summary>
	/// CommentsService ({site}/_vti_bin/CommentsService.svc): the comments of a site's content as
	/// DataTables rows.
	/// </summary>
	public class CommentsServiceJob : ServiceJob
	{
		public override string Name { get { return "comments-service"; } }
		public override string Usage { get { return "op=GetComments siteId=guid sEcho=1 iDisplayStart=0 iDisplayLength=10 [iSortCol_0=0 sSortDir_0=desc]"; } }
		protected override Type ServiceType { get { return typeof(SlamCms.SharePoint.Publishing.CommentsService); } }
	}

	/// <summary>
	/// ContentService ({site}/_vti_bin/ContentService.svc): the content a publisher may edit, by
	/// status, by site and expiring, as DataTables rows.
	/// </summary>
	public class ContentServiceJob : ServiceJob
	{
		public override string Name { get { return "content-service"; } }
		public override string Usage { get { return "op=GetContent|GetContentBySite|GetExpiringContent userName=... user=(the same login) status=... [siteId=guid] days=30 [includeExpired=true] sEcho=1 iDisplayStart=0 iDisplayLength=10"; } }
		protected override Type ServiceType { get { return typeof(SlamCms.SharePoint.Publishing.ContentService); } }
	}

	/// <summary>
	/// A list form as SharePoint shows it with the publishing feature: the page's head holds
	/// PublishingControlLoader (the delegate control the feature adds), which trims the ribbon and
	/// adds the publish and submit-for-approval buttons. The trimmed ribbon ids and the scripts
	/// registered are written at the end of the page.
	/// </summary>
	public class PublishingFormPage : ListFormPage
	{
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			FindControl("aspnetForm").Controls.Add(new PublishingControlLoader { ID = "publishing" });
		}

		protected override void Render(HtmlTextWriter writer)
		{
			base.Render(writer);
			writer.Write("<!--ribbon trimmed: " + string.Join(" ", SPRibbon.GetCurrent(this).TrimmedIds) + "; scripts: " + string.Join(" ", ScriptLink.Registered(this)) + "-->");
		}
	}

	/// <summary>Serves the forms the publish job opens with PublishingFormPage.</summary>
	public class PublishingFormPathProvider : VirtualPathProvider
	{
		public static readonly HashSet<string> Paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		public override bool FileExists(string virtualPath) { return Paths.Contains(virtualPath) || Previous.FileExists(virtualPath); }

		public override VirtualFile GetFile(string virtualPath) { return Paths.Contains(virtualPath) ? new Form(virtualPath) : Previous.GetFile(virtualPath); }

		public override CacheDependency GetCacheDependency(string virtualPath, IEnumerable virtualPathDependencies, DateTime utcStart)
		{
			return Paths.Contains(virtualPath) ? null : Previous.GetCacheDependency(virtualPath, virtualPathDependencies, utcStart);
		}

		private class Form : VirtualFile
		{
			public Form(string virtualPath) : base(virtualPath) { }
			public override Stream Open() { return new MemoryStream(Encoding.UTF8.GetBytes("<%@ Page Language=\"C#\" Inherits=\"SharePointHost.PublishingFormPage, SharePointHost\" %>")); }
		}
	}

	/// <summary>
	/// Opens a list's New or Edit form with the publishing controls and prints the ribbon ids
	/// trimmed and the buttons added (disabled without the right to use them; an Edit form's item
	/// given by id or added first with new.Title; user= the signed-in user); with button=publish|submit|save clicks that button and prints the item's moderation status, its SubmitItemForApproval SLAM
	/// property and the content item's status in the content database.
	/// </summary>
	public class PublishFormJob : ItemJob
	{
		public override string Name { get { return "publish"; } }
		public override string Usage { get { return "list=web/List [mode=New|Edit] [id=N|new.Title=...] [button=publish|submit|save] [user=login]"; } }

		public override string Run(Farm farm, IDictionary<string, string> args)
		{
			var hosted = AspNetHost.RunHosted(this, farm, args);
			if (hosted != null)
				return hosted;
			if (PublishingFormPathProvider.Paths.Count == 0)
				HostingEnvironment.RegisterVirtualPathProvider(new PublishingFormPathProvider());

			var parts = Arg(args, "list").Split(new[] { '/' }, 2);
			var web = farm.Site.AllWebs[parts[0]];
			var list = web.Lists[parts[1]];
			var mode = Arg(args, "mode", "New");
			var id = Arg(args, "id", "");
			if (args.ContainsKey("new.Title"))
			{
				// An item added first as SharePoint's own form adds it (SLAM's receivers copy it).
				var added = list.Items.Add();
				added["Title"] = args["new.Title"];
				added.Update();
				id = added.ID.ToString();
			}
			var path = web.ServerRelativeUrl.TrimEnd('/') + "/" + list.Forms.Cast<SPForm>().First(f => f.Url.EndsWith("/" + mode + "Form.aspx")).Url;
			PublishingFormPathProvider.Paths.Add(path);
			var url = path + (id == "" ? "" : "?ID=" + id);
			var previousUser = SPSite.CurrentLoginName;
			SPSite.CurrentLoginName = Arg(args, "user", previousUser);
			try
			{
				return Open(list, url, id, args);
			}
			finally
			{
				SPSite.CurrentLoginName = previousUser;
			}
		}

		private string Open(SPList list, string url, string id, IDictionary<string, string> args)
		{
			var response = AspNetHost.Process("GET", url);
			var text = new StringBuilder("GET " + url + ": " + response.Status + "\n");
			if (response.Status >= 500)
				return text + response.Body;
			text.AppendLine(Regex.Match(response.Body, "<!--ribbon trimmed: (.*?)-->").Groups[1].Value);
			var inputs = Regex.Matches(response.Body, "<input[^>]*type=\"submit\"[^>]*name=\"([^\"]*)\"[^>]*>").Cast<Match>().ToList();
			var buttons = inputs.Select(m => m.Groups[1].Value).ToList();
			text.AppendLine("buttons: " + string.Join(" ", inputs.Select(m => m.Groups[1].Value + (m.Value.Contains("disabled") ? " (disabled)" : "")))
				+ (response.Body.Contains("slamCmsPublishingPublishButtonId") ? " (+ hidden button ids)" : ""));
			if (!args.ContainsKey("button"))
				return text.ToString().TrimEnd();

			var post = FieldControlJob.FormValues(response.Body);
			var prefix = new Dictionary<string, string> { { "publish", "publishAndSaveButton" }, { "submit", "submitForApprovalButton" }, { "save", "save" } }[Arg(args, "button")];
			var button = buttons.First(b => b.StartsWith(prefix + "$") || b.Contains("$" + prefix + "$"));
			post[button] = "Save";
			var before = list.Items.Cast<SPListItem>().Select(i => i.ID).ToList();
			response = AspNetHost.Process("POST", url, string.Join("&", post.Select(p => HttpUtility.UrlEncode(p.Key) + "=" + HttpUtility.UrlEncode(p.Value))));
			text.AppendLine("POST " + url + " (" + button + "): " + response.Status + (response.Status >= 500 ? " " + Regex.Match(response.Body, @"<!--\s*(.*?)-->", RegexOptions.Singleline).Groups[1].Value : ""));
			var item = id == "" ? list.Items.Cast<SPListItem>().FirstOrDefault(i => !before.Contains(i.ID)) : list.GetItemById(int.Parse(id));
			if (item == null)
				return text + "no item saved";
			return text + "SubmitItemForApproval=" + (item.GetSlamPropertyValue("SubmitItemForApproval") ?? "(none)") + ", " + Report(item);
		}
	}
}
