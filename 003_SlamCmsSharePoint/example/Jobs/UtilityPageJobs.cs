using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.SharePoint;

namespace SharePointHost
{
	/// <summary>
	/// Opens one of the product's pages (_layouts/SlamCMS/...) as the given user (after adding an
	/// item to a list with add=web/List title=...); with click=ID posts the page back with that
	/// button (or the command button of a grid row: gridId:row; several, comma-separated, one after
	/// the other) and the values set.name=value. Prints the status and the page as text (a table row a line,
	/// its cells separated by " | ", a selected option marked "* "), then with fields=web/List that list's fields.
	/// </summary>
	public class PageJob : HostJob
	{
		public override string Name { get { return "page"; } }
		public override string Usage { get { return "url=/_layouts/SlamCMS/ClearList.aspx?ListID=... [user=login] [add=web/List title=...] [click=btnVerify,gridId:row,...] [set.txtFields=A;B] [fields=web/List]"; } }

		public override string Run(Farm farm, IDictionary<string, string> args)
		{
			var hosted = AspNetHost.RunHosted(this, farm, args);
			if (hosted != null)
				return hosted;
			var previousUser = SPSite.CurrentLoginName;
			SPSite.CurrentLoginName = Arg(args, "user", previousUser);
			try
			{
				if (args.ContainsKey("add"))
				{
					// An item added to a list of the site first (add=web/List title=...).
					var parts = args["add"].Split(new[] { '/' }, 2);
					var item = farm.Site.AllWebs[parts[0]].Lists[parts[1]].Items.Add();
					item["Title"] = Arg(args, "title", "New item");
					item.Update();
				}
				var url = Arg(args, "url");
				var response = AspNetHost.Process("GET", url);
				var text = "GET " + url + ": " + response.Status + (response.Location == null ? "" : " Location: " + response.Location) + "\n";
				// Each click posts the page the previous answer showed (click=btnVerify,gridId:0).
				foreach (var clicked in Arg(args, "click", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					if (response.Status != 200)
						break;
					var post = FieldControlJob.FormValues(response.Body);
					foreach (var value in args.Where(a => a.Key.StartsWith("set.", StringComparison.OrdinalIgnoreCase)))
						post[post.Keys.FirstOrDefault(k => k.EndsWith("$" + value.Key.Substring(4)) || k == value.Key.Substring(4)) ?? value.Key.Substring(4)] = value.Value;
					var click = clicked.Split(':');
					var row = click.Length == 1 ? 0 : int.Parse(click[1]);
					var buttons = Regex.Matches(response.Body, "<input[^>]*type=\"submit\"[^>]*name=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value)
						.Where(n => click.Length == 1 ? n == click[0] || n.EndsWith("$" + click[0]) : n.Contains(click[0] + "$")).ToList();
					if (buttons.Count <= row)
						throw new ArgumentException("The page has no button " + clicked);
					post[buttons[row]] = "x";
					response = AspNetHost.Process("POST", url, string.Join("&", post.Select(p => HttpUtility.UrlEncode(p.Key) + "=" + HttpUtility.UrlEncode(p.Value))));
					text += "POST " + clicked + ": " + response.Status + (response.Location == null ? "" : " Location: " + response.Location) + "\n";
				}
				if (response.Status >= 500)
					return text + Regex.Match(response.Body, @"<!--\s*(.*?)-->", RegexOptions.Singleline).Groups[1].Value;
				text += AsText(response.Body);
				if (args.ContainsKey("fields"))
				{
					// The fields of a list afterwards: type and, for SLAM fields, their control.
					var parts = args["fields"].Split(new[] { '/' }, 2);
					foreach (var field in farm.Site.AllWebs[parts[0]].Lists[parts[1]].Fields.Cast<SPField>().Where(f => !f.Hidden))
						text += "\nfield " + field.Title + ": " + field.TypeAsString + (field is Slam.FieldTypes.SlamField ? " " + ((Slam.FieldTypes.SlamField)field).UserControl : "");
				}
				return text;
			}
			finally
			{
				SPSite.CurrentLoginName = previousUser;
			}
		}

		public static string AsText(string html)
		{
			html = Regex.Replace(html, "<div class=\"aspNetHidden\">.*?</div>|<title>.*?</title>", "", RegexOptions.Singleline);
			html = Regex.Replace(html, "</t[dh]>", " | ");
			html = Regex.Replace(html, "<tr[^>]*>|<br */?>|</p>|</h3>", "\n");
			html = Regex.Replace(html, "<input[^>]*type=\"submit\"[^>]*value=\"([^\"]*)\"[^>]*>", "[$1]");
			html = Regex.Replace(html, "<option[^>]*selected[^>]*>", "\n* ");
			html = HttpUtility.HtmlDecode(Regex.Replace(html, "<[^>]+>", ""));
			return string.Join("\n", html.Split('\n').Select(l => Regex.Replace(l, @"[ \t]+", " ").Trim()).Where(l => l.Length > 0));
		}
	}
}
