using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Microsoft.SharePoint;
using SlamCms.SharePoint.UserManagement;

namespace SharePointHost
{
	/// <summary>
	/// UserManagementService ({site}/_vti_bin/SlamCMS/UserManagementService.svc): the publishers and
	/// users of the content database, and Synchronize (SharePoint's groups, sites and users into it).
	/// </summary>
	public class UserServiceJob : ServiceJob
	{
		public override string Name { get { return "user-service"; } }
		public override string Usage { get { return "op=GetPublishers keywords=Publishers;Editors sEcho=1 iDisplayStart=0 iDisplayLength=10 | op=GetUsers searchTerm=... | op=Synchronize"; } }
		protected override Type ServiceType { get { return typeof(UserManagementService); } }
		protected override string ServicePath { get { return "_vti_bin/SlamCMS/UserManagementService.svc"; } }
	}

	/// <summary>
	/// A postback to a people page ends: UserGroupSynchronizeModule's EndRequest handler sees it and
	/// asks the site's UserManagementService for Synchronize over HTTP; an HttpListener at the site
	/// URL stands in for SharePoint's web server and answers it with user-service op=Synchronize.
	/// Prints the request the module sent and the service's answer, or that none came.
	/// </summary>
	public class PeoplePostbackJob : HostJob
	{
		public override string Name { get { return "people-postback"; } }
		public override string Usage { get { return "[page=/_layouts/people.aspx] [eventTarget=ctl00$PlaceHolderMain$DeleteUsers] [wait=30]"; } }

		public override string Run(Farm farm, IDictionary<string, string> args)
		{
			farm.StartApplication();
			var page = Arg(args, "page", "/_layouts/people.aspx");
			var listener = new HttpListener();
			listener.Prefixes.Add(farm.Site.Url.TrimEnd('/') + "/_vti_bin/");
			listener.Start();
			string served = null;
			var done = new ManualResetEvent(false);
			listener.BeginGetContext(result =>
			{
				try
				{
					var context = listener.EndGetContext(result);
					served = context.Request.HttpMethod + " " + context.Request.Url + "\n"
						+ new UserServiceJob().Run(farm, new Dictionary<string, string> { { "op", "Synchronize" } });
					context.Response.Close();
				}
				catch (Exception e)
				{
					served = e.Message;
				}
				done.Set();
			}, null);

			var body = "__EVENTTARGET=" + HttpUtility.UrlEncode(Arg(args, "eventTarget", "ctl00$PlaceHolderMain$DeleteUsers"));
			HttpContext.Current = new HttpContext(new HostRequest(page, "", "POST", null, Encoding.UTF8.GetBytes(body), new StringWriter()));
			HttpContext.Current.Items["SPContext"] = new SPContext(farm.RootWeb);
			try
			{
				new PeoplePage().EndRequest();
			}
			finally
			{
				HttpContext.Current = null;
			}
			var wait = TimeSpan.FromSeconds(int.Parse(Arg(args, "wait", "30")));
			var answered = done.WaitOne(wait);
			if (answered)
				WaitForThreadPool(wait);
			listener.Close();
			return "POST " + page + " (" + body + ")\n" + (answered ? served : "no request from the module");
		}

		// The module reads the answer (EndGetResponse, Close) on a pool thread after the listener has
		// answered; the job returns once no pool thread has been busy for a moment, so that the
		// module's request has finished before the program may end.
		private static void WaitForThreadPool(TimeSpan wait)
		{
			var until = DateTime.UtcNow + wait;
			int idle = 0, workers, ports, maxWorkers, maxPorts;
			ThreadPool.GetMaxThreads(out maxWorkers, out maxPorts);
			while (idle < 5 && DateTime.UtcNow < until)
			{
				Thread.Sleep(20);
				ThreadPool.GetAvailableThreads(out workers, out ports);
				idle = workers == maxWorkers && ports == maxPorts ? idle + 1 : 0;
			}
		}

		// The module's EndRequest handler, as the application's EndRequest event calls it.
		private class PeoplePage : UserGroupSynchronizeModule
		{
			public void EndRequest() { Context_EndRequest(this, EventArgs.Empty); }
		}
	}
}
