using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;
using System.Web.Hosting;
using Microsoft.SharePoint;

namespace SharePointHost
{
	/// <summary>
	/// Calls an operation of one of the product's WCF services as WCF's web hosting with ASP.NET
	/// compatibility would: a new service instance per call, HttpContext.Current and SPContext set
	/// for the request to {web}/_vti_bin/{service}.svc/{op}, the parameters bound by name from the
	/// UriTemplate's query (GET) or from the wrapped JSON body (POST), the result written as JSON
	/// and an exception answered as a fault (IncludeExceptionDetailInFaults) with its message.
	/// Arguments: op=Operation, the operation's parameters by their URL names, web=server-relative
	/// URL of the web (default DefaultWeb), user=login name of the caller, and any other key=value
	/// as request query parameters (DataTables' sEcho, iDisplayStart...).
	/// </summary>
	public abstract class ServiceJob : HostJob
	{
		protected abstract Type ServiceType { get; }

		protected virtual string DefaultWeb { get { return "/"; } }

		protected virtual string ServicePath { get { return "_vti_bin/" + ServiceType.Name + ".svc"; } }

		public override string Run(Farm farm, IDictionary<string, string> args)
		{
			farm.StartApplication();
			var op = Arg(args, "op");
			var method = ServiceType.GetMethod(op, BindingFlags.Public | BindingFlags.Instance);
			if (method == null)
				throw new ArgumentException(ServiceType.Name + " has no operation " + op);
			var invoke = method.GetCustomAttributesData().First(a => a.AttributeType.Name == "WebInvokeAttribute").NamedArguments
				.ToDictionary(a => a.MemberInfo.Name, a => Convert.ToString(a.TypedValue.Value));
			var verb = invoke["Method"];
			var template = invoke["UriTemplate"];

			// UriTemplate "Op?name={parameter}&...": URL names to parameter names.
			var names = template.Contains("?") ? template.Substring(template.IndexOf('?') + 1).Split('&')
				.Select(p => p.Split('=')).ToDictionary(p => p[1].Trim('{', '}'), p => p[0], StringComparer.OrdinalIgnoreCase)
				: new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			var values = method.GetParameters().Select(p =>
			{
				string value;
				var urlName = names.ContainsKey(p.Name) ? names[p.Name] : p.Name;
				if (!args.TryGetValue(urlName, out value))
					return p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null;
				return Convert.ChangeType(value, p.ParameterType);
			}).ToArray();

			byte[] body = null;
			var reserved = new List<string> { "op", "web", "user", "referer" };
			if (verb == "POST" && invoke.ContainsKey("BodyStyle") && invoke["BodyStyle"].StartsWith("Wrapped"))
			{
				body = Encoding.UTF8.GetBytes("{" + string.Join(",", method.GetParameters().Select((p, i) => "\"" + p.Name + "\":" + Json(values[i]))) + "}");
				reserved.AddRange(method.GetParameters().Select(p => p.Name));
			}
			var query = string.Join("&", args.Where(a => !reserved.Contains(a.Key, StringComparer.OrdinalIgnoreCase))
				.Select(a => HttpUtility.UrlEncode(a.Key) + "=" + HttpUtility.UrlEncode(a.Value)));

			var web = FindWeb(farm, Arg(args, "web", DefaultWeb));
			var page = web.ServerRelativeUrl.TrimEnd('/') + "/" + ServicePath + "/" + op;
			var previousUser = SPSite.CurrentLoginName;
			var output = new StringWriter();
			var request = new HostRequest(page, query, verb, Arg(args, "referer", web.Url), body, output);
			HttpContext.Current = new HttpContext(request);
			HttpContext.Current.Items["SPContext"] = new SPContext(web);
			SPSite.CurrentLoginName = Arg(args, "user", previousUser);
			try
			{
				var result = method.Invoke(Activator.CreateInstance(ServiceType), values);
				return verb + " " + page + "?" + query + "\n" + (method.ReturnType == typeof(void) ? "200 (no content)" : "200 " + Json(result));
			}
			catch (TargetInvocationException e)
			{
				return verb + " " + page + "?" + query + "\n500 " + e.InnerException.GetType().Name + ": " + e.InnerException.Message;
			}
			finally
			{
				SPSite.CurrentLoginName = previousUser;
				HttpContext.Current = null;
			}
		}

		public static SPWeb FindWeb(Farm farm, string serverRelativeUrl)
		{
			var web = farm.Site.AllWebs.Cast<SPWeb>().FirstOrDefault(w => w.ServerRelativeUrl.TrimEnd('/').Equals(serverRelativeUrl.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
			if (web == null)
				throw new ArgumentException("No web at " + serverRelativeUrl);
			return web;
		}

		public static string Json(object value)
		{
			if (value == null)
				return "null";
			var serializer = new DataContractJsonSerializer(value.GetType());
			using (var stream = new MemoryStream())
			{
				serializer.WriteObject(stream, value);
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}
	}

	/// <summary>
	/// An ASP.NET request to the example's site collection with its verb, Referer and body, in the
	/// program's domain.
	/// </summary>
	public class HostRequest : SimpleWorkerRequest
	{
		private readonly string _verb;
		private readonly string _referer;
		private readonly byte[] _body;
		private readonly Uri _siteUrl = new Uri(SlamCms.Configuration.ConfigurationManager.Environment.DefaultApplication.AdminUrl);

		// Outside a hosted domain the program's domain is made an ASP.NET application at its
		// folder, so that the web configuration read during a request is found.
		static HostRequest()
		{
			if (HttpRuntime.AppDomainAppVirtualPath == null)
			{
				AppDomain.CurrentDomain.SetData(".appVPath", "/");
				AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
			}
		}

		public HostRequest(string page, string query, string verb, string referer, byte[] body, TextWriter output)
			: base("/", AppDomain.CurrentDomain.BaseDirectory, page.TrimStart('/'), query, output)
		{
			_verb = verb;
			_referer = referer;
			_body = body;
		}

		public override string GetHttpVerbName() { return _verb; }
		public override string GetServerName() { return _siteUrl.Host; }
		public override int GetLocalPort() { return _siteUrl.Port; }
		public override byte[] GetPreloadedEntityBody() { return _body; }
		public override bool IsEntireEntityBodyIsPreloaded() { return true; }
		public override string MapPath(string path) { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.TrimStart('/')); }

		public override string GetKnownRequestHeader(int index)
		{
			if (index == HeaderReferer)
				return _referer;
			if (index == HeaderContentType && _body != null)
				return _body.Length > 0 && _body[0] == '{' ? "application/json" : "application/x-www-form-urlencoded";
			if (index == HeaderContentLength && _body != null)
				return _body.Length.ToString();
			return base.GetKnownRequestHeader(index);
		}
	}

	/// <summary>
	/// TagTreeManagerService ({GlobalSettings}/_vti_bin/TagTreeManagerService.svc), the tag manager's
	/// service over the tag tree of the content database and the GlobalSettings tag lists.
	/// </summary>
	public class TagServiceJob : ServiceJob
	{
		public override string Name { get { return "tag-service"; } }
		public override string Usage { get { return "op=GetTagTree|GetNewTreeNodeForExistingTag|MoveTagHierarchyPosition|RemoveTagHierarchyPosition|ReorderTagCategories|ReorderTagHierarchyPositions|DeleteTag|DeleteTagCategory|GetExistingTagNames <parameters> [user=login]"; } }
		protected override Type ServiceType { get { return typeof(SlamCms.SharePoint.Tagging.TagTreeManagerService); } }
		protected override string DefaultWeb { get { return "/GlobalSettings"; } }
	}
}
