using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.SharePoint;
using Slam.SharePoint;
using SlamCms.Data;

namespace SharePointHost
{
	/// <summary>
	/// Runs a SLAM field action as SLAM dispatches it: the list gets a SLAM field naming the action
	/// in its FieldActions (a fixed-value control, or control=Type prop.X=v), then the list form
	/// opens (and posts, with set.Field=value) through the form job, so Display actions run as the
	/// control loads and New/Save actions after SLAM creates or updates the item. With
	/// expirationPeriod=N contentType=Id the SLAM CMS content type first gets that period (days) in the
	/// content database, and each item's content item expiration date is printed.
	/// </summary>
	public class FieldActionJob : HostJob
	{
		public override string Name { get { return "action"; } }

		public override string Usage { get { return "name=HideContentApprovalNote|HideEditFormInformationBar|HideEventRecurrenceControls|RedirectToFrontEndUrl|RegisterDocumentReplacementUploadField|SetContentItemExpiration list=web/List [mode=New|Edit|Display] [id=N|new.Field=value ...] [control=Type prop.X=v] [set.Field=value ...] [expirationPeriod=days contentType=ContentTypeID]"; } }

		public override string Run(Farm farm, IDictionary<string, string> args)
		{
			var hosted = AspNetHost.RunHosted(this, farm, args);
			if (hosted != null)
				return hosted;

			var formArgs = new Dictionary<string, string>(args, StringComparer.OrdinalIgnoreCase);
			var name = Arg(args, "name");
			formArgs["add"] = Arg(args, "field", "Action " + name);
			if (!formArgs.ContainsKey("control"))
			{
				formArgs["control"] = "FixedValueFieldControl";
				formArgs["prop.FixedValue"] = name;
			}
			formArgs["actions"] = name;
			formArgs.Remove("name");
			if (!args.ContainsKey("expirationPeriod"))
				return new FieldControlJob().Run(farm, formArgs);

			// The content type's expiration period, as its administrator sets it, and the core data
			// cached by the application (started by global.asax on its first request) reloaded.
			AspNetHost.Process("GET", "/_layouts/SlamCMS/Redirector.aspx");
			var data = new DataContext();
			data.Database.ExecuteNonQuery("update ContentType set ExpirationPeriod = @period where ContentTypeID = @type", new { period = int.Parse(args["expirationPeriod"]), type = Arg(args, "contentType") });
			data.Cache.InvalidateCore();
			var text = new StringBuilder(new FieldControlJob().Run(farm, formArgs)).AppendLine();
			var parts = Arg(args, "list").Split(new[] { '/' }, 2);
			foreach (SPListItem item in farm.Site.AllWebs[parts[0]].Lists[parts[1]].Items)
				text.AppendLine("content item " + item.GetUniqueId() + " expires " + data.Database.ExecuteScalar<DateTime>("select ExpirationDate from ContentItem where ContentItemID = @id", new { id = item.GetUniqueId() }));
			return text.ToString().TrimEnd();
		}
	}
}
