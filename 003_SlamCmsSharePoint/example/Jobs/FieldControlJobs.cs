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
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Slam.FieldTypes;

namespace SharePointHost
{
	/// <summary>
	/// SharePoint's list form (NewForm.aspx, EditForm.aspx, DispForm.aspx of a list, ?ID= the item):
	/// the list, item and mode go into the request's SPContext, the RenderingTemplates of the .ascx
	/// files directly under _controltemplates are loaded, and the form holds SLAM's SLAM ID control,
	/// the rendering control of each field the list adds (not SharePoint's own) and a Save button.
	/// </summary>
	public class ListFormPage : Page
	{
		private SPContext _context;

		protected override void OnPreInit(EventArgs e)
		{
			base.OnPreInit(e);
			var path = Request.Path;
			var web = AspNetHost.HostedFarm.Site.AllWebs.Cast<SPWeb>()
				.Where(w => path.StartsWith(w.ServerRelativeUrl.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
				.OrderByDescending(w => w.ServerRelativeUrl.Length).First();
			var list = web.GetListFromUrl(path);
			var name = Path.GetFileNameWithoutExtension(path).ToLowerInvariant();
			var mode = name == "editform" ? SPControlMode.Edit : name == "dispform" ? SPControlMode.Display : SPControlMode.New;
			var item = mode == SPControlMode.New ? list.AddItem() : list.GetItemById(int.Parse(Request.QueryString["ID"]));
			_context = new SPContext(web, list, item);
			_context.FormContext.FormMode = mode;
			Context.Items["SPContext"] = _context;
			foreach (var file in Directory.GetFiles(Server.MapPath("~/_controltemplates"), "*.ascx"))
				RenderingTemplate.RegisterAll(LoadControl("~/_controltemplates/" + Path.GetFileName(file)));
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			var form = new HtmlForm { ID = "aspnetForm" };
			Controls.Add(new LiteralControl("<html>"));
			Controls.Add(new HtmlHead());
			Controls.Add(new LiteralControl("<body>"));
			Controls.Add(form);
			Controls.Add(new LiteralControl("</body></html>"));
			form.Controls.Add(new SlamIdFieldControl { ID = "SlamId" });
			int i = 0;
			foreach (var field in _context.List.Fields.Cast<SPField>().Where(f => f is SlamField).ToList())
			{
				var control = field.FieldRenderingControl;
				if (control == null)
					continue;
				control.ID = "ff" + i++;
				control.FieldName = field.InternalName;
				// cached=1 in the query plays a postback whose field values SharePoint serves from its cache.
				control.IsFieldValueCached = Request.QueryString["cached"] == "1";
				// In a row and cell, as SharePoint's form lays fields out (some controls hide their row).
				var row = new HtmlGenericControl("div");
				var cell = new HtmlGenericControl("span");
				row.Controls.Add(cell);
				cell.Controls.Add(control);
				form.Controls.Add(new LiteralControl("<div class=\"field\" title=\"" + HttpUtility.HtmlAttributeEncode(field.Title) + "\">"));
				form.Controls.Add(row);
				form.Controls.Add(new LiteralControl("</div><!--/field-->"));
			}
			if (_context.FormContext.FormMode != SPControlMode.Display)
				form.Controls.Add(new SaveButton { ID = "save" });
		}
	}

	/// <summary>Serves the list forms' URLs with ListFormPage and _layouts/FldEdit.aspx with FieldEditPage, as SharePoint's virtual path provider does.</summary>
	public class ListFormPathProvider : VirtualPathProvider
	{
		private static string PageType(string virtualPath)
		{
			if (virtualPath.Equals("/_layouts/FldEdit.aspx", StringComparison.OrdinalIgnoreCase))
				return "FieldEditPage";
			return Regex.IsMatch(virtualPath, @"/(NewForm|EditForm|DispForm)\.aspx$", RegexOptions.IgnoreCase)
				&& !virtualPath.StartsWith("/_", StringComparison.Ordinal) ? "ListFormPage" : null;
		}

		public override bool FileExists(string virtualPath)
		{
			return PageType(virtualPath) != null || Previous.FileExists(virtualPath);
		}

		public override VirtualFile GetFile(string virtualPath)
		{
			var type = PageType(virtualPath);
			return type != null ? new Form(virtualPath, type) : Previous.GetFile(virtualPath);
		}

		public override CacheDependency GetCacheDependency(string virtualPath, IEnumerable virtualPathDependencies, DateTime utcStart)
		{
			return PageType(virtualPath) != null ? null : Previous.GetCacheDependency(virtualPath, virtualPathDependencies, utcStart);
		}

		private class Form : VirtualFile
		{
			private readonly string _type;

			public Form(string virtualPath, string type) : base(virtualPath) { _type = type; }

			public override Stream Open()
			{
				return new MemoryStream(Encoding.UTF8.GetBytes("<%@ Page Language=\"C#\" Inherits=\"SharePointHost." + _type + ", SharePointHost\" %>"));
			}
		}
	}

	/// <summary>
	/// SharePoint's column settings page (_layouts/FldEdit.aspx?List=web/List&amp;Field=name&amp;Editor=name):
	/// the field type's editor user control from _controltemplates, given the field on each load
	/// (InitializeWithField); OK saves its settings into the field (OnSaveChange) and updates it.
	/// </summary>
	public class FieldEditPage : Page
	{
		private SPField _field;
		private IFieldEditor _editor;

		protected override void OnPreInit(EventArgs e)
		{
			base.OnPreInit(e);
			var parts = Request.QueryString["List"].Split(new[] { '/' }, 2);
			var web = AspNetHost.HostedFarm.Site.AllWebs[parts[0]];
			var list = web.Lists[parts[1]];
			_field = list.Fields.GetField(Request.QueryString["Field"]);
			Context.Items["SPContext"] = new SPContext(web, list, null);
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			var form = new HtmlForm { ID = "aspnetForm" };
			Controls.Add(form);
			var editor = LoadControl("~/_controltemplates/" + Request.QueryString["Editor"] + ".ascx");
			editor.ID = "editor";
			_editor = (IFieldEditor)editor;
			form.Controls.Add(editor);
			_editor.InitializeWithField(_field);
			var ok = new System.Web.UI.WebControls.Button { ID = "ok", Text = "OK" };
			ok.Click += (sender, args) => { _editor.OnSaveChange(_field, false); _field.Update(); };
			form.Controls.Add(ok);
		}
	}

	/// <summary>
	/// Opens a list form (mode=New|Edit|Display, id= the item for Edit and Display) with the
	/// list's SLAM fields rendered by the product's field controls; with values (field=value, by
	/// field title, repeated as "set.Title=value") posts the form back and saves. Prints the
	/// response (status, redirect) and the fields' rendered HTML, then the item's values.
	/// A field is added first with add=Title control=TypeName [prop.Name=value ...] [actions=a;b].
	/// </summary>
	public class FieldControlJob : HostJob
	{
		public override string Name { get { return "form"; } }

		public override string Usage { get { return "list=web/List [mode=New|Edit|Display] [id=N|new.Field=value ...] [add=Field control=Type prop.X=v actions=A;B required=1] [set.Field=value ... | save=1] [query=k=v&...]"; } }

		public override string Run(Farm farm, IDictionary<string, string> args)
		{
			var hosted = AspNetHost.RunHosted(this, farm, args);
			if (hosted != null)
				return hosted;

			var parts = Arg(args, "list").Split(new[] { '/' }, 2);
			var web = farm.Site.AllWebs[parts[0]];
			var list = web.Lists[parts[1]];
			if (args.ContainsKey("add"))
				AddField(list, Arg(args, "add"), Arg(args, "control"), args);

			var mode = Arg(args, "mode", "New");
			var id = Arg(args, "id", "");
			var newValues = args.Where(a => a.Key.StartsWith("new.", StringComparison.OrdinalIgnoreCase)).ToList();
			if (newValues.Count > 0)
			{
				// An item added first as SharePoint's own form adds it (SLAM's receivers copy it).
				var added = list.Items.Add();
				foreach (var value in newValues)
					added[value.Key.Substring(4)] = value.Value;
				added.Update();
				id = added.ID.ToString();
			}
			var form = list.Forms.Cast<SPForm>().First(f => f.Url.EndsWith("/" + (mode == "New" ? "NewForm" : mode == "Edit" ? "EditForm" : "DispForm") + ".aspx"));
			var url = web.ServerRelativeUrl.TrimEnd('/') + "/" + form.Url + "?" + (id == "" ? "" : "ID=" + id + "&") + Arg(args, "query", "");
			url = url.TrimEnd('&', '?');
			var response = AspNetHost.Process("GET", url);
			var text = new StringBuilder();
			var values = args.Where(a => a.Key.StartsWith("set.", StringComparison.OrdinalIgnoreCase)).ToList();
			if ((values.Count > 0 || args.ContainsKey("save")) && response.Status == 200)
			{
				text.AppendLine("GET " + url + ": " + response.Status);
				var post = FormValues(response.Body);
				foreach (var value in values)
				{
					var field = list.Fields.GetField(value.Key.Substring(4));
					var input = FieldInputs(response.Body, field.Title).FirstOrDefault();
					if (input == null)
						throw new ArgumentException("The form has no input for " + field.Title);
					post[input] = OptionValue(response.Body, input, value.Value);
				}
				post[Regex.Match(response.Body, "name=\"([^\"]*diidIOSaveItem)\"").Groups[1].Value] = "Save";
				url = url.Split('?')[0] + (response.Location == null ? "?" + url.Split(new[] { '?' }, 2).ElementAtOrDefault(1) : "");
				response = AspNetHost.Process("POST", url, string.Join("&", post.Select(p => HttpUtility.UrlEncode(p.Key) + "=" + HttpUtility.UrlEncode(p.Value))));
				text.AppendLine("POST " + url + ": " + response.Status + (response.Location == null ? "" : " Location: " + response.Location));
			}
			else
				text.AppendLine("GET " + url + ": " + response.Status + (response.Location == null ? "" : " Location: " + response.Location));
			foreach (Match m in Regex.Matches(response.Body, "<div class=\"field\" title=\"([^\"]*)\">(.*?)</div><!--/field-->", RegexOptions.Singleline))
				text.AppendLine(HttpUtility.HtmlDecode(m.Groups[1].Value) + ": " + Regex.Replace(m.Groups[2].Value, @"\s+", " ").Trim());
			if (response.Status >= 500)
				return text + Regex.Match(response.Body, @"<!--\s*(.*?)-->", RegexOptions.Singleline).Groups[1].Value;
			foreach (Match m in Regex.Matches(response.Body, "<script[^>]*>(.*?)</script>|<style[^>]*>(.*?)</style>", RegexOptions.Singleline))
				if (!m.Value.Contains("__doPostBack") && !m.Value.Contains("WebForm_"))
					text.AppendLine("script/style: " + Regex.Replace(m.Value, @"\s+", " ").Trim());
			foreach (SPListItem item in list.Items.Cast<SPListItem>().Where(i => id == "" || i.ID.ToString() == id))
				text.AppendLine("item " + item.ID + ": " + string.Join(", ", list.Fields.Cast<SPField>().Where(f => f is SlamField || f.Title == "Title")
					.Select(f => f.Title + "=" + Convert.ToString(item[f.Id]))) + (item.File == null ? "" : ", file " + item.File.Url));
			return text.ToString().TrimEnd();
		}

		/// <summary>Adds a SLAM field rendered by the product's control type, as the column's editor page does.</summary>
		public static SlamField AddField(SPList list, string title, string control, IDictionary<string, string> args)
		{
			if (!list.Fields.ContainsField(title))
				list.Fields.Add(new SlamField(list.Fields, title));
			var field = (SlamField)list.Fields.GetField(title);
			field.UserControl = "SlamCms.SharePoint.FieldTypes." + control + ", SlamCms.SharePoint";
			foreach (var p in args.Where(a => a.Key.StartsWith("prop.", StringComparison.OrdinalIgnoreCase)))
				field.CustomProperties[p.Key.Substring(5)] = p.Value == "True" || p.Value == "False" ? (object)bool.Parse(p.Value) : (p.Key.EndsWith("List", StringComparison.OrdinalIgnoreCase) || p.Key.EndsWith("Library", StringComparison.OrdinalIgnoreCase)) && p.Value.Contains("/") ? ListId(list, p.Value) : p.Value;
			if (args.ContainsKey("actions"))
				field.CustomProperties["FieldActions"] = args["actions"];
			if (args.ContainsKey("required"))
				field.Required = true;
			field.Update();
			return field;
		}

		// A list named as web/List on the command line, by its ID as the column editors store it.
		private static string ListId(SPList list, string path)
		{
			var parts = path.Split(new[] { '/' }, 2);
			return list.ParentWeb.Site.AllWebs[parts[0]].Lists[parts[1]].ID.ToString();
		}

		// A select's option is posted by its value, given its text or value.
		public static string OptionValue(string html, string name, string value)
		{
			var select = Regex.Match(html, "<select[^>]*name=\"" + Regex.Escape(name) + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline);
			var option = Regex.Match(select.Groups[1].Value, "<option[^>]*value=\"([^\"]*)\"[^>]*>" + Regex.Escape(HttpUtility.HtmlEncode(value)) + "</option>");
			return option.Success ? HttpUtility.HtmlDecode(option.Groups[1].Value) : value;
		}

		// What a browser posts of a form: inputs' values (checked boxes only), selected options, text areas.
		public static Dictionary<string, string> FormValues(string html)
		{
			var values = new Dictionary<string, string>();
			foreach (Match m in Regex.Matches(html, "<input[^>]*>|<textarea[^>]*>(.*?)</textarea>|<select[^>]*>(.*?)</select>", RegexOptions.Singleline))
			{
				var tag = Regex.Match(m.Value, "^<[^>]*>").Value;
				var name = Regex.Match(tag, "name=\"([^\"]*)\"").Groups[1].Value;
				var type = Regex.Match(tag, "type=\"([^\"]*)\"").Groups[1].Value;
				if (name == "" || type == "submit" || type == "button" || ((type == "checkbox" || type == "radio") && !tag.Contains("checked")))
					continue;
				if (m.Value.StartsWith("<textarea"))
					values[name] = HttpUtility.HtmlDecode(m.Groups[1].Value).TrimStart('\n');
				else if (m.Value.StartsWith("<select"))
				{
					var options = Regex.Matches(m.Groups[2].Value, "<option([^>]*)value=\"([^\"]*)\"").Cast<Match>().ToList();
					var selected = options.FirstOrDefault(o => o.Groups[1].Value.Contains("selected")) ?? options.FirstOrDefault();
					if (selected != null)
						values[name] = HttpUtility.HtmlDecode(selected.Groups[2].Value);
				}
				else
					values[name] = type == "checkbox" && !tag.Contains("value=") ? "on" : HttpUtility.HtmlDecode(Regex.Match(tag, "value=\"([^\"]*)\"").Groups[1].Value);
			}
			return values;
		}

		// The names of the inputs, selects and text areas inside the field's div (hidden ones, which scripts set, last).
		private static IEnumerable<string> FieldInputs(string html, string title)
		{
			var start = html.IndexOf("<div class=\"field\" title=\"" + HttpUtility.HtmlAttributeEncode(title) + "\">", StringComparison.Ordinal);
			if (start < 0)
				return Enumerable.Empty<string>();
			var end = html.IndexOf("<!--/field-->", start, StringComparison.Ordinal);
			var section = html.Substring(start, (end < 0 ? html.Length : end) - start);
			return Regex.Matches(section, "<(input|select|textarea)[^>]*name=\"([^\"]*)\"").Cast<Match>()
				.Where(m => !m.Value.Contains("type=\"submit\"")).OrderBy(m => m.Value.Contains("type=\"hidden\"")).Select(m => m.Groups[2].Value);
		}
	}

	/// <summary>
	/// Opens a column's settings page with the field type's editor (a field added first with
	/// control=Type prop.X=v if named), prints its controls, and with set.controlId=value (a
	/// check box true/false) posts it and saves; then prints the field's SLAM custom properties.
	/// </summary>
	public class FieldEditorJob : HostJob
	{
		public override string Name { get { return "column"; } }

		public override string Usage { get { return "list=web/List field=Name editor=CKEditorFieldEditor|EnhancedFileUploadFieldEditor|FilteredLookupFieldEditor|FixedValueFieldEditor|RelationshipPicker [control=Type prop.X=v] [set.controlId=value ...]"; } }

		public override string Run(Farm farm, IDictionary<string, string> args)
		{
			var hosted = AspNetHost.RunHosted(this, farm, args);
			if (hosted != null)
				return hosted;

			var path = Arg(args, "list");
			var parts = path.Split(new[] { '/' }, 2);
			var list = farm.Site.AllWebs[parts[0]].Lists[parts[1]];
			var name = Arg(args, "field");
			if (args.ContainsKey("control"))
				FieldControlJob.AddField(list, name, args["control"], args);
			var url = "/_layouts/FldEdit.aspx?List=" + HttpUtility.UrlEncode(path) + "&Field=" + HttpUtility.UrlEncode(name) + "&Editor=" + Arg(args, "editor");
			var response = AspNetHost.Process("GET", url);
			var text = new StringBuilder("GET " + url + ": " + response.Status + "\n");
			var values = args.Where(a => a.Key.StartsWith("set.", StringComparison.OrdinalIgnoreCase)).ToList();
			if (values.Count > 0 && response.Status == 200)
			{
				var post = FieldControlJob.FormValues(response.Body);
				foreach (var value in values)
				{
					var tag = Regex.Match(response.Body, "<[^>]*name=\"[^\"]*\\$" + Regex.Escape(value.Key.Substring(4)) + "\"[^>]*>").Value;
					if (tag == "")
						throw new ArgumentException("The editor has no control " + value.Key.Substring(4));
					var input = Regex.Match(tag, "name=\"([^\"]*)\"").Groups[1].Value;
					if (value.Value.Equals("false", StringComparison.OrdinalIgnoreCase))
						post.Remove(input);
					else
						post[input] = FieldControlJob.OptionValue(response.Body, input, value.Value);
					if (tag.Contains("__doPostBack"))
					{
						// A control that posts back on change (the editor shows other controls).
						post["__EVENTTARGET"] = input;
						response = AspNetHost.Process("POST", url, string.Join("&", post.Select(p => HttpUtility.UrlEncode(p.Key) + "=" + HttpUtility.UrlEncode(p.Value))));
						text.AppendLine("POST " + value.Key.Substring(4) + ": " + response.Status);
						post = FieldControlJob.FormValues(response.Body);
					}
				}
				post["ok"] = "OK";
				response = AspNetHost.Process("POST", url, string.Join("&", post.Select(p => HttpUtility.UrlEncode(p.Key) + "=" + HttpUtility.UrlEncode(p.Value))));
				text.AppendLine("POST: " + response.Status);
			}
			if (response.Status >= 500)
				return text + Regex.Match(response.Body, @"<!--\s*(.*?)-->", RegexOptions.Singleline).Groups[1].Value;
			var body = Regex.Replace(response.Body, "<input[^>]*type=\"hidden\"[^>]*>|<script.*?</script>|<div class=\"aspNetHidden\">|</div>", "", RegexOptions.Singleline);
			text.AppendLine(Regex.Replace(Regex.Match(body, "<form[^>]*>(.*)</form>", RegexOptions.Singleline).Groups[1].Value, @"\s+", " ").Trim());
			var field = (SlamField)list.Fields.GetField(name);
			text.Append("properties: " + string.Join(", ", field.CustomProperties.OrderBy(p => p.Key).Select(p => p.Key + "=" + Convert.ToString(p.Value))));
			return text.ToString();
		}
	}

	/// <summary>
	/// Uploads a file as the enhanced upload field's uploader does: a multipart POST of the file
	/// with name, uniqueName, libraryID and subFolder to /_layouts/SlamCMS/SlamCmsFileUpload.aspx;
	/// prints the response status and the library's files.
	/// </summary>
	public class FileUploadJob : HostJob
	{
		public override string Name { get { return "upload"; } }

		public override string Usage { get { return "library=web/Library file=path [name=file name] [uniqueName=id] [subFolder=folder]"; } }

		public override string Run(Farm farm, IDictionary<string, string> args)
		{
			var hosted = AspNetHost.RunHosted(this, farm, args);
			if (hosted != null)
				return hosted;

			var parts = Arg(args, "library").Split(new[] { '/' }, 2);
			var library = farm.Site.AllWebs[parts[0]].Lists[parts[1]];
			var path = Arg(args, "file");
			var name = Arg(args, "name", Path.GetFileName(path));
			var boundary = "----SharePointHost" + Guid.NewGuid().ToString("N");
			var body = new MemoryStream();
			var fields = new Dictionary<string, string> { { "name", name }, { "uniqueName", Arg(args, "uniqueName", "") }, { "libraryID", library.ID.ToString() }, { "subFolder", Arg(args, "subFolder", "") } };
			foreach (var field in fields)
				Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
			Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + name + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
			var content = File.ReadAllBytes(path);
			body.Write(content, 0, content.Length);
			Write(body, "\r\n--" + boundary + "--\r\n");
			var response = AspNetHost.Process("POST", "/_layouts/SlamCMS/SlamCmsFileUpload.aspx", body.ToArray(), "multipart/form-data; boundary=" + boundary);
			var text = new StringBuilder("POST /_layouts/SlamCMS/SlamCmsFileUpload.aspx: " + response.Status + "\n");
			if (response.Status >= 500)
				return text + Regex.Match(response.Body, @"<!--\s*(.*?)-->", RegexOptions.Singleline).Groups[1].Value;
			AppendFiles(text, library.RootFolder);
			return text.ToString().TrimEnd();
		}

		private static void Write(Stream stream, string text)
		{
			var bytes = Encoding.UTF8.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}

		private static void AppendFiles(StringBuilder text, SPFolder folder)
		{
			foreach (SPFile file in folder.Files)
				text.AppendLine(file.Url + " (" + file.OpenBinary().Length + " bytes)");
			foreach (SPFolder sub in folder.SubFolders)
				AppendFiles(text, sub);
		}
	}
}
